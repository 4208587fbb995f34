using System;

namespace GARRETRA.EG.Controls.PubSub
{
	/// <summary>
	/// A package of separate items (files, data sets, stored processes) published to channels.
	/// </summary>
	public class LDAPPackage : PublishPackage
	{
		/// <summary>
		/// Creates an empty package of the given publisher.
		/// </summary>
		public LDAPPackage(Publisher publisher)
			: base(publisher)
		{
		}
	}
}
