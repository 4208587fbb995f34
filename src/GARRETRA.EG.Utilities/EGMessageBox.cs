using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using log4net;
using GARRETRA.EG.Options;

namespace GARRETRA.EG.Utilities
{
	/// <summary>
	/// The program's message boxes. <see cref="DoNotShowAgain"/> boxes carry a "do not show
	/// this message again" check box; the answer given with it checked is remembered in the
	/// options and returned from then on without showing the box.
	/// </summary>
	public static class EGMessageBox
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(EGMessageBox));

		#region Show

		/// <summary>Shows a message.</summary>
		public static DialogResult Show(string text)
		{
			return Show(null, text, null, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
		}

		/// <summary>Shows a message with a caption.</summary>
		public static DialogResult Show(string text, string caption)
		{
			return Show(null, text, caption, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
		}

		/// <summary>Shows a message with a caption and buttons.</summary>
		public static DialogResult Show(string text, string caption, MessageBoxButtons buttons)
		{
			return Show(null, text, caption, buttons, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
		}

		/// <summary>Shows a message with a caption, buttons and an icon.</summary>
		public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			return Show(null, text, caption, buttons, icon, MessageBoxDefaultButton.Button1);
		}

		/// <summary>Shows a message in front of the owner.</summary>
		public static DialogResult Show(IWin32Window owner, string text)
		{
			return Show(owner, text, null, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
		}

		/// <summary>Shows a message with a caption in front of the owner.</summary>
		public static DialogResult Show(IWin32Window owner, string text, string caption)
		{
			return Show(owner, text, caption, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
		}

		/// <summary>Shows a message with a caption and buttons in front of the owner.</summary>
		public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons)
		{
			return Show(owner, text, caption, buttons, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
		}

		/// <summary>Shows a message with a caption, buttons and an icon in front of the owner.</summary>
		public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			return Show(owner, text, caption, buttons, icon, MessageBoxDefaultButton.Button1);
		}

		/// <summary>Shows a message with a caption, buttons, an icon and a default button in front of the owner.</summary>
		public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
		{
			caption = caption ?? Application.ProductName;
			_logger.DebugFormat("Message box '{0}': {1}", caption, text);
			return owner == null
				? MessageBox.Show(text, caption, buttons, icon, defaultButton)
				: MessageBox.Show(owner, text, caption, buttons, icon, defaultButton);
		}

		#endregion

		#region Do not show again

		/// <summary>
		/// Shows a message with a "do not show this message again" check box, unless the user
		/// checked it before: then the answer given that time is returned at once. A Cancel
		/// answer is never remembered.
		/// </summary>
		/// <param name="key">the name the answer is remembered under</param>
		public static DialogResult DoNotShowAgain(string key, IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			DialogResult? remembered = RememberedAnswer(key);
			if (remembered.HasValue)
			{
				return remembered.Value;
			}

			using (Form box = CreateDoNotShowAgainBox(text, caption ?? Application.ProductName, buttons, icon))
			{
				DialogResult result = owner == null ? box.ShowDialog() : box.ShowDialog(owner);
				CheckBox check = (CheckBox)box.Controls.Find("DoNotShowAgain", true)[0];
				Remember(key, result, check.Checked);
				return result;
			}
		}

		/// <summary>
		/// The answer remembered for the key, or null when the box is to be shown.
		/// </summary>
		internal static DialogResult? RememberedAnswer(string key)
		{
			string answer = EGOptions.Instance.GetDoNotShowAgainAnswer(key);
			DialogResult result;
			if (answer != null && Enum.TryParse(answer, out result) && result != DialogResult.None && result != DialogResult.Cancel)
			{
				return result;
			}
			return null;
		}

		/// <summary>
		/// Remembers the answer (and saves the options) when the user asked not to see the
		/// box again and did not cancel it.
		/// </summary>
		internal static void Remember(string key, DialogResult result, bool doNotShowAgain)
		{
			if (!doNotShowAgain || result == DialogResult.Cancel || result == DialogResult.None)
			{
				return;
			}
			EGOptions options = EGOptions.Instance;
			options.SetDoNotShowAgainAnswer(key, result.ToString());
			try
			{
				options.Save();
			}
			catch (Exception ex)
			{
				_logger.Warn("Could not save the options after a 'do not show again' answer.", ex);
			}
		}

		private static Form CreateDoNotShowAgainBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			Form box = new Form();
			box.Text = caption;
			box.FormBorderStyle = FormBorderStyle.FixedDialog;
			box.MaximizeBox = false;
			box.MinimizeBox = false;
			box.ShowInTaskbar = false;
			box.StartPosition = FormStartPosition.CenterParent;
			box.AutoSize = true;
			box.AutoSizeMode = AutoSizeMode.GrowAndShrink;

			TableLayoutPanel table = new TableLayoutPanel();
			table.AutoSize = true;
			table.ColumnCount = 2;
			table.Padding = new Padding(10);
			Icon image = IconOf(icon);
			if (image != null)
			{
				PictureBox picture = new PictureBox();
				picture.Image = image.ToBitmap();
				picture.SizeMode = PictureBoxSizeMode.AutoSize;
				table.Controls.Add(picture, 0, 0);
			}
			Label label = new Label();
			label.Text = text;
			label.AutoSize = true;
			label.MaximumSize = new Size(420, 0);
			table.Controls.Add(label, 1, 0);

			CheckBox check = new CheckBox();
			check.Name = "DoNotShowAgain";
			check.Text = "&Do not show this message again";
			check.AutoSize = true;
			table.Controls.Add(check, 1, 1);

			FlowLayoutPanel panel = new FlowLayoutPanel();
			panel.FlowDirection = FlowDirection.RightToLeft;
			panel.AutoSize = true;
			panel.Dock = DockStyle.Fill;
			List<Button> list = new List<Button>();
			foreach (DialogResult result in ButtonsOf(buttons))
			{
				Button button = new Button();
				button.Text = result.ToString();
				button.DialogResult = result;
				list.Add(button);
				if (result == DialogResult.Cancel || result == DialogResult.No)
				{
					box.CancelButton = button;
				}
			}
			for (int i = list.Count - 1; i >= 0; i--)
			{
				panel.Controls.Add(list[i]);
			}
			box.AcceptButton = list[0];
			table.Controls.Add(panel, 0, 2);
			table.SetColumnSpan(panel, 2);
			box.Controls.Add(table);
			return box;
		}

		private static DialogResult[] ButtonsOf(MessageBoxButtons buttons)
		{
			switch (buttons)
			{
				case MessageBoxButtons.OKCancel:
					return new DialogResult[] { DialogResult.OK, DialogResult.Cancel };
				case MessageBoxButtons.YesNo:
					return new DialogResult[] { DialogResult.Yes, DialogResult.No };
				case MessageBoxButtons.YesNoCancel:
					return new DialogResult[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
				case MessageBoxButtons.RetryCancel:
					return new DialogResult[] { DialogResult.Retry, DialogResult.Cancel };
				case MessageBoxButtons.AbortRetryIgnore:
					return new DialogResult[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
				default:
					return new DialogResult[] { DialogResult.OK };
			}
		}

		private static Icon IconOf(MessageBoxIcon icon)
		{
			switch (icon)
			{
				case MessageBoxIcon.Error:
					return SystemIcons.Error;
				case MessageBoxIcon.Warning:
					return SystemIcons.Warning;
				case MessageBoxIcon.Information:
					return SystemIcons.Information;
				case MessageBoxIcon.Question:
					return SystemIcons.Question;
				default:
					return null;
			}
		}

		#endregion
	}
}
