// Interim entry point while App.cs waits for MainForm to join the build; deleted at the join.
internal static class Interim
{
	private static void Main()
	{
	}
}
