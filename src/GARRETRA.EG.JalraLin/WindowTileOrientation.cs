namespace GARRETRA.EG.JalraLin
{
	/// <summary>
	/// How the content area is split into tiles (workspaces).
	/// </summary>
	public enum WindowTileOrientation
	{
		Single,
		SideBySide,
		Stacked
	}
}
