/*
 * Checks what element views share. Their constructors throw ViewException for a null or unsuitable
 * element. Send and menu commands raise ElementViewEvent carrying the view's element. RtfView
 * mirrors a Note in both directions until it is closed. MDDBView shows a cube's query and passes
 * slice requests to a registered handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.ProjectElementViews;
using GARRETRA.Shared;
using Xunit;

namespace GARRETRA.EG.JalraLin.Tests.Views
{
	/// <summary>
	/// What every view does for MainForm: refuses what it cannot show, hands its commands to the main
	/// window, follows its element until it is closed.
	/// </summary>
	public class ElementViewTests
	{
		[Fact]
		public void ViewsRefuseElementsTheyCannotShow()
		{
			// A dangling shortcut: MainForm shows the message of the ViewException of new DataView(null).
			ViewException dangling = Assert.Throws<ViewException>(() => new DataView(null));
			// The test pins this wording because it is the message shown to the user.
			Assert.Contains("no longer exists", dangling.Message);

			Note note = new Note(null, "Notes", string.Empty);
			// A Note is neither data nor a cube, so both views refuse it, just as a null is
			// refused.
			Assert.Throws<ViewException>(() => new DataView(note));
			Assert.Throws<ViewException>(() => new MDDBView(note, null));
		}

		[Fact]
		public void CommandsOfAViewGoToTheMainWindowWithItsElement()
		{
			Note note = new Note(null, "Notes", string.Empty);
			using (RtfView view = new RtfView(note))
			{
				List<ElementViewEventArgs> events = new List<ElementViewEventArgs>();
				view.ElementViewEvent += (sender, e) => events.Add(e);

				view.SendToMailRecipient();
				view.SendToWord();
				ContextMenuStrip menu = view.Controls[0].ContextMenuStrip;
				// The Properties item is found by its menu text, & mnemonic included.
				menu.Items.Cast<ToolStripItem>().First(i => i.Text == "P&roperties").PerformClick();

				// Events arrive in the order the commands were given.
				Assert.Equal(new[] { ElementViewEventType.SendToMail, ElementViewEventType.SendToWord, ElementViewEventType.Properties }, events.Select(e => e.EventType).ToArray());
				Assert.All(events, e => Assert.Same(note, e.Element));
			}
		}

		[Fact]
		public void AViewFollowsItsElementUntilItIsClosed()
		{
			Note note = new Note(null, "Notes", string.Empty);
			note.Text = "first";
			RtfView view = new RtfView(note);
			RichTextBox box = (RichTextBox)view.Controls[0];

			// The note is edited in place, and shown again when it changes elsewhere.
			box.Text = "typed";
			Assert.Equal("typed", note.Text);
			note.Text = "changed";
			note.Label = "Renamed";
			// OnUpdateView pushes the element's text into the box and, while
			// UseElementLabelAsTitle is on, its label into the title.
			note.OnUpdateView(EventArgs.Empty);
			Assert.Equal("changed", box.Text);
			Assert.Equal("Renamed", view.Text);

			// A title of its own stays.
			view.UseElementLabelAsTitle = false;
			view.Text = "Note (Flow)";
			note.OnUpdateView(EventArgs.Empty);
			Assert.Equal("Note (Flow)", view.Text);

			using (Form host = new Form())
			{
				host.Controls.Add(view);
				view.Show();
				// Showing the view inside a host form gives it a window handle before it is
				// closed.
				Assert.NotEqual(IntPtr.Zero, view.Handle);
				bool closed = false;
				view.FormClosed += delegate { closed = true; };
				Assert.False(view.IsClosed);
				view.Close();
				Assert.True(closed);
				Assert.True(view.IsClosed);
			}
			// After the view is closed, an update of its note must still complete without an
			// exception.
			note.OnUpdateView(EventArgs.Empty);
		}

		[Fact]
		public void ACubeViewShowsItsQueryAndAsksForSlices()
		{
			// The decoder carries the cube name SALESCUBE, which the view's label is expected to
			// show.
			Cube cube = new Cube("Sales", new DNADecoder(DNADecoder.eTypes.GARRETRA_DS_CUBE, "SALESCUBE", 1), string.Empty, string.Empty);
			cube.QueryViewManagerXML = "<View><Rows><Member>Year</Member></Rows></View>";
			using (MDDBView view = new MDDBView(cube, null))
			{
				TextBox query = view.Controls.OfType<TextBox>().Single();
				// The stored XML is on one line, but the view shows it indented, with Rows two
				// spaces in.
				Assert.Contains("  <Rows>", query.Text);
				Assert.Contains("SALESCUBE", view.Controls.OfType<Label>().Single().Text);

				int slices = 0;
				// RequestSlice returns false until a handler is registered, then calls that
				// handler and returns true.
				Assert.False(view.RequestSlice());
				view.RegisterCreateSliceRequestHandler(() => slices++);
				Assert.True(view.RequestSlice());
				Assert.Equal(1, slices);

				cube.QueryViewManagerXML = "not xml";
				cube.OnUpdateView(EventArgs.Empty);
				// Text that is not XML is still shown as it stands after an update.
				Assert.Contains("not xml", query.Text);
			}
		}
	}
}
