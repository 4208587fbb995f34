/*
 * Builds the main form's menu strip, which holds both the top-level text menus and a row of image
 * buttons (new, open, save, print, clipboard, undo/redo, workspace layout, process flow), with the
 * groups split by _Separator entries. CreateMainMenu makes the strip, has _LoadMenu fill it, then
 * makes it the form's main menu and adds it to the form's controls. _LoadMenu creates every
 * top-level item and button, inserts an optional add-ins menu named in the application settings,
 * and then calls helpers that fill the drop-downs and menus. Item texts are looked up through
 * _MenuText by key, and buttons that show only an image reuse that text as their tooltip.
 * _UpdateProcessFlowDropDown is separate from this setup: each call rebuilds the process flow
 * button's list from the current project's containers and disposes the old items and bitmaps.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows.Forms;

using log4net;

using GARRETRA.EG.Options;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.ProjectElementViews;
using GARRETRA.EG.Utilities;
using GARRETRA.EG.JalraLin.Forms;
using GARRETRA.EG.SDS.Dialogs;
using GARRETRA.SharedImages;
	
namespace GARRETRA.EG.JalraLin
{
	/// <summary>
	/// EG application main form.
	/// </summary>
	public sealed partial class MainForm : Form
	{
		#region Main Menu

		// Creates the main menu strip, fills it and puts it on the form.
		private void CreateMainMenu()
		{
			// The strip has to exist before _LoadMenu runs, because _LoadMenu adds to
			// msMainMenu.Items and uses its item count to place the add-ins menu.
			msMainMenu = new EGMainMenuStrip();
			_LoadMenu();
			// Setting Form.MainMenuStrip marks this strip as the form's main menu for keyboard
			// menu activation and MDI menu merging. Adding it to Controls is still needed to
			// actually show it.
			MainMenuStrip = msMainMenu;
			Controls.Add(msMainMenu);
		}

		// This function loads the main menu...
		private void _LoadMenu ()
		{
			// Create the Primary Menu listing...
       
			tsbFile =               new ToolStripMenuItem( _MenuText( "File" ) );
			tsbEdit =				new ToolStripMenuItem( _MenuText( "Edit" ) );
			tsbView =				new ToolStripMenuItem( _MenuText( "View" ) );
			tsbTasks =              new ToolStripMenuItem( _MenuText( "Tasks" ) );
			tsbProgram =			new ToolStripMenuItem( _MenuText( "Program" ) );
			tsbTools =				new ToolStripMenuItem( _MenuText( "Tools" ) );
			tsbHelp =				new ToolStripMenuItem( _MenuText( "Help" ) );
			
			// The buttons below sit on the same strip as the menus. New, Open and WorkspaceLayout
			// are drop-down buttons that act only through their lists. ProcessFlow is a split
			// button, so its button part and its arrow list behave separately.
			tsbNew =				new ToolStripDropDownButton( _MenuText( "New" ) );	
			tsbOpen =				new ToolStripDropDownButton( _MenuText( "Open" ) );	
			tsbSaveProject =		new ToolStripButton( _MenuText( "SaveProject" ) );

			tsbPrint =				new ToolStripButton( _MenuText( "Print" ) );
			tsbCut =				new ToolStripButton( _MenuText( "Cut" ) );
			tsbCopy =				new ToolStripButton( _MenuText( "Copy" ) );
			tsbPaste =				new ToolStripButton( _MenuText( "Paste" ) );
			tsbDelete =				new ToolStripButton( _MenuText( "Delete" ) );
			tsbUndo =				new ToolStripButton( _MenuText( "Undo" ) );
			tsbRedo =				new ToolStripButton( _MenuText( "Redo" ) );
			tsbWorkspaceLayout =	new ToolStripDropDownButton( _MenuText( "WorkspaceLayout" ) );
			tsbProcessFlow =		new ToolStripSplitButton( _MenuText( "ProcessFlow" ) );

			tsbFile.DisplayStyle = ToolStripItemDisplayStyle.Text;
			tsbFile.Overflow = ToolStripItemOverflow.AsNeeded;
			// DropDownOpening handlers are attached to File, Edit, View, Program and Tools, so
			// those menus can be adjusted just before they are shown. Tasks and Help get no such
			// handler here.
			tsbFile.DropDownOpening += new EventHandler( this._OnFileDropDownOpening );

			tsbEdit.DisplayStyle = ToolStripItemDisplayStyle.Text;
			tsbEdit.Overflow = ToolStripItemOverflow.AsNeeded ;
			tsbEdit.DropDownOpening += new EventHandler( this._OnEditDropDownOpening );

			tsbView.DisplayStyle = ToolStripItemDisplayStyle.Text;
			tsbView.Overflow = ToolStripItemOverflow.AsNeeded;
			tsbView.DropDownOpening += new EventHandler( this._OnViewDropDownOpening );

			tsbTasks.DisplayStyle = ToolStripItemDisplayStyle.Text;
			tsbTasks.Overflow = ToolStripItemOverflow.AsNeeded;

			tsbProgram.DisplayStyle = ToolStripItemDisplayStyle.Text;
			tsbProgram.Overflow = ToolStripItemOverflow.AsNeeded;
			tsbProgram.DropDownOpening += new EventHandler( this._OnProgramDropDownOpening );

			tsbTools.DisplayStyle = ToolStripItemDisplayStyle.Text;
			tsbTools.Overflow = ToolStripItemOverflow.AsNeeded;
			tsbTools.DropDownOpening += new EventHandler( this._OnToolsDropDownOpening );

			tsbHelp.DisplayStyle = ToolStripItemDisplayStyle.Text;
			tsbHelp.Margin = new Padding( tsbHelp.Margin.Left, tsbHelp.Margin.Top, tsbHelp.Padding.Left, tsbHelp.Margin.Bottom );
			tsbHelp.Overflow = ToolStripItemOverflow.AsNeeded;


			tsbNew.DisplayStyle  = ToolStripItemDisplayStyle.Image  ;
			tsbNew.Image = Images.GetIconAsBitmap( Images.IMAGEID.FILE_NEW, Images.SMALLIMAGESIZE , Images.SMALLIMAGESIZE);
			tsbNew.Name = "FileNew";
            tsbNew.ShowDropDownArrow = true;
			// These buttons show only an image, so the tooltip reuses the looked-up text as the
			// only visible label.
			tsbNew.ToolTipText = tsbNew.Text;

			tsbOpen.DisplayStyle  = ToolStripItemDisplayStyle.Image  ;
			tsbOpen.Image = Images.GetIconAsBitmap( Images.IMAGEID.FILE_OPEN, Images.SMALLIMAGESIZE , Images.SMALLIMAGESIZE);
            tsbOpen.ShowDropDownArrow = true;
			tsbOpen.ToolTipText = tsbOpen.Text;

			tsbSaveProject.DisplayStyle = ToolStripItemDisplayStyle.Image  ;
			tsbSaveProject.Image = Images.GetIconAsBitmap( Images.IMAGEID.PROJECT_SAVE, Images.SMALLIMAGESIZE , Images.SMALLIMAGESIZE);
			tsbSaveProject.Name = "FileSaveProject";
			tsbSaveProject.ToolTipText = tsbSaveProject.Text;
			// Save, Print and the edit buttons react to Click directly. New and Open have no Click
			// handler, so choosing from their drop-down lists is the only way they do anything.
			tsbSaveProject.Click += new EventHandler( OnFileSaveProject );

			tsbPrint.DisplayStyle  = ToolStripItemDisplayStyle.Image  ;
			tsbPrint.Image = Images.GetIconAsBitmap( Images.IMAGEID.FILE_PRINT, Images.SMALLIMAGESIZE , Images.SMALLIMAGESIZE);
			tsbPrint.Name = "FilePrint";
			tsbPrint.ToolTipText = tsbPrint.Text;
			tsbPrint.Click += new EventHandler( OnFilePrint );

			tsbCut.DisplayStyle  = ToolStripItemDisplayStyle.Image  ;
			tsbCut.Image = Images.GetIconAsBitmap( Images.IMAGEID.CUT, Images.SMALLIMAGESIZE , Images.SMALLIMAGESIZE);
			tsbCut.Name = "EditCut";
			tsbCut.ToolTipText = tsbCut.Text;
			tsbCut.Click += new EventHandler( OnEditCut );

			tsbCopy.DisplayStyle  = ToolStripItemDisplayStyle.Image ;
			tsbCopy.Image = Images.GetIconAsBitmap( Images.IMAGEID.COPY, Images.SMALLIMAGESIZE , Images.SMALLIMAGESIZE);
			tsbCopy.Name = "EditCopy";
			tsbCopy.ToolTipText = tsbCopy.Text;
			tsbCopy.Click += new EventHandler( OnEditCopy );	

			tsbPaste.DisplayStyle  = ToolStripItemDisplayStyle.Image  ;
			tsbPaste.Image = Images.GetIconAsBitmap( Images.IMAGEID.PASTE, Images.SMALLIMAGESIZE , Images.SMALLIMAGESIZE);
			tsbPaste.Name = "EditPaste";
			tsbPaste.ToolTipText = tsbPaste.Text;
			tsbPaste.Click += new EventHandler( OnEditPaste );

			tsbDelete.DisplayStyle  = ToolStripItemDisplayStyle.Image  ;
			tsbDelete.Image =  Images.GetIconAsBitmap( Images.IMAGEID.EDIT_DELETE, Images.SMALLIMAGESIZE , Images.SMALLIMAGESIZE);
			tsbDelete.Name = "EditDelete";
			tsbDelete.ToolTipText = tsbDelete.Text;
			tsbDelete.Click += new EventHandler( OnEditDelete );

			tsbUndo.DisplayStyle = ToolStripItemDisplayStyle.Image;
			tsbUndo.Image = Images.GetIconAsBitmap( Images.IMAGEID.UNDO, Images.SMALLIMAGESIZE , Images.SMALLIMAGESIZE);
			tsbUndo.Name = "EditUndo";
			tsbUndo.ToolTipText = tsbUndo.Text;
			tsbUndo.Click += new EventHandler( OnEditUndo );

			tsbRedo.DisplayStyle = ToolStripItemDisplayStyle.Image;
			tsbRedo.Image = Images.GetIconAsBitmap( Images.IMAGEID.REDO, Images.SMALLIMAGESIZE , Images.SMALLIMAGESIZE);
			tsbRedo.Name = "EditRedo";
			tsbRedo.ToolTipText = tsbRedo.Text;
			tsbRedo.Click += new EventHandler( OnEditRedo );	
			 
			tsbWorkspaceLayout.DisplayStyle = ToolStripItemDisplayStyle.Image;
			tsbWorkspaceLayout.Image = Images.GetIconAsBitmap( Images.IMAGEID.WINDOW_TILE_ONE, Images.SMALLIMAGESIZE , Images.SMALLIMAGESIZE);  
			tsbWorkspaceLayout.Name = "TileWindow";
			tsbWorkspaceLayout.ToolTipText = tsbWorkspaceLayout.Text;
            tsbWorkspaceLayout.ShowDropDownArrow = true;

			// This button shows its text beside the image because _UpdateProcessFlowDropDown later
			// replaces that text with the active flow's label. The tooltip uses its own text key
			// rather than copying Text.
			tsbProcessFlow.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsbProcessFlow.ToolTipText = _MenuText( "ProcessFlow.TooltipShortcut" );
			tsbProcessFlow.Image = Images.GetIconAsBitmap( Images.IMAGEID.PROCESS_FLOW, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE );
			// ButtonClick fires only for the main part of the split button. It uses the same
			// handler as the list items, which can tell them apart by Tag: each list item's Tag is
			// its container, and the button's Tag is the active flow set in
			// _UpdateProcessFlowDropDown.
			tsbProcessFlow.ButtonClick += new EventHandler( OnProcessFlowItemClicked );

			// The order of this array decides the indices that the configured add-ins position
			// counts against: File 0, Edit 1, View 2, Tasks 3, and so on. Separators and buttons
			// count as items too.
			msMainMenu.Items.AddRange( new ToolStripItem[] {
				tsbFile,
				tsbEdit,
				tsbView,
				tsbTasks,
				tsbProgram,
				tsbTools,	
				tsbHelp,
				_Separator,
				tsbNew,
				tsbOpen,
				tsbSaveProject,
				_Separator,
				tsbPrint,
				tsbCut,
				tsbCopy,
				tsbPaste,
				tsbDelete,
				_Separator,
				tsbUndo,
				tsbRedo,
				_Separator,
				tsbWorkspaceLayout,  
				_Separator,
				tsbProcessFlow } );

			// Insert the customized top level add ins menu - if one was requested.
			const string addinSettingName = "CustomTopLevelAddinsMenu" ;

			// AppSettings gives null when the key is absent, and in that case no add-ins menu is
			// created.
			string addinMenuSettings = System.Configuration.ConfigurationManager.AppSettings[addinSettingName] ;

			if (addinMenuSettings != null)
			{
				// The setting holds a name and an optional position separated by ';'. For example,
				// "My Addins;4" gives the name "My Addins" and position 4. A value with no ';'
				// gives a one-element array, so the whole value becomes the name and the position
				// keeps its default. Any parts after the second are ignored.
				string[] settings = addinMenuSettings.Split( ';' ) ;

				string name = settings[0] ;
				// The position is 1-based. The default of 4 becomes index 3, which puts the new
				// menu in front of Tasks.
				int position = 4 ;  // The default position for this add in menu is the 4th menu, just before the Tasks menu.

				if (settings.Length > 1)
				{
					try
					{
						// A second part that is not an integer, including an empty one as in "My
						// Addins;", throws FormatException. The catch below logs it, and position
						// keeps its default of 4.
						position = Convert.ToInt32( settings[1], CultureInfo.InvariantCulture ) ;
					}
					catch (FormatException e)
					{
						_logger.Error(
							string.Format(
								"Value \"{0}\" for config file option \"{1}\" is not in expected format.  Expecting a name and an integer position, separated by a semi-colon.  For example, \"My Addins;4\".",
								addinMenuSettings,
								addinSettingName ),
							e ) ;
					}
				}

				// Convert the position to an array index, and ensure it's a valid index.
				position = Math.Min(Math.Max( 0, position - 1 ), msMainMenu.Items.Count ) ;

				// The configured name is used directly as the menu's text. No drop-down items or
				// handlers are attached here.
				tsbTopLevelAddins = new ToolStripMenuItem( name ) ;
				tsbTopLevelAddins.DisplayStyle = ToolStripItemDisplayStyle.Text ;
				tsbTopLevelAddins.Overflow = ToolStripItemOverflow.AsNeeded ;


				// The line above turned the 1-based position into an index and clamped it to the
				// valid insert range. For example, 0 or -2 gives 0 (first item), 4 gives 3 (before
				// Tasks), and 100 gives Items.Count (after the last button). A large value can
				// therefore place the menu among the toolbar buttons.
				msMainMenu.Items.Insert( position, tsbTopLevelAddins ) ;
			}
			
			// These calls come after the strip is filled because they add items to the buttons and
			// menus created above, such as tsbNew, tsbOpen and tsbWorkspaceLayout.
			_CreateNewDropDownItems();
			_CreateOpenDropDownItems();
			_CreateTileDropDownItems();
			_CreateFileMenuItems();
			_CreateEditMenuItems();
			_CreateViewMenuItems();
			_CreateTasksMenuItems();
			_CreateProgramMenuItems();
			_CreateToolsMenuItems();
			_CreateHelpMenuItems();
		}

		// This function loads drop down menu for the New button on the tool bar
		private void _CreateNewDropDownItems()
		{
			// Each New item gets an icon, a name, looked-up text and its own click handler. The
			// list is split into three groups: project; data, program, report and stored process;
			// and note, process flow and ordered list.
			tsiNewProject = new ToolStripMenuItem();
			tsiNewProject.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiNewProject.Image = Images.GetIconAsBitmap( Images.IMAGEID.PROJECT, Images.SMALLIMAGESIZE , Images.SMALLIMAGESIZE);
			tsiNewProject.Name = "FileNewProject";
			tsiNewProject.Text = _MenuText("File.New.Project"); ;  
			tsiNewProject.Click += new EventHandler( OnNewProject );

			tsiNewData = new ToolStripMenuItem();
			tsiNewData.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiNewData.Image = Images.GetIconAsBitmap( Images.IMAGEID.DATA, Images.SMALLIMAGESIZE , Images.SMALLIMAGESIZE);
			tsiNewData.Name = "FileNewData";
			tsiNewData.Text = _MenuText("File.New.Data"); ;  
			tsiNewData.Click += new EventHandler( OnNewData );

			tsiNewProgram = new ToolStripMenuItem();
			tsiNewProgram.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiNewProgram.Image = Images.GetIconAsBitmap( Images.IMAGEID.CODE, Images.SMALLIMAGESIZE , Images.SMALLIMAGESIZE);
			tsiNewProgram.Name = "FileNewCode";
			tsiNewProgram.Text = _MenuText( "File.New.Program"); ;  
			tsiNewProgram.Click += new EventHandler( OnNewCode );

			tsiNewReport = new ToolStripMenuItem();
			tsiNewReport.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiNewReport.Image = Images.GetIconAsBitmap( Images.IMAGEID.REPORT, Images.SMALLIMAGESIZE , Images.SMALLIMAGESIZE);
			tsiNewReport.Name = "FileNewReport";
			tsiNewReport.Text = _MenuText("File.New.Report"); ;  
			tsiNewReport.Click += new EventHandler( OnNewReport );

			tsiNewStoredProcess = new ToolStripMenuItem();
			tsiNewStoredProcess.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiNewStoredProcess.Image = Images.GetIconAsBitmap( Images.IMAGEID.STOREDPROCESS, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE );
			tsiNewStoredProcess.Name = "Stored Process";
			tsiNewStoredProcess.Text = _MenuText( "File.New.StoredProcess" ); ;
			tsiNewStoredProcess.Click += new EventHandler( OnFileNewStoredProcess );

			tsiNewNote = new ToolStripMenuItem();
			tsiNewNote.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiNewNote.Image = Images.GetIconAsBitmap( Images.IMAGEID.NOTE, Images.SMALLIMAGESIZE , Images.SMALLIMAGESIZE);
			tsiNewNote.Name = "FileNewNote";
			tsiNewNote.Text = _MenuText("File.New.Note"); ;  
			tsiNewNote.Click += new EventHandler( OnNewNote );

			tsiNewProcessFlow = new ToolStripMenuItem();
			tsiNewProcessFlow.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiNewProcessFlow.Image = Images.GetIconAsBitmap( Images.IMAGEID.PROCESS_FLOW_NEW, Images.SMALLIMAGESIZE , Images.SMALLIMAGESIZE);
			tsiNewProcessFlow.Name = "Process Flow";
			tsiNewProcessFlow.Text = _MenuText("File.New.ProcessFlow"); ;  
			tsiNewProcessFlow.Click += new EventHandler ( OnFileNewProcessFlow );

			tsiNewOrderedList = new ToolStripMenuItem();
			tsiNewOrderedList.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiNewOrderedList.Image = Images.GetIconAsBitmap( Images.IMAGEID.LIST, Images.SMALLIMAGESIZE , Images.SMALLIMAGESIZE);
			tsiNewOrderedList.Name = "ToolsOrderedList";
			tsiNewOrderedList.Text = _MenuText("File.New.OrderedList"); ;  
			tsiNewOrderedList.Click += new EventHandler( OnCreateOrderedList );

			// The order here, not the creation order above, decides how the items appear in the
			// New drop-down.
			tsbNew.DropDownItems.AddRange( new ToolStripItem[] {
				tsiNewProject,
				_Separator,
				tsiNewData,
				tsiNewProgram,
				tsiNewReport,
				tsiNewStoredProcess,
				_Separator,
				tsiNewNote,
				tsiNewProcessFlow,
				tsiNewOrderedList } );
		}
		
		// This function loads drop down menu for the Open button on the tool bar
		private void _CreateOpenDropDownItems()
		{
			// The Open items follow the same pattern as the New items, with one click handler per
			// source of content.
			tsiOpenProject = new ToolStripMenuItem();
			tsiOpenProject.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiOpenProject.Image = Images.GetIconAsBitmap( Images.IMAGEID.PROJECT_OPEN, Images.SMALLIMAGESIZE , Images.SMALLIMAGESIZE);
			tsiOpenProject.Name = "FileOpen";
			tsiOpenProject.Text = _MenuText("File.Open.Project"); ;
			tsiOpenProject.Click += new EventHandler( OnFileOpenProject );

			tsiOpenData = new ToolStripMenuItem();
			tsiOpenData.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiOpenData.Image = Images.GetIconAsBitmap( Images.IMAGEID.DATA_OPEN, Images.SMALLIMAGESIZE , Images.SMALLIMAGESIZE);
			tsiOpenData.Name = "FileOpenData";
			tsiOpenData.Text = _MenuText( "File.Open.Data"); ;
			tsiOpenData.Click += new EventHandler( OnFileOpenData );

			tsiOpenProgram = new ToolStripMenuItem();
			tsiOpenProgram.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiOpenProgram.Image = Images.GetIconAsBitmap( Images.IMAGEID.CODE_OPEN, Images.SMALLIMAGESIZE , Images.SMALLIMAGESIZE);
			tsiOpenProgram.Name = "FileOpenCode";
			tsiOpenProgram.Text =_MenuText( "File.Open.Program"); ;
			tsiOpenProgram.Click += new EventHandler( OnFileOpenCode );

			tsiOpenReport = new ToolStripMenuItem();
			tsiOpenReport.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiOpenReport.Image = Images.GetIconAsBitmap( Images.IMAGEID.REPORT_OPEN, Images.SMALLIMAGESIZE , Images.SMALLIMAGESIZE);
			tsiOpenReport.Name = "FileOpenReport";
			tsiOpenReport.Text = _MenuText( "File.Open.Report"); ;
			tsiOpenReport.Click += new EventHandler( OnFileOpenReport );

			tsiOpenStoredProcess = new ToolStripMenuItem();
			tsiOpenStoredProcess.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiOpenStoredProcess.Image = Images.GetIconAsBitmap( Images.IMAGEID.STOREDPROCESS_OPEN, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE );
			tsiOpenStoredProcess.Name = "FileOpenStoredProcess";
			tsiOpenStoredProcess.Text = _MenuText( "File.Open.StoredProcess" ); ;
			tsiOpenStoredProcess.Click += new EventHandler( OnFileOpenStoredProcess );

			tsiOpenOlapCube = new ToolStripMenuItem();
			tsiOpenOlapCube.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiOpenOlapCube.Image = Images.GetIconAsBitmap( Images.IMAGEID.OLAP_CUBE, Images.SMALLIMAGESIZE , Images.SMALLIMAGESIZE);
			tsiOpenOlapCube.Name = "OLAP Cube";
			tsiOpenOlapCube.Text = _MenuText( "File.Open.OlapCube"); ;
			tsiOpenOlapCube.Click += new EventHandler( OnFileOpenOLAPCube );

			tsiOpenInformationMap = new ToolStripMenuItem();
			tsiOpenInformationMap.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiOpenInformationMap.Image = Images.GetIconAsBitmap( Images.IMAGEID.IMFOMAP, Images.SMALLIMAGESIZE , Images.SMALLIMAGESIZE);
			tsiOpenInformationMap.Name = "Information Map";
			tsiOpenInformationMap.Text = _MenuText( "File.Open.InformationMap"); ;
			tsiOpenInformationMap.Click += new EventHandler( OnFileOpenInfomap );

			tsiOpenExchange = new ToolStripMenuItem();
			tsiOpenExchange.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiOpenExchange.Image = Images.GetIconAsBitmap( Images.IMAGEID.EXCHANGE, Images.SMALLIMAGESIZE , Images.SMALLIMAGESIZE);
			tsiOpenExchange.Name = "Exchange";
			tsiOpenExchange.Text = _MenuText( "File.Open.Exchange"); ;
			tsiOpenExchange.Click += new EventHandler( OnFileOpenFromExchange );

			tsiOpenOledb = new ToolStripMenuItem();
			tsiOpenOledb.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiOpenOledb.Image = Images.GetIconAsBitmap( Images.IMAGEID.OLEDB_OPEN, Images.SMALLIMAGESIZE , Images.SMALLIMAGESIZE);
			tsiOpenOledb.Name = "OLEDB";
			tsiOpenOledb.Text = _MenuText( "File.Open.Oledb"); ;
			tsiOpenOledb.Click += new EventHandler( OnFileOpenFromOLEDB );

			tsiOpenOdbc = new ToolStripMenuItem();
			tsiOpenOdbc.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiOpenOdbc.Image = Images.GetIconAsBitmap( Images.IMAGEID.ODBC_OPEN, Images.SMALLIMAGESIZE , Images.SMALLIMAGESIZE);
			tsiOpenOdbc.Name = "ODBC";
			tsiOpenOdbc.Text = _MenuText( "File.Open.Odbc"); ;
			tsiOpenOdbc.Click += new EventHandler( OnFileOpenFromODBC );

			tsiOpenOther = new ToolStripMenuItem();
			// This is the only Open item with no image, so it is set to show text alone.
			tsiOpenOther.DisplayStyle = ToolStripItemDisplayStyle.Text;              
			tsiOpenOther.Name = "Local file";
			tsiOpenOther.Text = _MenuText( "File.Open.Other"); ;
			tsiOpenOther.Click += new EventHandler( OnFileOpenOther );

			// The separators group the Open list into project; data and program; server and
			// external sources; and finally the local file item.
			tsbOpen.DropDownItems.AddRange( new ToolStripItem[] {
				tsiOpenProject,
				_Separator,
				tsiOpenData,
				tsiOpenProgram,
				_Separator,
				tsiOpenReport,
				tsiOpenStoredProcess,
				tsiOpenOlapCube,
				tsiOpenInformationMap,
				tsiOpenExchange,
				tsiOpenOledb,
				tsiOpenOdbc,
				_Separator,
				tsiOpenOther } );
		}

		// This function loads drop down menu for the Tile button on the tool bar
		private void _CreateTileDropDownItems()
		{
			// Add the window tile button and drop down items...
			tsiTileSingle = new ToolStripMenuItem();
			tsiTileSingle.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiTileSingle.Image = Images.GetIconAsBitmap( Images.IMAGEID.WINDOW_TILE_ONE, Images.SMALLIMAGESIZE , Images.SMALLIMAGESIZE);
			tsiTileSingle.Name = "TileSingle";
			tsiTileSingle.Text = _MenuText( "TileSingle" ); 
			tsiTileSingle.Click += new EventHandler( OnWindowTileSingle );
			// Single tiling starts out checked. With CheckOnClick false, clicking never toggles a
			// check mark by itself, so the marks change only when code sets Checked.
			tsiTileSingle.Checked = true;
			tsiTileSingle.CheckOnClick = false;

			tsiTileSideBySide = new ToolStripMenuItem();
			tsiTileSideBySide.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiTileSideBySide.Image = Images.GetIconAsBitmap( Images.IMAGEID.WINDOW_TILE_HORZ, Images.SMALLIMAGESIZE , Images.SMALLIMAGESIZE);
			tsiTileSideBySide.Name = "WindowTileHorizontally";
			tsiTileSideBySide.Text = _MenuText( "TileSideBySide"); 
			tsiTileSideBySide.Click += new EventHandler( OnWindowTileSideBySide );
			tsiTileSideBySide.CheckOnClick = false;

			tsiTileStacked= new ToolStripMenuItem();
			tsiTileStacked.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiTileStacked.Image = Images.GetIconAsBitmap( Images.IMAGEID.WINDOW_TILE_VERT, Images.SMALLIMAGESIZE , Images.SMALLIMAGESIZE);
			tsiTileStacked.Name = "WindowTileVertically";
			tsiTileStacked.Text = _MenuText( "TileStacked"); 
			tsiTileStacked.Click += new EventHandler( OnWindowTileStacked );
			tsiTileStacked.CheckOnClick = false;

			// The list shows Single, Stacked, SideBySide, which is not the order the items were
			// created in.
			tsbWorkspaceLayout.DropDownItems.AddRange( new ToolStripItem[] {
				tsiTileSingle,
				tsiTileStacked,
				tsiTileSideBySide } );
		}

		// This function updates the process flow toolbar button
		private void _UpdateProcessFlowDropDown()
		{
			// The text is reset first so that the button does not keep an old flow's name when
			// there is no project or no active flow.
			tsbProcessFlow.Text = _MenuText( "ProcessFlow" ) ;
			// The items and their bitmaps are made anew each time: release the old ones.
			ToolStripItem[] oldItems = tsbProcessFlow.DropDownItems.Cast<ToolStripItem>().ToArray();
			// The old items were copied into oldItems first, because Clear empties the collection.
			// Clearing before disposing also means the drop-down no longer holds the items being
			// disposed.
			tsbProcessFlow.DropDownItems.Clear();
			foreach (ToolStripItem oldItem in oldItems)
			{
				// Items added by this method always carry a bitmap made by ToBitmap, which is not
				// released along with the item, so it is disposed here explicitly.
				oldItem.Image.Dispose();
				oldItem.Dispose();
			}

			// With no project loaded, the button is disabled and its list stays empty.
			if (this.project == null)
			{
				tsbProcessFlow.Enabled = false;
				return;
			}

			tsbProcessFlow.Enabled = true;

			// Process flows are listed last...
			var projectContainers = new List<ContainerElement>();  // Standard project containers
			var processFlowContainers = new List<ContainerElement>();  // Process Flow containers
			// Containers of type PRO go into the first group and all other types into the second,
			// so project containers are listed first and process flows last. Each group keeps the
			// order it has in ContainerList.
			foreach (ContainerElement ce in project.ContainerList)
			{
				if (ce.TypeOfContainer == ContainerType.PRO)
					projectContainers.Add( ce );
				else
					processFlowContainers.Add( ce );
			}

			// Add the project containers...
			foreach (ContainerElement ce in projectContainers)
			{
				// ToBitmap makes a new bitmap on every call, which is why the next rebuild has to
				// dispose it. The Tag lets OnProcessFlowItemClicked know which container was
				// picked.
				ToolStripItem item = new ToolStripMenuItem( ce.Label, ce.IconSmall.ToBitmap() );
				item.Tag = ce;
				item.Click += new EventHandler( OnProcessFlowItemClicked );
				tsbProcessFlow.DropDownItems.Add( item );
			}

			// Add the process flow containers...
			foreach (ContainerElement ce in processFlowContainers)
			{
				// This builds items the same way as the loop above, so the disposal at the top of
				// this method applies to both groups.
				ToolStripItem item = new ToolStripMenuItem( ce.Label, ce.IconSmall.ToBitmap() ) ;
				item.Tag = ce;
				item.Click += new EventHandler( OnProcessFlowItemClicked );
				tsbProcessFlow.DropDownItems.Add( item );
			}

			// The label and Tag change only when the flow view exists and has an active flow.
			// Otherwise the button keeps the default text set at the top of this method.
			if (pcsFlowView != null && pcsFlowView.ActiveFlow != null)
			{
				tsbProcessFlow.Text = pcsFlowView.ActiveFlow.Label;
				tsbProcessFlow.Tag = pcsFlowView.ActiveFlow;  // Default for quick-launch button
			}
		}

		#endregion

	}  // End MainForm...
}  // End namespace...
