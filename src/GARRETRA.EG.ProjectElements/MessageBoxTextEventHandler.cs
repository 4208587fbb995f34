namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// Handles a message the project asks the application to show.
	/// </summary>
	public delegate void MessageBoxTextEventHandler(object sender, MessageBoxTextEventArgs e);
}
