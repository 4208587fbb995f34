using GARRETRA.SharedImages;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// A query built with the query builder: its SQL code runs on the server of its input data.
	/// </summary>
	public class Query : SubmitableElement
	{
		/// <summary>Creates the element (used when reading a project file).</summary>
		protected Query()
		{
		}

		/// <summary>Creates a query on the given input data, in the given container.</summary>
		public Query(string label, string container, ITaskInput input) : base(label, container)
		{
			if (input != null)
			{
				AddInputData(input);
			}
		}

		/// <summary>A query.</summary>
		public override TaskType TypeOfTask => TaskType.QUERY;

		/// <summary>The query image.</summary>
		protected override Images.IMAGEID IconID => Images.IMAGEID.DATA_QUERY_ADVANCED;
	}
}
