/*
 * Checks that a DockingPanel's Message drives its first child Label: a text shows the label with
 * that text, and an empty string hides it.
 */
using System.Windows.Forms;
using Xunit;

namespace GARRETRA.EG.JalraLin.Tests.JalraLin
{
	public class DockingPanelTests
	{
		[Fact]
		public void MessageShowsTheLabelAndAnEmptyMessageHidesIt()
		{
			using (var form = new Form())
			using (var panel = new DockingPanel())
			{
				form.Controls.Add(panel);
				form.Show();
				var label = (Label)panel.Controls[0];

				panel.Message = "Loading...";
				Assert.True(label.Visible);
				Assert.Equal("Loading...", label.Text);

				panel.Message = string.Empty;
				Assert.False(label.Visible);
			}
		}
	}
}
