namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// An element whose content can be saved.
	/// </summary>
	public interface ISaveable
	{
		/// <summary>True when the element can be saved to where it came from.</summary>
		bool CanSave { get; }

		/// <summary>True when the element can be saved to a new place.</summary>
		bool CanSaveAs { get; }
	}
}
