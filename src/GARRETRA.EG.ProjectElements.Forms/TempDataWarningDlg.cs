using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GARRETRA.EG.ProjectElements.Forms
{
	/// <summary>
	/// Warns, before a project is closed, that some of its data are temporary (kept in a server's WORK library):
	/// they are not saved with the project and are gone once the server session ends.
	/// In save mode the user also answers whether the project changes are saved (Yes / No / Cancel);
	/// otherwise the dialog only confirms the close (OK / Cancel).
	/// </summary>
	public class TempDataWarningDlg : Form
	{
		private readonly Label m_Message = new Label();
		private readonly ListBox m_DataList = new ListBox();
		private readonly FlowLayoutPanel m_Buttons;
		private IList<Data> m_TempDataList = new List<Data>();
		private bool m_SaveMode;

		/// <summary>Creates the dialog; set TempDataList, Project and SaveMode before showing it.</summary>
		public TempDataWarningDlg()
		{
			DialogLayout.InitDialog(this, "Temporary Data", 460, 300);
			TableLayoutPanel grid = DialogLayout.AddGrid(this);
			m_Message.AutoSize = true;
			// With AutoSize, a width cap of 440 wraps the message inside the 460-wide dialog; a
			// height of 0 means no height limit.
			m_Message.MaximumSize = new System.Drawing.Size(440, 0);
			DialogLayout.AddRow(grid, null, m_Message, false);
			DialogLayout.AddRow(grid, null, m_DataList, true);
			m_Buttons = DialogLayout.AddButtonRow(this);
			// Builds the default OK/Cancel buttons, so the dialog works even if SaveMode is never
			// set.
			UpdateButtonsAndText();
		}

		/// <summary>The temporary data of the project, listed in the dialog.</summary>
		public IList<Data> TempDataList
		{
			get { return m_TempDataList; }
			set
			{
				// Null becomes an empty list, so the getter never returns null.
				m_TempDataList = value ?? new List<Data>();
				m_DataList.Items.Clear();
				foreach (Data data in m_TempDataList)
				{
					string server = data.Server;
					// Appends the server when it is known, for example "Sales (server)".
					m_DataList.Items.Add(string.IsNullOrEmpty(server) ? data.Label : string.Format("{0} ({1})", data.Label, server));
				}
			}
		}

		/// <summary>The project being closed (its name is shown in the message).</summary>
		public ProjectCollection Project { get; set; }

		/// <summary>
		/// True when the project has unsaved changes: the dialog then asks whether to save them
		/// and closes with Yes, No or Cancel; otherwise it closes with OK or Cancel.
		/// </summary>
		public bool SaveMode
		{
			get { return m_SaveMode; }
			set
			{
				m_SaveMode = value;
				UpdateButtonsAndText();
			}
		}

		/// <summary>Fills in the project name once the dialog is shown.</summary>
		protected override void OnLoad(EventArgs e)
		{
			// Project can be set after construction without refreshing the message, so the text is
			// rebuilt here to show its name.
			UpdateButtonsAndText();
			base.OnLoad(e);
		}

		private void UpdateButtonsAndText()
		{
			string projectName = Project != null ? Project.Label : "the project";
			string text = string.Format("The following data of {0} are temporary. They are not saved with the project and are deleted when the server session ends.", projectName);
			if (m_SaveMode)
			{
				text += Environment.NewLine + Environment.NewLine + "Do you want to save the changes to the project?";
			}
			m_Message.Text = text;

			// The buttons are rebuilt on each call, so they are cleared first to avoid duplicates.
			// Cancel is always present and is the Escape button.
			m_Buttons.Controls.Clear();
			CancelButton = DialogLayout.AddButton(m_Buttons, "Cancel", DialogResult.Cancel);
			if (m_SaveMode)
			{
				DialogLayout.AddButton(m_Buttons, "&No", DialogResult.No);
				AcceptButton = DialogLayout.AddButton(m_Buttons, "&Yes", DialogResult.Yes);
			}
			else
			{
				AcceptButton = DialogLayout.AddButton(m_Buttons, "OK", DialogResult.OK);
			}
		}
	}
}
