/*
 * Edits a publisher in place through a modal dialog. The title box and the item list are filled
 * from the publisher when the form is built. UpdateButtons sets which buttons are enabled from the
 * read-only flag, the Add callback, the current selection and the number of items. Added or
 * removed items go into the publisher's package as soon as the user acts, but the title is written
 * back only when OK is clicked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GARRETRA.EG.Controls.PubSub
{
	/// <summary>
	/// Edits what a publisher publishes: its title and the items of its package.
	/// Changes go straight to the publisher; a caller that gets Cancel restores its saved copy.
	/// </summary>
	public class PublishWizard : Form
	{
		private readonly Publisher m_Publisher;
		private readonly TextBox m_Title = new TextBox();
		private readonly ListView m_Items = new ListView();
		private readonly Button m_Add = new Button();
		private readonly Button m_Remove = new Button();
		private readonly Button m_OK = new Button();
		private readonly Button m_Cancel = new Button();
		private bool m_ReadOnly;

		/// <summary>
		/// Creates the wizard over the given publisher.
		/// </summary>
		public PublishWizard(ref Publisher publisher)
		{
			// A null publisher is replaced by a new empty one, and because the parameter is passed
			// by ref, the caller's variable gets it too.
			if (publisher == null)
				publisher = new Publisher();
			this.m_Publisher = publisher;

			this.Text = "Publish";
			this.FormBorderStyle = FormBorderStyle.Sizable;
			this.MinimizeBox = false;
			this.MaximizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ClientSize = new Size(520, 340);

			Label titleLabel = new Label { Text = "&Title:", AutoSize = true, Location = new Point(12, 15) };
			this.m_Title.Location = new Point(80, 12);
			this.m_Title.Width = 428;
			this.m_Title.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.m_Title.Text = publisher.Title;

			this.m_Items.View = View.Details;
			this.m_Items.FullRowSelect = true;
			this.m_Items.HideSelection = false;
			this.m_Items.Location = new Point(12, 44);
			this.m_Items.Size = new Size(400, 246);
			this.m_Items.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.m_Items.Columns.Add("Item", 150);
			this.m_Items.Columns.Add("Type", 90);
			this.m_Items.Columns.Add("Source", 150);
			this.m_Items.SelectedIndexChanged += (s, e) => this.UpdateButtons();

			this.m_Add.Text = "&Add...";
			this.m_Add.Location = new Point(424, 44);
			this.m_Add.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.m_Add.Click += this.OnAdd;
			this.m_Remove.Text = "&Remove";
			this.m_Remove.Location = new Point(424, 76);
			this.m_Remove.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.m_Remove.Click += this.OnRemove;

			this.m_OK.Text = "OK";
			this.m_OK.Location = new Point(344, 302);
			this.m_OK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.m_OK.Click += this.OnOK;
			this.m_Cancel.Text = "Cancel";
			this.m_Cancel.DialogResult = DialogResult.Cancel;
			this.m_Cancel.Location = new Point(432, 302);
			this.m_Cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

			this.Controls.AddRange(new Control[] { titleLabel, this.m_Title, this.m_Items, this.m_Add, this.m_Remove, this.m_OK, this.m_Cancel });
			this.AcceptButton = this.m_OK;
			this.CancelButton = this.m_Cancel;
			// This runs before a caller can set GetNewItemsCallback, so Add starts disabled;
			// OnLoad calls UpdateButtons again once the callback may be set.
			this.FillItems();
		}

		/// <summary>
		/// Asks the user for more items and adds them to the publisher's package (the Add button).
		/// </summary>
		public Func<IWin32Window, Publisher, DialogResult> GetNewItemsCallback { get; set; }

		/// <summary>
		/// True to show the publisher without letting the user change it.
		/// </summary>
		public bool ReadOnlyMode
		{
			get { return this.m_ReadOnly; }
			set
			{
				// Cancel keeps DialogResult.Cancel, so closing a read-only wizard with the Close
				// button still returns Cancel.
				this.m_ReadOnly = value;
				this.m_Title.ReadOnly = value;
				this.m_OK.Visible = !value;
				this.m_Cancel.Text = value ? "Close" : "Cancel";
				this.UpdateButtons();
			}
		}

		private void FillItems()
		{
			this.m_Items.Items.Clear();
			if (this.m_Publisher.PackageToPublish != null)
			{
				foreach (PackageItem item in this.m_Publisher.PackageToPublish.Items)
				{
					// The Type column shows the enum name with underscores as spaces, so
					// Graph_File reads "Graph File".
					ListViewItem row = new ListViewItem(new[] { item.Label, item.ItemType.ToString().Replace('_', ' '), item.Source });
					// The Tag holds the PackageItem itself, so Remove passes that same instance to
					// RemoveItem, which finds it by reference.
					row.Tag = item;
					this.m_Items.Items.Add(row);
				}
			}
			this.UpdateButtons();
		}

		private void UpdateButtons()
		{
			this.m_Add.Enabled = !this.m_ReadOnly && this.GetNewItemsCallback != null;
			this.m_Remove.Enabled = !this.m_ReadOnly && this.m_Items.SelectedItems.Count > 0;
			// OK stays disabled while the package is missing or empty, so the user cannot confirm
			// a publisher with no items.
			this.m_OK.Enabled = !this.m_ReadOnly && this.m_Items.Items.Count > 0;
		}

		/// <summary>
		/// Enables the Add button once the callback is set.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			this.UpdateButtons();
		}

		private void OnAdd(object sender, EventArgs e)
		{
			// The callback changes the publisher's package itself, and the list is rebuilt only
			// when it returns OK.
			if (this.GetNewItemsCallback != null && this.GetNewItemsCallback(this, this.m_Publisher) == DialogResult.OK)
			{
				this.FillItems();
			}
		}

		private void OnRemove(object sender, EventArgs e)
		{
			// Items are removed from the package right away, not when OK is clicked. FillItems
			// then rebuilds the list, which clears the selection and disables Remove.
			foreach (ListViewItem row in this.m_Items.SelectedItems)
			{
				this.m_Publisher.PackageToPublish.RemoveItem((PackageItem)row.Tag);
			}
			this.FillItems();
		}

		private void OnOK(object sender, EventArgs e)
		{
			// Setting DialogResult closes the modal form, and the title is saved only on this
			// path.
			this.m_Publisher.Title = this.m_Title.Text.Trim();
			this.DialogResult = DialogResult.OK;
		}
	}
}
