/*
 * Builds the Program menu and handles the choice of server for code. _CreateProgramMenuItems
 * creates the program commands, adds them to tsbProgram's drop-down with separators, and then
 * calls the Macros, Split and Analyze helpers. The Select Server entry starts with no children;
 * _RefreshProgramSelectServerItems rebuilds it from the servers listed by a new Broker and checks
 * the one matching the given name. OnCodeSelectSpecificServer handles clicks both from that list
 * and from contextual server menus, and tells the two apart by whether the clicked item carries a
 * Tag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.SDS.Model;
using GARRETRA.EG.Options;
using GARRETRA.EG.Utilities;
using GARRETRA.EG.JalraLin.Forms;
using GARRETRA.EG.SDS.Views;
using GARRETRA.Shared.AddIns;
using GARRETRA.SharedImages;

namespace GARRETRA.EG.JalraLin
{
	#region class MainForm
	/// <summary>
	/// MainForm is the main form of the application, with the main menuStrip and toolBar and an MDI client for displaying child windows.
	/// </summary>
	public sealed partial class MainForm : Form
	{
		#region Code menus

		#region _CreateProgramMenuItems
		/// <summary>
		/// Creates the Program menu items.
		/// </summary>
		// NOTE that the names for the menu items are set here for use in MainFormMenuItems.xml.
		private void _CreateProgramMenuItems()
		{
			// Same pattern as the other menu builders: localized text by key, an optional small
			// icon, a Name, and a Click handler.
			tsiProgramNewProgram = new ToolStripMenuItem(_MenuText("Program.New"));
			tsiProgramNewProgram.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiProgramNewProgram.Image = Images.GetIconAsBitmap(Images.IMAGEID.NEWCODE, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			tsiProgramNewProgram.Name = "FileNewCode";
			tsiProgramNewProgram.Click += new EventHandler(OnNewCode);

			tsiProgramOpenProgram = new ToolStripMenuItem(_MenuText("Program.Open"));
			tsiProgramOpenProgram.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiProgramOpenProgram.Image = Images.GetIconAsBitmap(Images.IMAGEID.OPENFOLDER, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			tsiProgramOpenProgram.Name = "FileOpenCode";
			tsiProgramOpenProgram.Click += new EventHandler(OnFileOpenCode);

			tsiProgramRun = new ToolStripMenuItem(_MenuText("Program.Run"));
			tsiProgramRun.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiProgramRun.Image = Images.GetIconAsBitmap(Images.IMAGEID.CODERUN, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			tsiProgramRun.Name = "CodeRun";
			// F8 is bound as the item's shortcut key, so pressing it reaches OnCodeRun the same
			// way a click does.
			tsiProgramRun.ShortcutKeys = Keys.F8;
			tsiProgramRun.Click += new EventHandler(OnCodeRun);

			tsiProgramRunSelection = new ToolStripMenuItem(_MenuText("Program.RunSelection"));
			tsiProgramRunSelection.DisplayStyle = ToolStripItemDisplayStyle.Text;
			tsiProgramRunSelection.Name = "CodeRunSelection";
			tsiProgramRunSelection.Click += new EventHandler(OnCodeRunSelection);


			tsiProgramStop = new ToolStripMenuItem(_MenuText("Program.Stop"));
			tsiProgramStop.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			// Stop begins disabled, so OnCodeStop cannot be reached from the menu until other code
			// sets Enabled to true.
			tsiProgramStop.Enabled = false;
			tsiProgramStop.Image = Images.GetIconAsBitmap(Images.IMAGEID.CODESTOP, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			tsiProgramStop.Name = "CodeStop";
			tsiProgramStop.Click += new EventHandler(OnCodeStop);

			// Select Server gets no Click handler and no children here. Its drop-down is filled by
			// _RefreshProgramSelectServerItems.
			tsiProgramSelectServer = new ToolStripMenuItem(_MenuText("Program.SelectServer"));
			tsiProgramSelectServer.DisplayStyle = ToolStripItemDisplayStyle.Text;
			tsiProgramSelectServer.Name = "CodeSelectServer";

			tsiProgramAnalyze = new ToolStripMenuItem(_MenuText("Program.Analyze"));
			tsiProgramAnalyze.DisplayStyle = ToolStripItemDisplayStyle.Text;

			tsiProgramMacros = new ToolStripMenuItem(_MenuText("Program.EditorMacros"));
			tsiProgramMacros.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiProgramMacros.Image = Images.GetIconAsBitmap(Images.IMAGEID.MACROS, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);

			tsiProgramAddAbbreviation = new ToolStripMenuItem(_MenuText("Program.AddAbbreviation"));
			tsiProgramAddAbbreviation.DisplayStyle = ToolStripItemDisplayStyle.Text;
			tsiProgramAddAbbreviation.Name = "CodeAddAbbreviation";
			tsiProgramAddAbbreviation.Click += new EventHandler(OnCodeAddAbbreviation);

			tsiProgramShowKeyboardBindings = new ToolStripMenuItem(_MenuText("Program.ShowKeyboardBindings"));
			tsiProgramShowKeyboardBindings.DisplayStyle = ToolStripItemDisplayStyle.Text;
			tsiProgramShowKeyboardBindings.Name = "CodeShowKeyboardBindings";
			tsiProgramShowKeyboardBindings.Click += new EventHandler(OnCodeShowKeyboardBindings);

			tsiProgramEditorOptions = new ToolStripMenuItem(_MenuText("Program.EditorOptions"));
			tsiProgramEditorOptions.DisplayStyle = ToolStripItemDisplayStyle.Text;
			tsiProgramEditorOptions.Click += new EventHandler(OnCodeShowEditorOptions);

			tsiProgramSplit = new ToolStripMenuItem(_MenuText("Program.Split"));
			tsiProgramSplit.DisplayStyle = ToolStripItemDisplayStyle.Text;


			// Three separators split the list into file actions, run and server actions, editor
			// aids, and Split.
			tsbProgram.DropDownItems.AddRange(new ToolStripItem[] {tsiProgramNewProgram, tsiProgramOpenProgram, _Separator, 
																		tsiProgramRun, tsiProgramRunSelection, tsiProgramStop, tsiProgramSelectServer, tsiProgramAnalyze, _Separator,
																		tsiProgramMacros, tsiProgramAddAbbreviation, tsiProgramShowKeyboardBindings, tsiProgramEditorOptions, 
																		_Separator, tsiProgramSplit});

			// These helpers run after tsbProgram has been filled, so tsiProgramMacros,
			// tsiProgramSplit and tsiProgramAnalyze already exist and sit in the menu when they
			// are called.
			_CreateProgramMacrosMenuItems();
			_CreateProgramSplitMenuItems();
			_CreateProgramAnalyzeMenuItems();
		}
		#endregion

		#region _RefreshProgramSelectServerItems
		/// <summary>
		/// Rebuilds the Select Server submenu from scratch, with one text item per server whose
		/// Text and Name are both the server name. Example: for servers A and B and server = "B",
		/// two items are created and only B is checked. A null or unmatched server leaves every
		/// item unchecked. The == comparison is ordinal and case-sensitive.
		/// </summary>
		private void _RefreshProgramSelectServerItems(string server)
		{
			// A new Broker is created on every call, and the server list is read from its
			// Root.Servers collection.
			Broker broker = new Broker();
			Collection col = broker.Root.Servers;

			// Clearing first keeps repeated calls from adding duplicate entries.
			tsiProgramSelectServer.DropDownItems.Clear();

			ToolStripMenuItem menuItem;
			foreach(Server st in col)
			{
				menuItem = new ToolStripMenuItem(st.Name);
				menuItem.DisplayStyle = ToolStripItemDisplayStyle.Text;
				menuItem.Name = st.Name;

				if( menuItem.Name == server)
				{
					menuItem.Checked = true;
				}

				// These items carry no Tag, so clicking one takes the CodeTask branch of
				// OnCodeSelectSpecificServer when a CodeTask is active. Otherwise the click
				// changes nothing.
				menuItem.Click += new EventHandler(OnCodeSelectSpecificServer);
				tsiProgramSelectServer.DropDownItems.Add(menuItem);
			}
		}
		#endregion

		#region OnCodeSelectSpecificServer
		/// <summary>
		/// The Tag decides the route. With a null Tag and an active CodeTask, the task's Server is
		/// set to the clicked item's Name. A non-null Tag is read as SelectServerInfo. Any other
		/// sender, or a null Tag with no CodeTask active, changes nothing.
		/// </summary>
		private void OnCodeSelectSpecificServer(object sender, EventArgs e)
		{
			if( ActiveElement is CodeTask && sender is ToolStripItem && ((ToolStripItem)sender).Tag == null)
			{   
				// user selects a server from the 'Select server' SubMenu iside the right click context menu of a code task in the Process Flow
				(ActiveElement as CodeTask).Server = ((ToolStripItem)sender).Name;
			}
			else if( sender is ToolStripItem && ((ToolStripItem)sender).Tag != null)
			{   
				// user selects a server from the 'Select server' contextual menu for TASK/STORED PROC/PROGRAM code nodes directly (on project tree, process flow etc)
				ToolStripItem tsItem = sender as ToolStripItem;
				SelectServerInfo selectServerInfo = tsItem.Tag as SelectServerInfo;
				if (selectServerInfo != null)
				{
					// The element is updated from the server object in the Tag, not from the
					// item's Name or Text.
					selectServerInfo.SubmitableElement.Server = selectServerInfo.Server.Name;
				}

				ToolStripDropDownButton ddButton = tsItem.OwnerItem as ToolStripDropDownButton;
				if (ddButton != null)
				{
					// The owning button's caption is rebuilt from the Contextual.SelectServer
					// format string and the element's new server name.
					ddButton.Text = string.Format(_MenuText("Contextual.SelectServer"), selectServerInfo.SubmitableElement.Server);

					foreach (ToolStripMenuItem tsi in ddButton.DropDownItems)
					{
                        // The check mark goes to the item whose Name equals the name returned by
                        // GetContextualServerNameWithConnectionStatus, not the plain server name.
                        // Contextual items must therefore be named the same way to be checked. The
                        // value is the same on every pass of the loop.
                        string contextualServerName = GetContextualServerNameWithConnectionStatus(selectServerInfo.Server);
						tsi.Checked = (tsi.Name == contextualServerName);
					}
				}
			}
		}
		#endregion
		#endregion
	}
	#endregion class MainForm
}
