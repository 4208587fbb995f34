/*
 * Builds the drop-down items of the main form's File > Send To, Edit and View menus, plus the
 * Rows, Columns and Condition submenus under Edit. Each item gets its caption from _MenuText, and
 * many get a small icon from the shared image library. Each item is stored in a form field and,
 * when it has an action, wired to a handler on the form. Each builder fills the DropDownItems of a
 * parent menu that is created elsewhere, so those parents must exist before the builders run.
 * _CreateEditMenuItems creates the Edit items that own submenus before it calls the builders that
 * fill those submenus.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using System.Resources;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using Microsoft.Win32;
using log4net;
using GARRETRA.SharedImages;

using GARRETRA.Shared;

using GARRETRA.EG;
using GARRETRA.EG.Controls;
using GARRETRA.EG.Options;
using GARRETRA.EG.Utilities;
using GARRETRA.EG.DataAccess.DataModel;
using GARRETRA.EG.DataAccess.OpenDialogs;
using GARRETRA.EG.JalraLin;
using GARRETRA.EG.JalraLin.Forms;
using GARRETRA.Shared.AddIns;
using GARRETRA.Shared.AddIns.Consumers;
using GARRETRA.SharedUI;


namespace GARRETRA.EG.JalraLin
{
    public sealed partial class MainForm : Form
    {
        /// <summary>
        /// Fills the Send To drop-down. tsiFileSendTo is not created here, so it must already be
        /// assigned when this runs. The order on screen is set by the array passed to AddRange, not
        /// by the order of creation: the system viewer item is created after Word, Excel and
        /// PowerPoint but is listed before them.
        /// </summary>
        private void _CreateFileSendToMenuItems()
        {
            // Takes a localized caption key and shows text only, with no icon.
            tsiFileSendToSendProjectAsEmail = new ToolStripMenuItem(_MenuText("File.SendTo.SendProjectToEmail"));
            tsiFileSendToSendProjectAsEmail.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsiFileSendToSendProjectAsEmail.Click += new EventHandler(OnSendProjectToMail);
			tsiFileSendToSeparator2 = new ToolStripSeparator();
            tsiFileSendToEmail = new ToolStripMenuItem(_MenuText("File.SendTo.Email"));
            tsiFileSendToEmail.DisplayStyle = ToolStripItemDisplayStyle.Text;
            // Name is an identifier kept apart from the displayed caption, so it stays the same
            // whatever language _MenuText returns.
            tsiFileSendToEmail.Name = "Send To Mail Recipient";
            tsiFileSendToEmail.Click += new EventHandler(OnSendToMail);
            // The EGImages id is cast to the shared library's IMAGEID type so the shared
            // GetIconAsBitmap can look it up. SMALLIMAGESIZE is passed for both width and height,
            // which gives a square menu-sized bitmap.
            tsiFileSendToEmailAsStep = new ToolStripMenuItem(_MenuText("File.SendTo.EmailAsStep"), GARRETRA.SharedImages.Images.GetIconAsBitmap((GARRETRA.SharedImages.Images.IMAGEID) EGImages.IMAGEID.NODEOFFICEDOCUMENTSTEP, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE));
            tsiFileSendToEmailAsStep.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            tsiFileSendToEmailAsStep.Name = "MailAsStep";
			tsiFileSendToEmailAsStep.Click += new EventHandler(OnFileMailAsStep);

            // This separator divides the mail entries from the viewer and application entries in
            // the AddRange list below.
            tsiFileSendToSeparator = new ToolStripSeparator();
            // Word, Excel, PowerPoint and JMP are each built the same way: a caption, a task icon,
            // ImageAndText display, a fixed Name and one Click handler.
            tsiFileSendToWord = new ToolStripMenuItem(_MenuText("File.SendTo.Word"), GARRETRA.SharedImages.Images.GetIconAsBitmap((GARRETRA.SharedImages.Images.IMAGEID)EGImages.IMAGEID.TASKMICROSOFTWORD, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE));
            tsiFileSendToWord.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            tsiFileSendToWord.Name = "Send To Microsoft Word";
            tsiFileSendToWord.Click += new EventHandler(OnSendToWord);
            tsiFileSendToExcel = new ToolStripMenuItem(_MenuText("File.SendTo.Excel"), GARRETRA.SharedImages.Images.GetIconAsBitmap((GARRETRA.SharedImages.Images.IMAGEID)EGImages.IMAGEID.TASKMICROSOFTEXCEL, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE));
            tsiFileSendToExcel.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            tsiFileSendToExcel.Name = "Send To Microsoft Excel";
            tsiFileSendToExcel.Click += new EventHandler(OnSendToExcel);
            tsiFileSendToPowerPoint = new ToolStripMenuItem(_MenuText("File.SendTo.PowerPoint"),  GARRETRA.SharedImages.Images.GetIconAsBitmap((GARRETRA.SharedImages.Images.IMAGEID)EGImages.IMAGEID.TASKMICROSOFTPOWERPOINT, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE));
            tsiFileSendToPowerPoint.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            tsiFileSendToPowerPoint.Name = "Send To Microsoft PowerPoint";
            tsiFileSendToPowerPoint.Click += new EventHandler(OnSendToPowerPoint);

            // w,e,s,p,r are used by the other send to menus

            string s = SharedEnvironment.HtmlSystemViewer;
            // The system viewer caption comes from SharedEnvironment rather than from _MenuText,
            // so it has no hotkey marker of its own. This loop adds one by putting '&' before the
            // first character that does not clash with the other Send To hotkeys. The string must
            // not be null, or reading its Length throws.
            char c;
            for (int i = 0; i < s.Length; i++)
            {
                // Only one character is tested per pass. The set holds upper and lower case so
                // that neither form is picked, and it holds the space because a space cannot act
                // as a hotkey.
                c = s[i];
                // IndexOfAny returns -1 when the one-character string matches nothing in the set,
                // so "< 0" means this character is free to use. For "Preview", 'P', 'r' and 'e'
                // are all in the set, so the first free character is 'v' at index 3.
                if (c.ToString().IndexOfAny(new char[]
                {
                    'r', 's', 'w', 'e', 'p', 'R', 'S', 'W', 'E', 'P', ' '
                }) < 0) // we don't want the hotkey char to be in this set
                {
                    // Putting '&' in front makes the next character the hotkey in a WinForms menu
                    // caption. Continuing the "Preview" example, inserting at index 3 gives
                    // "Pre&view", so Alt+V picks this item. If every character is in the set, or
                    // the string is empty, nothing is inserted and the item has no hotkey.
                    s = s.Insert(i, "&");
                    // The break is required. After the insert, s[i] is '&' and the chosen
                    // character moves to i+1. If the loop went on, it would find that same
                    // character again, insert another '&', and keep growing the string forever.
                    break;
                }
            }

            // The possibly changed string is used directly as the caption, with no icon, which
            // matches the Text display style set below.
            tsiFileSendToSystemViewer = new ToolStripMenuItem(s);
            tsiFileSendToSystemViewer.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsiFileSendToSystemViewer.Name = "Send To System Viewer";
            tsiFileSendToSystemViewer.Click += new EventHandler(OnSendToSystemViewer);
            tsiFileSendToJmp = new ToolStripMenuItem(_MenuText("File.SendTo.Jmp"),  GARRETRA.SharedImages.Images.GetIconAsBitmap((GARRETRA.SharedImages.Images.IMAGEID)EGImages.IMAGEID.TASKJMPSCRIPT, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE));
            tsiFileSendToJmp.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            tsiFileSendToJmp.Name = "Send To JMP";
            tsiFileSendToJmp.Click += new EventHandler(OnSendToJmp);
            // AddRange appends these items to whatever tsiFileSendTo already holds, in array
            // order. The two separators split the entries into three groups: sending the project,
            // sending the current item by mail, and opening it in a viewer or another application.
            tsiFileSendTo.DropDownItems.AddRange(new ToolStripItem[]
            {
                tsiFileSendToSendProjectAsEmail,
                tsiFileSendToSeparator2,
                tsiFileSendToEmail,
                tsiFileSendToEmailAsStep,
                tsiFileSendToSeparator,
                tsiFileSendToSystemViewer,
                tsiFileSendToWord,
                tsiFileSendToExcel,
                tsiFileSendToPowerPoint,
                tsiFileSendToJmp
            });
        }
        /// <summary>
        /// Creates every Edit item first, then adds them to tsbEdit, and only after that calls the
        /// submenu builders. Those builders use tsiEditRows, tsiEditColumns and tsiEditCondition,
        /// which are assigned in this method, so they must not be called earlier.
        /// </summary>
        private void _CreateEditMenuItems()
        {
            // The Undo, Redo, Cut, Copy, Paste, Find and Replace items each get an icon and a Ctrl
            // shortcut. ShortcutKeys combines a letter key and the Control modifier with a bitwise
            // OR.
            tsiEditUndo = new ToolStripMenuItem(_MenuText("Edit.Undo"), GARRETRA.SharedImages.Images.GetIconAsBitmap((GARRETRA.SharedImages.Images.IMAGEID)EGImages.IMAGEID.FILEUNDO, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE));
            tsiEditUndo.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            tsiEditUndo.Name = "EditUndo";
            // Ctrl+Z is handled by the menu item, so the key runs OnEditUndo even while the menu
            // is closed.
            tsiEditUndo.ShortcutKeys = Keys.Z | Keys.Control;
            tsiEditUndo.Click += new EventHandler(OnEditUndo);
            tsiEditRedo = new ToolStripMenuItem(_MenuText("Edit.Redo"), GARRETRA.SharedImages.Images.GetIconAsBitmap((GARRETRA.SharedImages.Images.IMAGEID)EGImages.IMAGEID.FILEREDO, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE));
            tsiEditRedo.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            tsiEditRedo.Name = "EditRedo";
            tsiEditRedo.ShortcutKeys = Keys.Y | Keys.Control;
            tsiEditRedo.Click += new EventHandler(OnEditRedo);
            tsiEditCut = new ToolStripMenuItem(_MenuText("Edit.Cut"), GARRETRA.SharedImages.Images.GetIconAsBitmap((GARRETRA.SharedImages.Images.IMAGEID)EGImages.IMAGEID.FILECUT, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE));
            tsiEditCut.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            tsiEditCut.Name = "EditCut";
            tsiEditCut.ShortcutKeys = Keys.X | Keys.Control;
            tsiEditCut.Click += new EventHandler(OnEditCut);
            tsiEditCopy = new ToolStripMenuItem(_MenuText("Edit.Copy"), GARRETRA.SharedImages.Images.GetIconAsBitmap((GARRETRA.SharedImages.Images.IMAGEID)EGImages.IMAGEID.FILECOPY, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE));
            tsiEditCopy.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            tsiEditCopy.Name = "EditCopy";
            tsiEditCopy.ShortcutKeys = Keys.C | Keys.Control;
            tsiEditCopy.Click += new EventHandler(OnEditCopy);
            tsiEditPaste = new ToolStripMenuItem(_MenuText("Edit.Paste"), GARRETRA.SharedImages.Images.GetIconAsBitmap((GARRETRA.SharedImages.Images.IMAGEID)EGImages.IMAGEID.FILEPASTE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE));
            tsiEditPaste.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            tsiEditPaste.Name = "EditPaste";
            tsiEditPaste.ShortcutKeys = Keys.V | Keys.Control;
            tsiEditPaste.Click += new EventHandler(OnEditPaste);
            // Delete gets an icon and a handler but no ShortcutKeys value, so it is reached only
            // through the menu.
            tsiEditDelete = new ToolStripMenuItem(_MenuText("Edit.Delete"), GARRETRA.SharedImages.Images.GetIconAsBitmap((GARRETRA.SharedImages.Images.IMAGEID)EGImages.IMAGEID.FILEDELETE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE));
            tsiEditDelete.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            tsiEditDelete.Name = "EditDelete";
            tsiEditDelete.Click += new EventHandler(OnEditDelete);
            // Select All shows text only and uses Ctrl+A.
            tsiEditSelectAll = new ToolStripMenuItem(_MenuText("Edit.SelectAll"));
            tsiEditSelectAll.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsiEditSelectAll.Name = "EditSelectAll";
            tsiEditSelectAll.ShortcutKeys = Keys.A | Keys.Control;
            tsiEditSelectAll.Click += new EventHandler(OnEditSelectAll);
            // Format Code is text only and bound to Ctrl+I.
            tsiEditFormatCode = new ToolStripMenuItem(_MenuText("Edit.FormatCode"));
            tsiEditFormatCode.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsiEditFormatCode.Name = "EditFormatCode";
            tsiEditFormatCode.ShortcutKeys = Keys.I | Keys.Control;
            tsiEditFormatCode.Click += new EventHandler(OnEditFormatCode);
            
            tsiEditExportAsHtml = new ToolStripMenuItem(_MenuText("Edit.ExportAsHtml"));
            tsiEditExportAsHtml.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsiEditExportAsHtml.Name = "EditExportAsHtml";
            tsiEditExportAsHtml.ShortcutKeys = Keys.I | Keys.Control;
            tsiEditExportAsHtml.Click += new EventHandler(OnEditExportAsHtml);
            // Condition gets no Click handler and no Name. It acts only as the parent of the Add,
            // Edit and Remove items that _CreateEditConditionMenuItems adds later.
            tsiEditCondition = new ToolStripMenuItem(_MenuText("Edit.Condition"));
            tsiEditCondition.DisplayStyle = ToolStripItemDisplayStyle.Text;
            // Expand All and Collapse All show text only and have no shortcut keys or Name.
            tsiEditExpandAll = new ToolStripMenuItem(_MenuText("Edit.ExpandAll"));
            tsiEditExpandAll.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsiEditExpandAll.Click += new EventHandler(OnEditExpandAll);
            tsiEditCollapseAll = new ToolStripMenuItem(_MenuText("Edit.CollapseAll"));
            tsiEditCollapseAll.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsiEditCollapseAll.Click += new EventHandler(OnEditCollapseAll);
            tsiEditFind = new ToolStripMenuItem(_MenuText("Edit.Find"), GARRETRA.SharedImages.Images.GetIconAsBitmap((GARRETRA.SharedImages.Images.IMAGEID)EGImages.IMAGEID.FILEFIND, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE));
            tsiEditFind.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            tsiEditFind.Name = "EditFind";
            tsiEditFind.ShortcutKeys = Keys.F | Keys.Control;
            tsiEditFind.Click += new EventHandler(OnEditFind);
            tsiEditReplace = new ToolStripMenuItem(_MenuText("Edit.Replace"), GARRETRA.SharedImages.Images.GetIconAsBitmap((GARRETRA.SharedImages.Images.IMAGEID)EGImages.IMAGEID.FILEREPLACE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE));
            tsiEditReplace.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            tsiEditReplace.Name = "EditReplace";
            tsiEditReplace.ShortcutKeys = Keys.H | Keys.Control;
            tsiEditReplace.Click += new EventHandler(OnEditReplace);
            // The Protect Data item's Name and handler use the "DataReadOnly" wording rather than
            // its caption key.
            tsiEditProtectData = new ToolStripMenuItem(_MenuText("Edit.ProtectData"));
            tsiEditProtectData.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsiEditProtectData.Name = "DataReadOnly";
            tsiEditProtectData.Click += new EventHandler(OnDataReadOnly);
            // Rows and Columns get icons but no Click handler. They only open the submenus filled
            // by _CreateEditRowsMenuItems and _CreateEditColumnsMenuItems.
            tsiEditRows = new ToolStripMenuItem(_MenuText("Edit.Rows"), GARRETRA.SharedImages.Images.GetIconAsBitmap((GARRETRA.SharedImages.Images.IMAGEID)EGImages.IMAGEID.NODERECORDS, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE));
            tsiEditRows.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            tsiEditColumns = new ToolStripMenuItem(_MenuText("Edit.Columns"), GARRETRA.SharedImages.Images.GetIconAsBitmap((GARRETRA.SharedImages.Images.IMAGEID)EGImages.IMAGEID.NODEFIELDS, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE));
            tsiEditColumns.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;

            // Go To is text only and bound to Ctrl+G.
            tsiEditGoTo = new ToolStripMenuItem(_MenuText("Edit.GoTo"));
            tsiEditGoTo.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsiEditGoTo.ShortcutKeys = Keys.G | Keys.Control;
            tsiEditGoTo.Click += new EventHandler(OnEditGoTo);
            // The _Separator entries split the Edit menu into groups: undo and redo, condition,
            // clipboard and selection, code formatting, outline and search, and data protection
            // with row, column and go-to commands.
            tsbEdit.DropDownItems.AddRange(new ToolStripItem[]
            {
                tsiEditUndo,
                tsiEditRedo,

                _Separator,
                
                tsiEditCondition,

                _Separator,
                
                tsiEditCut,
                tsiEditCopy,
                tsiEditPaste,
                tsiEditDelete,
                tsiEditSelectAll,

                _Separator,

                tsiEditFormatCode,

                _Separator,

                tsiEditExpandAll,
                tsiEditCollapseAll,
                tsiEditFind,
                tsiEditReplace,

                _Separator,

                tsiEditProtectData,
                tsiEditRows,
                tsiEditColumns,
                tsiEditGoTo
                });
             // These calls run after the AddRange above, so the parent items are already in the
             // Edit menu when their own drop-downs are filled.
             _CreateEditRowsMenuItems();
             _CreateEditColumnsMenuItems();
             _CreateEditConditionMenuItems();
       }
        /// <summary>
        /// Fills the Rows submenu. tsiEditRows must already have been created by
        /// _CreateEditMenuItems, since this method only adds to its DropDownItems.
        /// </summary>
        private void _CreateEditRowsMenuItems()
        {
            // Insert and Append each get their own icon and handler. The _Separator in the list
            // below puts them in a group apart from the visibility commands.
            tsiEditRowsInsert = new ToolStripMenuItem(_MenuText("Edit.Rows.Insert"), GARRETRA.SharedImages.Images.GetIconAsBitmap((GARRETRA.SharedImages.Images.IMAGEID)EGImages.IMAGEID.NODERECORDSINSERT, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE));
            tsiEditRowsInsert.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            tsiEditRowsInsert.Name = "RowsInsert";
            tsiEditRowsInsert.Click += new EventHandler(OnRowsInsert);
            tsiEditRowsAppend = new ToolStripMenuItem(_MenuText("Edit.Rows.Append"), GARRETRA.SharedImages.Images.GetIconAsBitmap((GARRETRA.SharedImages.Images.IMAGEID)EGImages.IMAGEID.NODERECORDSADD, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE));
            tsiEditRowsAppend.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            tsiEditRowsAppend.Name = "RowsAppend";
            tsiEditRowsAppend.Click += new EventHandler(OnRowsAppend);
            tsiEditRowsHide = new ToolStripMenuItem(_MenuText("Edit.Rows.Hide"), GARRETRA.SharedImages.Images.GetIconAsBitmap((GARRETRA.SharedImages.Images.IMAGEID)EGImages.IMAGEID.NODERECORDSHIDE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE));
            tsiEditRowsHide.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            tsiEditRowsHide.Name = "RowsHide";
            tsiEditRowsHide.Click += new EventHandler(OnRowsHide);
            tsiEditRowsShow = new ToolStripMenuItem(_MenuText("Edit.Rows.Show"), GARRETRA.SharedImages.Images.GetIconAsBitmap((GARRETRA.SharedImages.Images.IMAGEID)EGImages.IMAGEID.NODERECORDSSHOW, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE));
            tsiEditRowsShow.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            tsiEditRowsShow.Name = "RowsShow";
            tsiEditRowsShow.Click += new EventHandler(OnRowsShow);
            // Hold uses the frozen-rows icon, while Free, created next, has no icon and shows text
            // only.
            tsiEditRowsHold = new ToolStripMenuItem(_MenuText("Edit.Rows.Hold"), GARRETRA.SharedImages.Images.GetIconAsBitmap((GARRETRA.SharedImages.Images.IMAGEID)EGImages.IMAGEID.NODERECORDSFROZEN, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE));
            tsiEditRowsHold.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            tsiEditRowsHold.Name = "RowsHold";
            tsiEditRowsHold.Click += new EventHandler(OnRowsHold);
            tsiEditRowsFree = new ToolStripMenuItem(_MenuText("Edit.Rows.Free"));
            tsiEditRowsFree.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsiEditRowsFree.Name = "RowsFree";
            tsiEditRowsFree.Click += new EventHandler(OnRowsFree);
            tsiEditRowsHeight = new ToolStripMenuItem(_MenuText("Edit.Rows.Height"), GARRETRA.SharedImages.Images.GetIconAsBitmap((GARRETRA.SharedImages.Images.IMAGEID)EGImages.IMAGEID.NODERECORDSHEIGHT, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE));
            tsiEditRowsHeight.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            tsiEditRowsHeight.Name = "RowsHeight";
            tsiEditRowsHeight.Click += new EventHandler(OnRowsHeight);
            // Items are grouped as adding rows, then hide, show, hold and free, then height, with
            // _Separator between the groups.
            tsiEditRows.DropDownItems.AddRange(new ToolStripItem[]
                {
                    tsiEditRowsInsert,
                    tsiEditRowsAppend,

                    _Separator,

                    tsiEditRowsHide,
                    tsiEditRowsShow,
                    tsiEditRowsHold,
                    tsiEditRowsFree,

                    _Separator,

                    tsiEditRowsHeight
                });
        }
        /// <summary>
        /// Fills the Columns submenu in the same way as the Rows submenu, except that there is no
        /// Append item. tsiEditColumns must already exist.
        /// </summary>
        private void _CreateEditColumnsMenuItems()
        {
            tsiEditColumnsInsert = new ToolStripMenuItem(_MenuText("Edit.Columns.Insert"), GARRETRA.SharedImages.Images.GetIconAsBitmap((GARRETRA.SharedImages.Images.IMAGEID)EGImages.IMAGEID.NODEFIELDSINSERT, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE));
            tsiEditColumnsInsert.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            tsiEditColumnsInsert.Name = "ColumnsInsert";
            tsiEditColumnsInsert.Click += new EventHandler(OnColumnsInsert);
            tsiEditColumnsHide = new ToolStripMenuItem(_MenuText("Edit.Columns.Hide"), GARRETRA.SharedImages.Images.GetIconAsBitmap((GARRETRA.SharedImages.Images.IMAGEID)EGImages.IMAGEID.NODEFIELDSHIDE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE));
            tsiEditColumnsHide.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            tsiEditColumnsHide.Name = "ColumnsHide";
            tsiEditColumnsHide.Click += new EventHandler(OnColumnsHide);
            tsiEditColumnsShow = new ToolStripMenuItem(_MenuText("Edit.Columns.Show"), GARRETRA.SharedImages.Images.GetIconAsBitmap((GARRETRA.SharedImages.Images.IMAGEID)EGImages.IMAGEID.NODEFIELDSSHOW, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE));
            tsiEditColumnsShow.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            tsiEditColumnsShow.Name = "ColumnsShow";
            tsiEditColumnsShow.Click += new EventHandler(OnColumnsShow);
            tsiEditColumnsHold = new ToolStripMenuItem(_MenuText("Edit.Columns.Hold"), GARRETRA.SharedImages.Images.GetIconAsBitmap((GARRETRA.SharedImages.Images.IMAGEID)EGImages.IMAGEID.NODEFIELDSFROZEN, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE));
            tsiEditColumnsHold.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            tsiEditColumnsHold.Name = "ColumnsHold";
            tsiEditColumnsHold.Click += new EventHandler(OnColumnsHold);
            // Like its Rows counterpart, Free has no icon and shows text only.
            tsiEditColumnsFree = new ToolStripMenuItem(_MenuText("Edit.Columns.Free"));
            tsiEditColumnsFree.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsiEditColumnsFree.Name = "ColumnsFree";
            tsiEditColumnsFree.Click += new EventHandler(OnColumnsFree);
            tsiEditColumnsWidth = new ToolStripMenuItem(_MenuText("Edit.Columns.Width"), GARRETRA.SharedImages.Images.GetIconAsBitmap((GARRETRA.SharedImages.Images.IMAGEID)EGImages.IMAGEID.NODEFIELDSWIDTH, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE));
            tsiEditColumnsWidth.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            tsiEditColumnsWidth.Name = "ColumnsWidth";
            tsiEditColumnsWidth.Click += new EventHandler(OnColumnsWidth);
            // The separators set Insert apart, then hide, show, hold and free, then Width on its
            // own.
            tsiEditColumns.DropDownItems.AddRange(new ToolStripItem[]
                {
                    tsiEditColumnsInsert,
                    _Separator,
                    tsiEditColumnsHide,
                    tsiEditColumnsShow,
                    tsiEditColumnsHold,
                    tsiEditColumnsFree,
                    _Separator,
                    tsiEditColumnsWidth
                });
        }
        /// <summary>
        /// Fills the Condition submenu with three text-only items. It uses tsiEditCondition, which
        /// must already have been created by _CreateEditMenuItems.
        /// </summary>
        private void _CreateEditConditionMenuItems()
        {
            // None of the three condition items is given a Name or shortcut keys. Only their Click
            // handlers tell them apart in code.
            tsiEditConditionAdd = new ToolStripMenuItem(_MenuText("Edit.Condition.Add"));
            tsiEditConditionAdd.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsiEditConditionAdd.Click += new EventHandler(OnAddCondition);
            tsiEditConditionEdit = new ToolStripMenuItem(_MenuText("Edit.Condition.Edit"));
            tsiEditConditionEdit.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsiEditConditionEdit.Click += new EventHandler(OnEditCondition);
            tsiEditConditionRemove = new ToolStripMenuItem(_MenuText("Edit.Condition.Remove"));
            tsiEditConditionRemove.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsiEditConditionRemove.Click += new EventHandler(OnRemoveCondition);
            // Add, Edit and Remove appear in that order with no separators.
            tsiEditCondition.DropDownItems.AddRange(new ToolStripItem[]
                {
                    tsiEditConditionAdd,
                    tsiEditConditionEdit,
                    tsiEditConditionRemove
                });
        }
        /// <summary>
        /// Builds the View menu items and adds them to tsbView, which is created elsewhere. It then
        /// calls the workspace layout builder as the last step, once every field in this method has
        /// been assigned.
        /// </summary>
        private void _CreateViewMenuItems()
        {
            // This icon is picked by a numeric IMAGEID value rather than an EGImages name. Both
            // are cast to the same shared IMAGEID type.
            tsiViewMaximizeWorkspace = new ToolStripMenuItem(_MenuText("View.MaximizeWorkspace"), GARRETRA.SharedImages.Images.GetIconAsBitmap((GARRETRA.SharedImages.Images.IMAGEID)1737, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE));
            tsiViewMaximizeWorkspace.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            tsiViewMaximizeWorkspace.Name = "MaximizeContentView";
            tsiViewMaximizeWorkspace.ShortcutKeys = Keys.M | Keys.Control;
            // Attaching the handler as a method group has the same effect as the new EventHandler
            // form used by the other items.
            tsiViewMaximizeWorkspace.Click += OnMaximizeWorkspace;

            // Workspace Layout has no icon, Name or Click handler. It is created here before
            // _CreateViewWorkspaceLayoutMenuItems runs at the end of this method.
            tsiViewWorkspaceLayout = new ToolStripMenuItem(_MenuText("View.WorkspaceLayout"));
            tsiViewWorkspaceLayout.DisplayStyle = ToolStripItemDisplayStyle.Text;

            tsiViewProject = new ToolStripMenuItem(_MenuText("View.Project"), GARRETRA.SharedImages.Images.GetIconAsBitmap((GARRETRA.SharedImages.Images.IMAGEID)EGImages.IMAGEID.VIEWPROJECT, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE));
            tsiViewProject.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            tsiViewProject.Name = "ViewProject";
            tsiViewProject.Click += new EventHandler(OnShowProjectView);
            tsiViewProcessFlow = new ToolStripMenuItem(_MenuText("View.ProcessFlow"), GARRETRA.SharedImages.Images.GetIconAsBitmap((GARRETRA.SharedImages.Images.IMAGEID)EGImages.IMAGEID.PROCESSPROCESSFLOW, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE));
            tsiViewProcessFlow.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            tsiViewProcessFlow.Name = "ViewProcessFlow";
            // F4 is used without a modifier, so pressing it alone opens the process flow view.
            tsiViewProcessFlow.ShortcutKeys = Keys.F4;
            tsiViewProcessFlow.Click += new EventHandler(OnShowProcessFlowView);
            tsiViewTaskList = new ToolStripMenuItem(_MenuText("View.TaskList"), GARRETRA.SharedImages.Images.GetIconAsBitmap((GARRETRA.SharedImages.Images.IMAGEID)EGImages.IMAGEID.NODETASKS, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE));
            tsiViewTaskList.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            tsiViewTaskList.Name = "ViewTaskList";
            tsiViewTaskList.Click += new EventHandler(OnShowTaskListView);
            // The Name "ViewRepository" and the handler OnShowStoredProcessListView differ from
            // the caption key. Code that looks the item up by Name must use "ViewRepository".
            tsiViewGarretraFolders = new ToolStripMenuItem(_MenuText("View.GarretraFolders"), GARRETRA.SharedImages.Images.GetIconAsBitmap((GARRETRA.SharedImages.Images.IMAGEID)EGImages.IMAGEID.NODEPROCESSTREE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE));
            tsiViewGarretraFolders.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            tsiViewGarretraFolders.Name = "ViewRepository";
            tsiViewGarretraFolders.Click += new EventHandler(OnShowStoredProcessListView);
            tsiViewServerList = new ToolStripMenuItem(_MenuText("View.ServerList"),  GARRETRA.SharedImages.Images.GetIconAsBitmap((GARRETRA.SharedImages.Images.IMAGEID)EGImages.IMAGEID.SEROVERLAY, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE));
            tsiViewServerList.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            tsiViewServerList.Name = "ViewServerList";
            tsiViewServerList.Click += new EventHandler(OnShowServerListView);
            // The macro variables item reuses the "ToolsMacroManager" Name and the
            // OnToolsMacroManager handler, so it runs the same action as any other item wired to
            // that handler.
            tsiViewMacroVariables = new ToolStripMenuItem(_MenuText("View.MacroVariables"),  GARRETRA.SharedImages.Images.GetIconAsBitmap((GARRETRA.SharedImages.Images.IMAGEID)EGImages.IMAGEID.NODEMACROVARIABLE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE));
            tsiViewMacroVariables.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            tsiViewMacroVariables.Name = "ToolsMacroManager";
            tsiViewMacroVariables.Click += new EventHandler(OnToolsMacroManager);
            tsiViewLog = new ToolStripMenuItem(_MenuText("View.ProjectLog"), GARRETRA.SharedImages.Images.GetIconAsBitmap((GARRETRA.SharedImages.Images.IMAGEID)EGImages.IMAGEID.NODELOG, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE));
            tsiViewLog.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            tsiViewLog.Name = "ViewProjectLog";
            tsiViewLog.Click += new EventHandler(OnShowProjectLogView);
            tsiViewTaskStatus = new ToolStripMenuItem(_MenuText("View.TaskStatus"), GARRETRA.SharedImages.Images.GetIconAsBitmap((GARRETRA.SharedImages.Images.IMAGEID)EGImages.IMAGEID.NODEPROJECTTASKSTATUS, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE));
            tsiViewTaskStatus.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            tsiViewTaskStatus.Name = "ViewTaskStatus";
            tsiViewTaskStatus.Click += new EventHandler(OnShowTaskStatusView);
            // The separators split the View menu into workspace controls, the project and process
            // flow views, the tool panes, and the log and task status views.
            tsbView.DropDownItems.AddRange(new ToolStripItem[]
                {
                    tsiViewMaximizeWorkspace,
                    tsiViewWorkspaceLayout,

                    _Separator,

                    tsiViewProject,
                    tsiViewProcessFlow,
                    
                    _Separator,
                    
                    tsiViewTaskList,
                    tsiViewGarretraFolders,
                    tsiViewServerList,
                    tsiViewMacroVariables,

                    _Separator,

                    tsiViewLog,
                    tsiViewTaskStatus
                });

            // This runs after the AddRange call, so tsiViewWorkspaceLayout is already assigned and
            // already in the View menu when this builder is called.
            _CreateViewWorkspaceLayoutMenuItems();
        }
    }
}
