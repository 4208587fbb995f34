namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// An element that can be opened with the program the system registers for it.
	/// </summary>
	public interface IOpenWith
	{
		/// <summary>Opens the content with the system's viewer.</summary>
		void OpenWithSystemViewer();
	}
}
