using System.Windows.Forms;

namespace GARRETRA.EG.JalraLin.Forms
{
	/// <summary>
	/// The bottom row of the program's dialogs: an accept button and Cancel.
	/// </summary>
	internal static class DialogButtons
	{
		/// <summary>Makes the row, sets the form's accept and cancel buttons, and returns the row (docked at the bottom).</summary>
		internal static FlowLayoutPanel Create(Form form, string acceptText)
		{
			FlowLayoutPanel row = new FlowLayoutPanel();
			row.FlowDirection = FlowDirection.RightToLeft;
			row.Dock = DockStyle.Bottom;
			row.Height = 36;
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			Button accept = new Button();
			accept.Name = "Accept";
			accept.Text = acceptText;
			accept.DialogResult = DialogResult.OK;
			row.Controls.Add(cancel);
			row.Controls.Add(accept);
			form.AcceptButton = accept;
			form.CancelButton = cancel;
			return row;
		}
	}
}
