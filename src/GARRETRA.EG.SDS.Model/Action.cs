using System;

namespace GARRETRA.EG.SDS.Model
{
	/// <summary>
	/// An action defined in the metadata repository and whether the user's roles grant it.
	/// </summary>
	public class Action : Base
	{
		internal Action(string id, bool authorized)
			: base(id, null)
		{
			Authorized = authorized;
		}

		/// <summary>Whether one of the user's roles grants the action.</summary>
		public bool Authorized { get; private set; }

		/// <summary>DNA type of an action.</summary>
		protected internal override string DNAType
		{
			get { return "Action"; }
		}
	}
}
