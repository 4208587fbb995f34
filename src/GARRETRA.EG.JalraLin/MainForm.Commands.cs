/*
 * Holds MainForm's menu, toolbar and context-menu handlers for closing data, sending elements to
 * other programs, file, edit, view, data and code commands. Most handlers first look for an
 * Element (or runnable, task or decoder) in the sender's Tag and use it; otherwise they fall back
 * on the active element or on the command interface the active view exposes (ActiveSendToCommands,
 * ActivePrintCommands, ActiveEditCommands, ActiveDataCommands, ActiveCodeCommands), doing nothing
 * when that is null. The handlers share the form's project, settings, dockingManager and
 * pcsFlowView. Filter and sort and append tasks all pass through ShowGeneratedCodeTask, which
 * brackets the settings dialog with BeginTask and EndTask and undoes the work on Cancel.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using GARRETRA.EG.Controls;
using GARRETRA.EG.JobManagement;
using GARRETRA.EG.ProjectElementViews;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.SDS.Model;
using GARRETRA.EG.SDS.Model.Proxies;
using GARRETRA.EG.JalraLin.Forms;
using GARRETRA.EG.Utilities;
using GARRETRA.EnhancedEditor;
using GARRETRA.Shared;
using GARRETRA.Shared.AddIns;
using GARRETRA.Shared.FileSelectionDialogs;
using GARRETRA.Tasks.GARRETRACodeAnalyzer;
using ListViewItem = System.Windows.Forms.ListViewItem;
using MessageBox = System.Windows.Forms.MessageBox;
using ElementType = GARRETRA.EG.ProjectElements.ElementType;

namespace GARRETRA.EG.JalraLin
{
	
	public sealed partial class MainForm : Form
	{
		#region Send To Commands
		
		
		/// <summary>
		/// The element comes from the Tag of either a ToolStripItem or a ListViewItem; any other
		/// sender, or a Tag that is not an Element, makes this a no-op.
		/// </summary>
		private void OnCloseData(object sender, EventArgs e)
		{
			object obj = null;
			if (sender is ToolStripItem)
			{
				obj = ((ToolStripItem)sender).Tag;
			}
			else if (sender is ListViewItem)
			{
				obj = ((ListViewItem)sender).Tag;
			}
			if (obj is Element)
			{
				this.CloseData((Element)obj);
				// A closed data set's view is no longer offered by the content header.
				this.RemoveFromContentDropDown((Element)obj);
			}
		}

		/// <summary>
		/// Has three outcomes. If the element's view sits in a content panel with more than one
		/// visible panel, that view is unassigned and the panel stays. If it is the only visible
		/// panel, the whole view panel is closed. If no open view is found, a cached view holding
		/// the element is unassigned. Example: views A and B visible, A active and closed, so B
		/// becomes active and then A is unassigned.
		/// </summary>
		private void CloseData(Element e)
		{
			ContentViewPanel contentViewPanel = this.FindElementView(e);
			if (contentViewPanel != null)
			{
				ContentPanel contentPanelForView = this.GetContentPanelForView(contentViewPanel);
				if (contentPanelForView != null)
				{
					if (contentPanelForView.VisiblePanels.Count > 1)
					{
						// The active panel is moved to another visible one first, so the panel
						// being emptied is not left as the active one.
						if (contentPanelForView.ActiveViewPanel == contentViewPanel)
						{
							foreach (ContentViewPanel viewPanel in contentPanelForView.VisiblePanels)
							{
								if (viewPanel != contentViewPanel)
								{
									contentPanelForView.ActiveViewPanel = viewPanel;
									break;
								}
							}
						}
						contentViewPanel.UnassignAndCloseElementView();
						return;
					}
					contentViewPanel.Close();
					return;
				}
			}
			else
			{
				// The element has no open view; a cached view may still hold it and is released
				// here.
				contentViewPanel = this.FindElementInCache(e, false);
				if (contentViewPanel != null)
				{
					contentViewPanel.UnassignAndCloseElementView();
					return;
				}
			}
		}

		/// <summary>
		/// The Send To handlers share one path: a Tag Element goes to this form's own SendTo
		/// method; otherwise the active view's ISendToCommands does the work, and nothing happens
		/// when there is none.
		/// </summary>
		private void OnSendToExcel(object sender, EventArgs e)
		{
			if (sender is ToolStripItem)
			{
				Element element = ((ToolStripItem)sender).Tag as Element;
				if (element != null)
				{
					this.SendToExcel(element);
					return;
				}
			}
			ISendToCommands activeSendToCommands = this.ActiveSendToCommands;
			if (activeSendToCommands != null)
			{
				activeSendToCommands.SendToExcel();
			}
		}

		private void OnSendToPowerPoint(object sender, EventArgs e)
		{
			if (sender is ToolStripItem)
			{
				Element element = ((ToolStripItem)sender).Tag as Element;
				if (element != null)
				{
					this.SendToPowerPoint(element);
					return;
				}
			}
			ISendToCommands activeSendToCommands = this.ActiveSendToCommands;
			if (activeSendToCommands != null)
			{
				activeSendToCommands.SendToPowerPoint();
			}
		}

		private void OnSendToJmp(object sender, EventArgs e)
		{
			if (sender is ToolStripItem)
			{
				Element element = ((ToolStripItem)sender).Tag as Element;
				if (element != null)
				{
					this.SendToJmp(element);
					return;
				}
			}
			// Unlike the other Send To handlers, this fallback uses the activeElement field rather
			// than ActiveSendToCommands.
			if (this.activeElement != null)
			{
				this.SendToJmp(this.activeElement);
			}
		}

		private void OnSendToSystemViewer(object sender, EventArgs e)
		{
			if (sender is ToolStripItem)
			{
				Element element = ((ToolStripItem)sender).Tag as Element;
				if (element != null)
				{
					this.SendToSystemViewer(element);
					return;
				}
			}
			ISendToCommands activeSendToCommands = this.ActiveSendToCommands;
			if (activeSendToCommands != null)
			{
				activeSendToCommands.SendToSystemViewer();
			}
		}

		private void OnSendToWord(object sender, EventArgs e)
		{
			if (sender is ToolStripItem)
			{
				Element element = ((ToolStripItem)sender).Tag as Element;
				if (element != null)
				{
					this.SendToWord(element);
					return;
				}
			}
			ISendToCommands activeSendToCommands = this.ActiveSendToCommands;
			if (activeSendToCommands != null)
			{
				activeSendToCommands.SendToWord();
			}
		}

		private void OnSendProjectToMail(object sender, EventArgs e)
		{
			// Mails the whole project rather than a single element.
			SendToMail(project);
		}

		private void OnSendToMail(object sender, EventArgs e)
		{
			// The sender is cast directly, so a sender that is not a ToolStripItem throws
			// InvalidCastException here.
			ToolStripItem toolStripItem = (ToolStripItem)sender;
			if (toolStripItem.Tag is Element)
			{
				this.SendToMail((Element)toolStripItem.Tag);
				return;
			}
			ISendToCommands activeSendToCommands = this.ActiveSendToCommands;
			if (activeSendToCommands != null)
			{
				activeSendToCommands.SendToMailRecipient();
			}
		}
		#endregion

		#region File Commands

		
		/// <summary>
		/// Acts only when the active element implements ISaveable and reports CanSaveAs; otherwise
		/// the command silently does nothing. OnFileSave below follows the same rule with CanSave.
		/// </summary>
		private void OnFileSaveAs(object sender, EventArgs e)
		{
			Element activeElement = this.ActiveElement;
			ISaveable saveable = activeElement as ISaveable;
			if (saveable != null && saveable.CanSaveAs)
			{
				this.SaveAsElement(activeElement);
			}
		}

		private void OnFileSave(object sender, EventArgs e)
		{
			Element activeElement = this.ActiveElement;
			ISaveable saveable = activeElement as ISaveable;
			if (saveable != null && saveable.CanSave)
			{
				this.SaveElement(activeElement);
			}
		}

		/// <summary>
		/// A Tag Element wins over the active element; export runs only if the chosen element
		/// implements IExportable.
		/// </summary>
		private void OnFileExport(object sender, EventArgs e)
		{
			Element element;
			ToolStripItem toolStripItem = (ToolStripItem)sender;
			if (toolStripItem.Tag is Element)
			{
				element = (Element)toolStripItem.Tag;
			}
			else
			{
				element = this.ActiveElement;
			}
			IExportable exportable = element as IExportable;
			if (exportable != null)
			{
				this.ExportElement(element);
			}
		}

		/// <summary>
		/// Picks the element the same way as OnFileExport and passes it to ExportElement.
		/// </summary>
		private void OnFileExportAsHtml(object sender, EventArgs e)
		{
			Element element;
			ToolStripItem toolStripItem = (ToolStripItem)sender;
			if (toolStripItem.Tag is Element)
			{
				element = (Element)toolStripItem.Tag;
			}
			else
			{
				element = this.ActiveElement;
			}
			IExportable exportable = element as IExportable;
			if (exportable != null)
			{
				this.ExportElement(element);
			}
		}

		private void OnFileExit(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Recently used entries keep a DNADecoder in their Tag; this one opens it as a project.
		/// </summary>
		private void OnFileMruClick(object sender, EventArgs e)
		{
			DNADecoder dnadecoder = (DNADecoder)((ToolStripItem)sender).Tag;
			OpenExistingProject(dnadecoder);
		}

		private void OnFileProgramMruClick(object sender, EventArgs e)
		{
			DNADecoder dnadecoder = (DNADecoder)((ToolStripItem)sender).Tag;
			// A program entry is opened as a one-element batch with OpenAs.Default instead of as a
			// project.
			this.OpenElements(new DNADecoder[]
			{
				dnadecoder
			}, OpenAs.Default);
		}

		private void OnFilePageSetup(object sender, EventArgs e)
		{
			IPrintCommands activePrintCommands = this.ActivePrintCommands;
			if (activePrintCommands != null)
			{
				// An exception from the active view is shown in a message box titled with the
				// application name rather than propagated; Print and Print Preview do the same.
				try
				{
					activePrintCommands.PageSetup();
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message, this.appName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
			}
		}

		private void OnFilePrint(object sender, EventArgs e)
		{
			// flag marks the element types listed below. Printing is blocked only when the active
			// print target is an ElementView of one of those types and
			// eProgID.SavingCodeCollection is not authorized. Example: a Chart view without that
			// authorization returns silently, while a view of an unlisted type prints regardless.
			// If the print target is not an ElementView, flag stays false and the check never
			// blocks.
			bool flag = false;
			ElementView elementView = this.ActivePrintCommands as ElementView;
			if (elementView != null)
			{
				switch (elementView.Element.Type)
				{
				case ElementType.Code:
				case ElementType.Task:
				case ElementType.Table:
				case ElementType.View:
				case ElementType.TextList:
				case ElementType.DataSet:
				case ElementType.Chart:
				case ElementType.LibraryWriteData:
				case ElementType.LibraryData:
				case ElementType.LoadMarkupFile:
				case ElementType.SaveMarkupFile:
					flag = true;
					break;
				}
			}
			if (!ActionProxy.IsAuthorized(eProgID.SavingCodeCollection) && flag)
			{
				return;
			}
			IPrintCommands activePrintCommands = this.ActivePrintCommands;
			if (activePrintCommands != null)
			{
				try
				{
					activePrintCommands.Print(this.printerSettings);
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message, this.appName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
			}
		}

		private void OnFilePrintPreview(object sender, EventArgs e)
		{
			IPrintCommands activePrintCommands = this.ActivePrintCommands;
			if (activePrintCommands != null)
			{
				try
				{
					activePrintCommands.PrintPreview();
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message, this.appName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
			}
		}

		private void OnFileExportAllCodeInFlow(object sender, EventArgs e)
		{
			// Only menu items carry the flow to export; other senders are ignored.
			ToolStripMenuItem toolStripMenuItem = sender as ToolStripMenuItem;
			if (toolStripMenuItem == null)
			{
				return;
			}
			Element process = toolStripMenuItem.Tag as Element;
			// The Tag becomes the process argument; a null Tag gives the same constructor
			// arguments as the project-wide export below.
			using (ExportAllCodeForm exportAllCodeForm = new ExportAllCodeForm(project, process, settings.InitialExportAllCodeFolderDna))
			{
				exportAllCodeForm.Icon = this.Icon;
				if (exportAllCodeForm.ShowDialog() == DialogResult.OK)
				{
					// Only on OK is the chosen folder remembered, so the next export dialog starts
					// there.
					this.settings.InitialExportAllCodeFolderDna = exportAllCodeForm.ExportedFolderDnaString;
				}
			}
		}

		private void OnFileExportAllCodeInProject(object sender, EventArgs e)
		{
			using (ExportAllCodeForm exportAllCodeForm = new ExportAllCodeForm(project, null, settings.InitialExportAllCodeFolderDna))
			{
				exportAllCodeForm.Icon = this.Icon;
				if (exportAllCodeForm.ShowDialog() == DialogResult.OK)
				{
					this.settings.InitialExportAllCodeFolderDna = exportAllCodeForm.ExportedFolderDnaString;
				}
			}
		}
		
		private void OnFileExportAsStep(object sender, EventArgs e)
		{
			ToolStripItem toolStripItem = (ToolStripItem)sender;
			if (toolStripItem.Tag is Element)
			{
				this.ExportElementAsStep((Element)toolStripItem.Tag);
				return;
			}
			// Falls back on ActiveElement, which is passed along even when it is null.
			this.ExportElementAsStep(this.ActiveElement);
		}

		private void OnFileMailAsStep(object sender, EventArgs e)
		{
			// Unlike OnFileExportAsStep, a sender that is not a ToolStripItem is ignored here
			// rather than throwing.
			ToolStripItem toolStripItem = sender as ToolStripItem;
			if (toolStripItem != null)
			{
				if (toolStripItem.Tag is Element)
				{
					this.SendMailAsStep((Element)toolStripItem.Tag);
					return;
				}
				this.SendMailAsStep(this.ActiveElement);
			}
		}							
		private void OnFileImportData(object sender, EventArgs e)
		{
			this.AddImportTask(null);
		}
		
		private void OnFileOpenInfomap(object sender, EventArgs e)
		{
			this.AddImportInfoMapTask(null);
		}
		
		/// <summary>
		/// Restores the last location used under the LastStoredProcess key, shows a file dialog
		/// limited to stored processes and adds the chosen object to the project. Only on OK with a
		/// selection is the new location stored and the settings file updated; cancelling leaves
		/// the stored location unchanged.
		/// </summary>
		public void OnFileOpenStoredProcess(object sender, EventArgs e)
		{
			string name = "LastStoredProcess";
			SettingsFile.Create(this.eguideSettingsFile);
			SettingsKey settingsKey = SettingsFile.Settings.CreateSubKey(name);
			string text = "";
			// Any failure to read the stored location is swallowed; text stays empty, and the
			// length check below leaves the dialog's initial location at its default.
			try
			{
				text = settingsKey.GetSetting("LocationStr");
			}
			catch
			{
			}
			string settingsFileName = SharedEnvironment.ApplicationDataFolder + "\\" + FileOpenDialog.SettingsFileName;
			FileOpenDialog fileOpenDialog = new FileOpenDialog(settingsFileName);
			fileOpenDialog.Title = SR.GetString("FOD.OpenStoredProcess.Title");
			fileOpenDialog.Filter = FODFilters.Filter(Filters.StoredProcess);
			fileOpenDialog.FilterIndex = 0;
			GARRETRA.Shared.FileSelectionDialogs.Filespaces.GARRETRAFoldersFilespace item = new GARRETRA.Shared.FileSelectionDialogs.Filespaces.GARRETRAFoldersFilespace(new System.Type[]
				{
					typeof(GARRETRA.EG.SDS.Model.StoredProcess)
				});
			fileOpenDialog.Filespaces.Add(item);
			// Filters kept from earlier dialog sessions are ignored, so the stored process filter
			// set above is the one applied.
			fileOpenDialog.IgnoreSettings = eIgnoreSettings.Filters;
			if (text.Length > 0)
			{
				fileOpenDialog.InitialLocationString = text;
			}
			if (fileOpenDialog.ShowDialog() == DialogResult.OK && fileOpenDialog.SelectedDNADecoder != null)
			{
				settingsKey.StoreSetting("LocationStr", fileOpenDialog.CurrentLocationString);
				SettingsFile.Update();
				this.AddSDSObjectToProject(fileOpenDialog.SelectedDNADecoder);
			}
		}
		
		#endregion

		#region Edit Commands

		
		private void OnEditCut(object sender, EventArgs e)
		{
			IEditCommands activeEditCommands = this.ActiveEditCommands;
			if (activeEditCommands != null)
			{
				activeEditCommands.Cut();
			}
		}

		private void OnEditCopy(object sender, EventArgs e)
		{
			IEditCommands activeEditCommands = this.ActiveEditCommands;
			if (activeEditCommands != null)
			{
				activeEditCommands.Copy();
			}
		}

		private void OnEditPaste(object sender, EventArgs e)
		{
			IEditCommands activeEditCommands = this.ActiveEditCommands;
			if (activeEditCommands != null)
			{
				activeEditCommands.Paste();
			}
		}

		/// <summary>
		/// Uses a three-way fallback: the active edit commands; otherwise, with the flow view
		/// focused, its selection is deleted; otherwise, with the project tree focused, its active
		/// element is deleted from the project. The ProjectCollection itself is never deleted this
		/// way.
		/// </summary>
		private void OnEditDelete(object sender, EventArgs e)
		{
			IEditCommands activeEditCommands = this.ActiveEditCommands;
			if (activeEditCommands != null)
			{
				activeEditCommands.Delete();
			}
			else if (this.ControlWithFocus == this.pcsFlowView)
			{
				this.pcsFlowView.ProcessView.DeleteSelection();
			}
			else if (this.ControlWithFocus == this.prjTreeView && this.prjTreeView.ActiveElement != null && !(this.prjTreeView.ActiveElement is ProjectCollection))
			{
				this.project.DeleteItem(this.prjTreeView.ActiveElement);
			}
		}

		private void OnEditSelectAll(object sender, EventArgs e)
		{
			IEditCommands activeEditCommands = this.ActiveEditCommands;
			if (activeEditCommands != null)
			{
				activeEditCommands.SelectAll();
			}
		}

		private void OnEditExpandAll(object sender, EventArgs e)
		{
			ICodeCommands activeCodeCommands = this.ActiveCodeCommands;
			if (activeCodeCommands != null)
			{
				activeCodeCommands.ExpandAll();
			}
		}

		private void OnEditCollapseAll(object sender, EventArgs e)
		{
			ICodeCommands activeCodeCommands = this.ActiveCodeCommands;
			if (activeCodeCommands != null)
			{
				activeCodeCommands.CollapseAll();
			}
		}

		private void OnEditClear(object sender, EventArgs e)
		{
			IEditCommands activeEditCommands = this.ActiveEditCommands;
			if (activeEditCommands != null)
			{
				activeEditCommands.ClearAll();
			}
		}

		private void OnEditFind(object sender, EventArgs e)
		{
			IEditCommands activeEditCommands = this.ActiveEditCommands;
			if (activeEditCommands != null && activeEditCommands.CanFind)
			{
				activeEditCommands.Find();
			}
		}

		private void OnEditFormatCode(object sender, EventArgs e)
		{
			// The wait cursor covers FormatCode, which runs only when the editor reports
			// CanFormatCode.
			Cursor.Current = Cursors.WaitCursor;
			IEditCommands activeEditCommands = this.ActiveEditCommands;
			if (activeEditCommands != null && activeEditCommands.CanFormatCode)
			{
				activeEditCommands.FormatCode();
			}
			Cursor.Current = Cursors.Default;
		}

		private void OnEditExportAsHtml(object sender, EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			Cursor.Current = Cursors.Default;
		}

		private void OnEditReplace(object sender, EventArgs e)
		{
			IEditCommands activeEditCommands = this.ActiveEditCommands;
			if (activeEditCommands != null && activeEditCommands.CanReplace)
			{
				activeEditCommands.Replace();
			}
		}

		private void OnEditUndo(object sender, EventArgs e)
		{
			IEditCommands activeEditCommands = this.ActiveEditCommands;
			if (activeEditCommands != null)
			{
				activeEditCommands.Undo();
			}
		}

		private void OnEditRedo(object sender, EventArgs e)
		{
			IEditCommands activeEditCommands = this.ActiveEditCommands;
			if (activeEditCommands != null)
			{
				activeEditCommands.Redo();
			}
		}
		
		private void OnCycleNextDockingWindow(bool forwards)
		{
			// The direction flag is passed through unchanged to the docking manager.
			this.dockingManager.CycleNextDockingWindow(forwards);
		}
		#endregion
		#region View Commands
		
		private void OnShowProjectView(object sender, EventArgs e)
		{
			this.dockingManager.OpenDockingPanel(DockingRole.Project);
		}

		private void OnShowTaskListView(object sender, EventArgs e)
		{
			// These three handlers open the Tools docking panel before picking a tab by index: 0
			// here, 2 for the server list and 1 for the stored process list.
			this.dockingManager.OpenDockingPanel(DockingRole.Tools);
			this.dockingManager.ActivateToolsTab(0);
		}

		private void OnShowServerListView(object sender, EventArgs e)
		{
			this.dockingManager.OpenDockingPanel(DockingRole.Tools);
			this.dockingManager.ActivateToolsTab(2);
		}

		private void OnShowStoredProcessListView(object sender, EventArgs e)
		{
			this.dockingManager.OpenDockingPanel(DockingRole.Tools);
			this.dockingManager.ActivateToolsTab(1);
		}

		private void OnShowProcessFlowView(object sender, EventArgs e)
		{
			this.ShowProcessFlow();
		}

		/// <summary>
		/// When the flow view is not hosted in any top-level control it is shown. Otherwise, if
		/// m_LastElementOnF4 is set, the view recorded in m_LastBaseElementOnF4 and
		/// m_LastElementOnF4 is reopened in the selected workspace.
		/// </summary>
		private void OnShowProcessFlowView()
		{
			if (this.pcsFlowView.TopLevelControl == null)
			{
				this.ShowProcessFlow();
				return;
			}
			if (this.m_LastElementOnF4 != null)
			{
                OpenElementView(m_LastBaseElementOnF4, SelectedWorkspace, false, m_LastElementOnF4);
			}
		}

		private void OnShowTaskStatusView(object sender, EventArgs e)
		{
			this.dockingManager.OpenDockingPanel(DockingRole.Status);
		}

		private void OnShowProjectLogView(object sender, EventArgs e)
		{
			// With no project open, this and the log on, off and clear handlers below do nothing.
			if (this.project != null)
			{
				this.OpenElementView(this.project.ProjectLog);
			}
		}

		private void OnProjectLogOn(object sender, EventArgs e)
		{
			if (this.project != null)
			{
				this.project.ProjectLog.Enabled = true;
			}
		}

		private void OnProjectLogOff(object sender, EventArgs e)
		{
			if (this.project != null)
			{
				this.project.ProjectLog.Enabled = false;
			}
		}

		private void OnProjectLogClear(object sender, EventArgs e)
		{
			if (this.project != null)
			{
				this.project.ProjectLog.ClearLog();
			}
		}

		private void OnMaximizeWorkspace(object sender, EventArgs e)
		{
			// Toggles the maximized state, so the same command both maximizes and restores the
			// workspace.
			this.dockingManager.WorkspaceMaximized = !this.dockingManager.WorkspaceMaximized;
		}

		private void OnResetDockingWindows(object sender, EventArgs e)
		{
			this.dockingManager.ResetView();
			// The process flow is shown after the reset, so it is visible in the reset layout.
			this.ShowProcessFlow();
		}
		#endregion
		#region Data Commands

		private void OnDataReadOnly(object sender, EventArgs e)
		{
			// Takes its target from the focused control rather than ActiveDataCommands, unlike the
			// row and column handlers below.
			IDataCommands dataCommands = this.ControlWithFocus as IDataCommands;
			if (dataCommands != null)
			{
				dataCommands.ReadOnly();
			}
		}
		
		private void OnEditGoTo(object sender, EventArgs e)
		{
			IEditCommands activeEditCommands = this.ActiveEditCommands;
			if (activeEditCommands != null)
			{
				activeEditCommands.GoTo();
			}
		}

		/// <summary>
		/// Each row and column handler forwards to ActiveDataCommands and does nothing when no
		/// active view supplies them.
		/// </summary>
		private void OnRowsHide(object sender, EventArgs e)
		{
			IDataCommands activeDataCommands = this.ActiveDataCommands;
			if (activeDataCommands != null)
			{
				activeDataCommands.HideRows();
			}
		}

		private void OnRowsShow(object sender, EventArgs e)
		{
			IDataCommands activeDataCommands = this.ActiveDataCommands;
			if (activeDataCommands != null)
			{
				activeDataCommands.ShowRows();
			}
		}

		private void OnRowsHold(object sender, EventArgs e)
		{
			IDataCommands activeDataCommands = this.ActiveDataCommands;
			if (activeDataCommands != null)
			{
				activeDataCommands.HoldRows();
			}
		}

		private void OnRowsFree(object sender, EventArgs e)
		{
			IDataCommands activeDataCommands = this.ActiveDataCommands;
			if (activeDataCommands != null)
			{
				activeDataCommands.FreeRows();
			}
		}

		private void OnRowsHeight(object sender, EventArgs e)
		{
			IDataCommands activeDataCommands = this.ActiveDataCommands;
			if (activeDataCommands != null)
			{
				activeDataCommands.RowHeight();
			}
		}

		private void OnRowsInsert(object sender, EventArgs e)
		{
			IDataCommands activeDataCommands = this.ActiveDataCommands;
			if (activeDataCommands != null)
			{
				activeDataCommands.InsertRows();
			}
		}

		private void OnRowsAppend(object sender, EventArgs e)
		{
			IDataCommands activeDataCommands = this.ActiveDataCommands;
			if (activeDataCommands != null)
			{
				activeDataCommands.AppendRow();
			}
		}

		private void OnColumnsShow(object sender, EventArgs e)
		{
			IDataCommands activeDataCommands = this.ActiveDataCommands;
			if (activeDataCommands != null)
			{
				activeDataCommands.ShowColumns();
			}
		}

		private void OnColumnsHold(object sender, EventArgs e)
		{
			IDataCommands activeDataCommands = this.ActiveDataCommands;
			if (activeDataCommands != null)
			{
				activeDataCommands.HoldColumns();
			}
		}

		private void OnColumnsHide(object sender, EventArgs e)
		{
			IDataCommands activeDataCommands = this.ActiveDataCommands;
			if (activeDataCommands != null)
			{
				activeDataCommands.HideColumns();
			}
		}

		private void OnColumnsFree(object sender, EventArgs e)
		{
			IDataCommands activeDataCommands = this.ActiveDataCommands;
			if (activeDataCommands != null)
			{
				activeDataCommands.FreeColumns();
			}
		}

		private void OnColumnsWidth(object sender, EventArgs e)
		{
			IDataCommands activeDataCommands = this.ActiveDataCommands;
			if (activeDataCommands != null)
			{
				activeDataCommands.ColumnWidth();
			}
		}

		private void OnColumnsInsert(object sender, EventArgs e)
		{
			IDataCommands activeDataCommands = this.ActiveDataCommands;
			if (activeDataCommands != null)
			{
				activeDataCommands.InsertColumns();
			}
		}

		private void OnDataAppendTable(object sender, EventArgs e)
		{
			this.CreateAppendTaskFromActiveData();
		}

		private void OnDataFilter(object sender, EventArgs e)
		{
			// The tagged element is selected before CreateNewFilterAndSortItem reads ActiveData;
			// OnDataAdvancedQuery uses the same order.
			ToolStripItem toolStripItem = sender as ToolStripItem;
			if (toolStripItem != null && toolStripItem.Tag is Element)
			{
				this.SelectElement((Element)toolStripItem.Tag);
			}
			this.CreateNewFilterAndSortItem();
		}

		private void OnDataAdvancedQuery(object sender, EventArgs e)
		{
			ToolStripItem toolStripItem = sender as ToolStripItem;
			if (toolStripItem != null && toolStripItem.Tag is Element)
			{
				this.SelectElement((Element)toolStripItem.Tag);
			}
			this.CreateQueryFromActiveData();
		}

		/// <summary>
		/// Makes a filter and sort task on the active data, next to it, and shows its settings.
		/// </summary>
		private void CreateNewFilterAndSortItem()
		{
			Element data = this.ActiveData;
			// Only data that is an ITaskInput can feed a filter; the new query goes into the same
			// container as its data.
			if (project != null && data is ITaskInput)
			{
				this.ShowGeneratedCodeTask(new SimpleQuery((ITaskInput)data, data.Container, project), true);
			}
		}

		/// <summary>
		/// Makes an append task whose first table is the active data (when the user may append tables) and shows its settings.
		/// </summary>
		private void CreateAppendTaskFromActiveData()
		{
			// Without a project or the AppendTables authorization, no task is made.
			if (project == null || !ActionProxy.IsAuthorized(eProgID.AppendTables))
			{
				return;
			}
			Element data = this.ActiveData;
			// With no active data the task gets a null first input and is placed in the default
			// process flow. Example: nothing selected, so the container is
			// GetDefaultProcessFlow().ID.
			this.OpenAppendTask(new AppendTask(data as ITaskInput, data != null ? data.Container : this.GetDefaultProcessFlow().ID, project), true);
		}

		/// <summary>
		/// Shows the settings of an append task; a new one joins the project unless the dialog is cancelled.
		/// </summary>
		private void OpenAppendTask(AppendTask t, bool isNew)
		{
			this.ShowGeneratedCodeTask(t, isNew);
		}

		/// <summary>
		/// Shows the settings of a filter and sort task of the project.
		/// </summary>
		private void OpenExistingFilter(SimpleQuery q)
		{
			this.ShowGeneratedCodeTask(q, false);
		}

		/// <summary>
		/// Shows the settings of a data task whose code is generated (filter and sort, append, cube slice). A new task
		/// joins the project while its dialog is open and leaves it on Cancel; an existing one takes its old settings
		/// back on Cancel. Run runs the task.
		/// </summary>
		private void ShowGeneratedCodeTask(GeneratedCodeTask task, bool isNew)
		{
			// A null task or a missing project ends the call before BeginTask.
			if (task == null || project == null)
			{
				return;
			}
			ShowResult result = ShowResult.Canceled;
			// EndTask runs in the finally block, so the bracket is closed even if Show throws.
			task.BeginTask();
			try
			{
				if (isNew)
				{
					// A new task is added before the dialog opens, so it is part of the project
					// while its settings are edited.
					project.AddElement(task);
				}
				result = task.Show(this);
			}
			catch (ElementException ex)
			{
				App.ShowErrorMessage(this, ex.Message);
			}
			finally
			{
				task.EndTask();
			}

			if (result == ShowResult.Canceled)
			{
				// A cancelled new task is deleted without a prompt and the method returns before
				// OnUpdateView; an existing task is rolled back and still gets the view update.
				if (isNew)
				{
					project.DeleteItemNoPrompt(task);
					return;
				}
				task.RollBack(project);
			}
			task.OnUpdateView(EventArgs.Empty);
			// Run executes the task after the view update; the second argument is true only for a
			// task that already existed. Example: a new task closed with Run is added, kept,
			// updated and run with false.
			if (result == ShowResult.Run)
			{
				this.RunSubmitableElement(task, !isNew, null);
			}
		}
		
		#endregion

		#region Code Commands

		private void OnCodeRun(object sender, EventArgs e)
		{
			ToolStripItem toolStripItem = (ToolStripItem)sender;
			ElementView editor = this.ActiveCodeCommands as ElementView;
			// The Tag's IRunnable comes first; otherwise the element of the active code view is
			// used if it is runnable. With neither, all code in the selected tasks runs instead.
			IRunnable runnable = toolStripItem.Tag as IRunnable ?? (editor != null ? editor.Element as IRunnable : null);
			if (runnable != null)
			{
				// The runnable is wrapped as a single ProcessObject and sent through the same path
				// as a process flow run.
				ProcessObject po = new ProcessObject(runnable, project);
				this.OnRunProcessFlowEvent(sender, new ProcessListEventArgs(new ProcessObject[]
					{
						po
					}), true);
				return;
			}
			this.RunAllCodeInSelectedTasks();
		}

		private void OnProcessFlowRun(object sender, EventArgs e)
		{
			this.pcsFlowView.RunFlow();
		}

		private void OnProcessFlowRunBranch(object sender, EventArgs e)
		{
			this.pcsFlowView.RunBranch();
		}

		private void OnProcessFlowRunSelection(object sender, EventArgs e)
		{
			this.pcsFlowView.Run();
		}

		private void OnProcessFlowRunProject(object sender, EventArgs e)
		{
			this.RunProject();
		}

		private void OnCodeRunSelection(object sender, EventArgs e)
		{
			this.RunSelectedCode();
		}

		private void OnCodeStop(object sender, EventArgs e)
		{
			// With exactly one active job it is cancelled directly; with several, StopJobForm lets
			// the user choose; with none nothing happens. BeginCancel returns without waiting for
			// the job to stop.
			ArrayList activeJobs = JobManager.ActiveJobs;
			if (activeJobs.Count == 1)
			{
				Job job = (Job)activeJobs[0];
				job.BeginCancel();
				return;
			}
			if (activeJobs.Count > 1)
			{
				using (StopJobForm stopJobForm = new StopJobForm())
				{
					stopJobForm.StartPosition = FormStartPosition.CenterParent;
					stopJobForm.ShowDialog(this);
				}
			}
		}
		
		private void OnCodeConnectToServer(object sender, EventArgs e)
		{
			ToolStripItem toolStripItem = sender as ToolStripItem;
			if (toolStripItem != null)
			{
				SubmitableElement submitableElement = toolStripItem.Tag as SubmitableElement;
				// Proceeds only for a tagged SubmitableElement with a non-empty server name that
				// the broker's root server collection contains.
				if (submitableElement != null && !string.IsNullOrEmpty(submitableElement.Server))
				{
					Broker broker = new Broker();
					Collection collection = broker.Root.Servers;
					if (collection.Contains(submitableElement.Server))
					{
						Server sdsServer = (Server)collection[submitableElement.Server];
						MainForm.ServerDelegate serverDelegate = new MainForm.ServerDelegate(this.BackgroundConnectToServer);
						// The delegate's BeginInvoke runs BackgroundConnectToServer on a
						// thread-pool thread, so the menu command returns at once.
						serverDelegate.BeginInvoke(sdsServer, null, null);
					}
				}
			}
		}

		/// <summary>
		/// Runs off the UI thread. The filter lets an SDSException carrying USER_CANCELLED pass
		/// uncaught; every other exception, including ones that are not SDSException (where the
		/// null-conditional gives null), is caught. Its message is shown through the form's
		/// BeginInvoke, which runs the delegate on the UI thread.
		/// </summary>
		private void BackgroundConnectToServer(Server sdsServer)
		{
			try
			{
				sdsServer.GARRETRAWorkspace();
			}
			catch (Exception ex) when ((ex as GARRETRA.EG.SDS.SDSException)?.ErrorCode != GARRETRA.EG.SDS.eErrorCodes.USER_CANCELLED)
			{
				this.BeginInvoke(new MethodInvoker(delegate { App.ShowErrorMessage(this, ex.Message); }));
			}
		}

		private void OnCodeAddAbbreviation(object sender, EventArgs e)
		{
			ICodeCommands activeCodeCommands = this.ActiveCodeCommands;
			if (activeCodeCommands != null)
			{
				activeCodeCommands.AddAbbreviation();
			}
		}

		private void OnCodeShowKeyboardBindings(object sender, EventArgs e)
		{
			ICodeCommands activeCodeCommands = this.ActiveCodeCommands;
			if (activeCodeCommands != null)
			{
				activeCodeCommands.ShowKeyboardBindings();
			}
		}

		private void OnCodeShowEditorOptions(object sender, EventArgs e)
		{
			// The extension list and the default extension are passed as they stand, with this
			// form's handle as owner.
			EnhancedEditorControl.EditorOptionsDialog(".garretra|.log|.lst|.txt", ".garretra", false, this.Handle);
		}

		/// <summary>
		/// For a Code element the template is built from its Parent; otherwise the element must
		/// itself be a SubmitableElement, or nothing happens. On success the new CodeTask is added
		/// to the project and its view opened.
		/// </summary>
		private void CreateCodeTemplate(Element element)
		{
			Code code = element as Code;
			SubmitableElement submitableElement = null;
			if (code != null)
			{
				submitableElement = code.Parent;
			}
			else
			{
				submitableElement = (element as SubmitableElement);
			}
			if (submitableElement != null)
			{
				CodeTask codeTask = null;
				try
				{
					if (submitableElement is EGTask)
					{
						((EGTask)submitableElement).ClearSubmitString();
					}
					codeTask = new CodeTask(submitableElement, submitableElement.Container);
				}
				catch (ElementException ex)
				{
					// These four ElementException types show one general failure message; any
					// other ElementException is rethrown.
					if (ex.Type == ElementExceptionType.TaskRequiresDataset || ex.Type == ElementExceptionType.ExpectingElementForParent || ex.Type == ElementExceptionType.ExpectingTaskForParent || ex.Type == ElementExceptionType.CodeTaskRequiresDataset)
					{
						App.ShowErrorMessage(SR.GetString("CreateCodeTemplateFailed"));
						return;
					}
					throw;
				}
				catch (AddInException ex2)
				{
					App.ShowErrorMessage(ex2.Message);
					return;
				}
				// Reached only when construction succeeded; both catch paths return before this
				// point.
				this.project.AddElement(codeTask);
				this.OpenElementView(codeTask);
			}
		}
		
		
		private void OnCodeAnalyzeProgram(object sender, EventArgs e)
		{
			ToolStripItem toolStripItem = (ToolStripItem)sender;
			CodeTask codeTask;
			if (toolStripItem.Tag is CodeTask)
			{
				codeTask = (CodeTask)toolStripItem.Tag;
			}
			else
			{
				codeTask = (this.ActiveElement as CodeTask);
			}
			if (codeTask != null)
			{
				GARRETRACodeAnalysisWindow codeAnalysisWindow = new GARRETRACodeAnalysisWindow(codeTask, this);
				codeAnalysisWindow.ShowDialog();
				// DialogResult is a nullable bool here; null and false both skip the new flow.
				bool? dialogResult = codeAnalysisWindow.DialogResult;
				if (dialogResult == true && codeAnalysisWindow.NewFlow != null)
				{
					// The new flow's view is opened and then the process flow is shown.
					this.OpenElementView(codeAnalysisWindow.NewFlow);
					this.ShowProcessFlow();
				}
			}
		}

		/// <summary>
		/// Follows the same path as OnCodeAnalyzeProgram, but opens the NewCode result without
		/// showing the process flow.
		/// </summary>
		private void OnCodeAnalyzeProgramForGrid(object sender, EventArgs e)
		{
			ToolStripItem toolStripItem = (ToolStripItem)sender;
			CodeTask codeTask;
			if (toolStripItem.Tag is CodeTask)
			{
				codeTask = (CodeTask)toolStripItem.Tag;
			}
			else
			{
				codeTask = (this.ActiveElement as CodeTask);
			}
			if (codeTask != null)
			{
				GridAnalysisWindow gridAnalysisWindow = new GridAnalysisWindow(codeTask, this);
				gridAnalysisWindow.ShowDialog();
				bool? dialogResult = gridAnalysisWindow.DialogResult;
				if (dialogResult == true && gridAnalysisWindow.NewCode != null)
				{
					this.OpenElementView(gridAnalysisWindow.NewCode);
				}
			}
		}
        #endregion
    }
}
