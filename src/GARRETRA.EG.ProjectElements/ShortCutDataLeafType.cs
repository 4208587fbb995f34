namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// The role of the data a ShortCutToData points to.
	/// </summary>
	public enum ShortCutDataLeafType
	{
		/// <summary>Data the user added (input data).</summary>
		Input,
		/// <summary>Data a task writes.</summary>
		Output
	}
}
