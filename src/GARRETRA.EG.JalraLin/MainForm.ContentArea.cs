/*
 * Manages the main form's content area, where one or more ContentPanel tiles host element views
 * and the process flow. ConfigureWindowTiles adds a second tile when leaving single-tile mode and
 * fills it from the tree selection, the active element or the active flow. DrawTileWindows then
 * docks every tile into DockPanelCenter.Panel1 and syncs the layout menu checks, the layout icon,
 * the workspace buttons and the close buttons. The tile events drive closing, emptying and flow
 * requests. Each tile's header dropdown shares one list, m_ContentHeaderDropDownMenu: recently
 * used elements sit above m_ContentMruSeparator and containers below it, and the list is
 * refiltered each time a header opens. The OpenElementView overloads choose a target tile and hand
 * off to the four-argument overload.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using GARRETRA.SharedUI;
using GARRETRA.Shared.MSOffice;

using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.JobManagement;
using GARRETRA.EG.Controls;
using GARRETRA.EG.Controls.EGProjectTreeView;
using GARRETRA.EG.Utilities;
using SE = GARRETRA.EG.JalraLin;
using GARRETRA.EG.JalraLin;
using GARRETRA.Shared;
using GARRETRA.EG.ProjectElementViews;
using System.Drawing;

using GARRETRA.SharedPrompting;
using GARRETRA.EG.DataAccess.DataModel;
using GARRETRA.EG.StoredProcessAuthoring;
using GARRETRA.EG.SDS;
using GARRETRA.EG.SDS.Dialogs;
using GARRETRA.Report.Viewer;
using GARRETRA.Shared.FileSelectionDialogs;
using GARRETRA.Tasks.ImportData;

namespace GARRETRA.EG.JalraLin {
    /// <summary>
    /// Description of MainForm.
    /// </summary>
    public sealed partial class MainForm : Form {

        #region Public Class Methods / Elements

        #region WindowTile Management

        /// <summary>
        /// A tile is added only when going from exactly one tile to a tiled layout. Switching
        /// between Stacked and SideBySide with two tiles already present only re-docks them,
        /// because DrawTileWindows runs in every case.
        /// </summary>
        private void ConfigureWindowTiles(WindowTileOrientation o) {
            if (o != WindowTileOrientation.Single && AllContentPanels.Count == 1) {
                ContentPanel newTile = CreateNewWindowTile();
                List<Element> selectedElements = prjTreeView.GetSelectedElements();
                bool successfullySelectedElements = false;

                // Two selected elements count only if at least one is not a Collector. For
                // example, two Collectors leave the flag false, while a Collector plus a program
                // sets it true.
                if (selectedElements.Count == 2) {
                    if (selectedElements[0].Type != ElementType.Collector
                        || selectedElements[1].Type != ElementType.Collector) {
                        successfullySelectedElements = true;
                    }
                }

                if (successfullySelectedElements) {
                    OpenElementView(selectedElements[0], AllContentPanels[0]);
                    // The second element may already be open in some tile. In that case it is
                    // reused instead of being opened a second time.
                    ContentViewPanel existingView = FindElementViewEx(selectedElements[1]); // search all tiles
                    if (existingView == null) {
                        // The new tile joins AllContentPanels only if the view opened. Otherwise
                        // it is never docked, and DrawTileWindows lays out the single existing
                        // tile.
                        if (OpenElementView(selectedElements[1], newTile)) {
                            AllContentPanels.Add(newTile);
                        }
                    } else {
                        // If the first tile holds several views, they are copied into the new tile
                        // and the already-open view is made active there. Otherwise the new tile,
                        // showing the flow, is inserted at index 0, which pushes the old tile to
                        // index 1.
                        if (AllContentPanels[0].VisiblePanels.Count > 1) {
                            newTile.CopyFrom(AllContentPanels[0]);
                            newTile.ActiveViewPanel = existingView;
                            AllContentPanels.Add(newTile);
                        } else {
                            AllContentPanels.Insert(0, newTile);
                            ShowProcessFlow(newTile);
                        }
                    }
                } else if (AllContentPanels[0].ContainsProcessFlow) {
                    // The first tile shows the flow, so the new tile gets content views. The
                    // choice falls to the active element, then the first child of the active
                    // container, then the first child of the active flow, and finally an empty
                    // placeholder.
                    if (ActiveElement != null) {
                        if (ActiveElement is ContainerElement) {
                            // For a container, its first child is opened, not the container
                            // itself.
                            IList<Element> children = project.GetAllElementsInContainer(ActiveElement.ID);
                            if (children.Count > 0) {
                                if (OpenElementView(children[0], newTile)) {
                                    AllContentPanels.Add(newTile);
                                }
                            } else {
                                // An empty container still gets a tile, holding a placeholder view
                                // so the tile has something to display.
                                newTile.DisplayViewPanel(new EmptyContentViewPanel(), null);
                                AllContentPanels.Add(newTile);
                            }
                        } else {
                            if (OpenElementView(ActiveElement, newTile))
                                AllContentPanels.Add(newTile);
                        }
                    } else if (pcsFlowView.ActiveFlow == null) {
                        // With neither an active element nor an active flow, the new tile starts
                        // empty.
                        newTile.DisplayViewPanel(new EmptyContentViewPanel(), null);
                        AllContentPanels.Add(newTile);
                    } else {
                        // With no active element, the children of the flow currently shown in the
                        // flow view are used instead.
                        IList<Element> children = project.GetAllElementsInContainer(pcsFlowView.ActiveFlow.ID);
                        if (children.Count > 0) {
                            if (OpenElementView(children[0], newTile)) {
                                AllContentPanels.Add(newTile);
                            }
                        } else {
                            newTile.DisplayViewPanel(new EmptyContentViewPanel(), null);
                            AllContentPanels.Add(newTile);
                        }
                    }
                } else if (AllContentPanels[0].VisiblePanels.Count == 1) {
                    // The first tile shows one non-flow view, so a flow tile is inserted in front
                    // of it. The flow then lands in the Fill position and the existing view is
                    // docked beside it.
                    AllContentPanels.Insert(0, newTile);
                    ShowProcessFlow(newTile);
                } else {
                    // The first tile holds several non-flow views, so the new tile starts as a
                    // copy of them.
                    newTile.CopyFrom(AllContentPanels[0]);
                    AllContentPanels.Add(newTile);
                }
            }
            // Runs for every orientation, including Single, which removes extra tiles.
            DrawTileWindows(o);
        }

        /// <summary>
        /// Removes the ContentPanel tile
        /// </summary>
        /// <param name="cPanel"></param>
        private void RemoveWindowTile(ContentPanel cPanel) {
            // Handlers are detached before Dispose so the disposed panel no longer raises these
            // events into MainForm.
            AllContentPanels.Remove(cPanel);
            CloseAllElementViews(cPanel);
            cPanel.ContentAreaEmpty -= OnContentAreaEmpty;
            cPanel.ContentAreaClosed -= OnContentAreaClosed;
            cPanel.ContentAreaRequestsFlow -= OnContentAreaRequestsFlow;
            cPanel.ContentHeaderDropDownOpening -= OnContentHeaderDropDownOpening;
            cPanel.Dispose();
        }

        /// <summary>
        /// Creates a New instance of the ContentPanel and sets up the event handler
        /// </summary>
        private ContentPanel CreateNewWindowTile() {
            // The caller decides whether the tile is kept. Nothing is docked until it is added to
            // AllContentPanels and DrawTileWindows runs.
            ContentPanel newContent = new ContentPanel();
            newContent.ContentAreaEmpty += OnContentAreaEmpty;
            newContent.ContentAreaClosed += OnContentAreaClosed;
            newContent.ContentAreaRequestsFlow += OnContentAreaRequestsFlow;
            newContent.ContentHeaderDropDownOpening += OnContentHeaderDropDownOpening;
            newContent.SelectedWorkspaceToggled += OnSelectedWorkspaceToggled;
            newContent.TabIndex = 0;            
            newContent.Dock = DockStyle.Fill;
            return newContent;
        }
        
        /// <summary>
        /// Rebuilds Panel1's controls from AllContentPanels. The finally block runs even if layout
        /// throws, so the menus, icon and buttons always match m_WindowTileOrientation.
        /// </summary>
        private void DrawTileWindows(WindowTileOrientation tileOrientation) {
            try {
                if (tileOrientation == WindowTileOrientation.Single) {
                    // RemoveWindowTile shrinks the list, so index 1 is removed repeatedly until
                    // only the first tile is left.
                    while (AllContentPanels.Count > 1) {
                        RemoveWindowTile(AllContentPanels[1]);
                    }

                    // set orientation
                    m_WindowTileOrientation = WindowTileOrientation.Single;

                    //if flow panel is displaying an empty view, make sure we set the flow panel as active
                    if (AllContentPanels[0].ContainsEmptyView) {
                        // A placeholder is not left as the only tile; the flow replaces it.
                        ShowProcessFlow(AllContentPanels[0]);
                    }
                    AllContentPanels[0].ShowSelectedWorkspaceButton = false;
                    // The panel is cleared before re-adding, so a tile is never parented twice.
                    DockPanelCenter.Panel1.Controls.Clear();
                    AllContentPanels[0].Dock = DockStyle.Fill;
                    DockPanelCenter.Panel1.Controls.Add(AllContentPanels[0]);
                    AllContentPanels[0].TabIndex = 0;
                } else {
                    // The Fill tile is added first. Under WinForms reverse z-order docking it is
                    // laid out last and takes the space the edge-docked tiles leave.
                    DockPanelCenter.Panel1.Controls.Clear();
                    int count = 0;
                    foreach (ContentPanel panel in AllContentPanels) {
                        if (count == 0) {
                            panel.Dock = DockStyle.Fill;
                        } else {
                            // The orientation field is set only inside this branch. When a tiled
                            // orientation is requested while only one tile exists,
                            // m_WindowTileOrientation keeps its previous value.
                            if (tileOrientation == WindowTileOrientation.Stacked) {
                                panel.Dock = DockStyle.Bottom;
                                // Height is split by tile count. For example, a Panel1 height of
                                // 600 with 2 tiles gives the bottom tile 300, and the Fill tile
                                // takes the rest.
                                panel.Height = DockPanelCenter.Panel1.Height/AllContentPanels.Count;
                                // The splitter is added before its panel, so the panel docks at
                                // the edge first and the splitter sits just inside it, between it
                                // and the tiles further in.
                                panel.SplitterBefore.Dock = DockStyle.Bottom;

                                // set orientation
                                m_WindowTileOrientation = WindowTileOrientation.Stacked;
                            } else if (tileOrientation == WindowTileOrientation.SideBySide) {
                                panel.Dock = DockStyle.Right;
                                // Width is split the same way. For example, a width of 900 with 3
                                // tiles gives each right-docked tile 300.
                                panel.Width = DockPanelCenter.Panel1.Width/AllContentPanels.Count;
                                panel.SplitterBefore.Dock = DockStyle.Right;

                                // set orientation
                                m_WindowTileOrientation = WindowTileOrientation.SideBySide;
                            }
                            DockPanelCenter.Panel1.Controls.Add(panel.SplitterBefore);
                        }
                        DockPanelCenter.Panel1.Controls.Add(panel);
                        panel.TabIndex = count++;
                    }
                }
            } finally {
                ////make sure to set the checked state of each tool
                tsiTileSingle.Checked = m_WindowTileOrientation == WindowTileOrientation.Single;
                // The Tile menu and the View workspace menu carry matching items, so both are
                // checked from the same field.
                tsiViewWorkspaceSingle.Checked = m_WindowTileOrientation == WindowTileOrientation.Single;

                tsiTileSideBySide.Checked = m_WindowTileOrientation == WindowTileOrientation.SideBySide;
                tsiViewWorkspaceSideBySide.Checked = m_WindowTileOrientation == WindowTileOrientation.SideBySide;

                tsiTileStacked.Checked = m_WindowTileOrientation == WindowTileOrientation.Stacked;
                tsiViewWorkspaceStacked.Checked = m_WindowTileOrientation == WindowTileOrientation.Stacked;

                // The layout toolbar button's icon reflects the orientation that was actually
                // applied.
                switch (m_WindowTileOrientation) {
                    case WindowTileOrientation.Single: {
                            tsbWorkspaceLayout.Image = SharedImages.Images.GetIconAsBitmap(SharedImages.Images.IMAGEID.SINGLE_H_24PX, SharedImages.Images.SMALLIMAGESIZE, SharedImages.Images.SMALLIMAGESIZE);
                            break;
                        }
                    case WindowTileOrientation.Stacked: {
                            tsbWorkspaceLayout.Image = SharedImages.Images.GetIconAsBitmap(SharedImages.Images.IMAGEID.STACKED_V_24PX, SharedImages.Images.SMALLIMAGESIZE, SharedImages.Images.SMALLIMAGESIZE);
                            break;
                        }
                    case WindowTileOrientation.SideBySide: {
                            tsbWorkspaceLayout.Image = SharedImages.Images.GetIconAsBitmap(SharedImages.Images.IMAGEID.SBS_H_24PX, SharedImages.Images.SMALLIMAGESIZE, SharedImages.Images.SMALLIMAGESIZE);
                            break;
                        }
                }

                // Workspace buttons are shown only when there is more than one tile. With three
                // tiles, SelectedWorkspace comes out as false, true, true.
                int nPanels = AllContentPanels.Count,
                    currPanel = 0;
                for (; currPanel < nPanels; currPanel++) {
                    AllContentPanels[currPanel].ShowSelectedWorkspaceButton = nPanels > 1;
                    // this is a hack -- the code treats workspace 0 as the currently active workspace
                    // so, make sure that's the state of each workspace is correct after creating tiled
                    // workspaces.
                    AllContentPanels[currPanel].SelectedWorkspace = !(currPanel == 0);
                }

                // code that uses this checks for more than one to set only
                ApplyCloseButtonOnTiledWindows();
            }
        }

        /// <summary>
        /// In single mode the tile can be closed unless it shows the flow. With several tiles, all
        /// can be closed if none is empty. Otherwise the flow tile loses its close button unless it
        /// is itself empty; for example, a flow tile next to an empty tile gets none.
        /// </summary>
        public void ApplyCloseButtonOnTiledWindows() {
            if (AllContentPanels.Count == 1) { // single window mode
                AllContentPanels[0].ShowCloseButton = !AllContentPanels[0].ContainsProcessFlow;
                return;
            }
            bool hasEmptyPanes = false;
            foreach (ContentPanel cPanel in AllContentPanels) {
                if (cPanel.ContainsEmptyView) {
                    hasEmptyPanes = true;
                    break;
                }
            }

            foreach (ContentPanel cPanel in AllContentPanels) {
                if (!hasEmptyPanes) {
                    cPanel.ShowCloseButton = true;
                } else {
                    cPanel.ShowCloseButton = cPanel.ContainsEmptyView || !cPanel.ContainsProcessFlow;
                }
            }
        }
        #endregion WindowTile Management

        #region Public Class Methods / Elements

        #region Handled Events

        /// <summary>
        /// Every other tile receives the opposite of the sender's new state. With two tiles,
        /// toggling one on turns the other off.
        /// </summary>
        private void OnSelectedWorkspaceToggled(
            object sender, EventArgs e)
        {
            // The sender is assumed to be a ContentPanel; the loop reads senderPanel without a
            // null check.
            ContentPanel senderPanel = sender as ContentPanel;
            //go through all content panels and toggle the state of the selected workspace button
            foreach (ContentPanel panel in AllContentPanels) {
                if (senderPanel != panel) {
                    panel.SelectedWorkspace = !senderPanel.SelectedWorkspace;
                }
            }
        }

        /// <summary>
        /// Closes any open main-menu dropdowns. Only when the activated view holds a different
        /// element than last time does it rewire caret tracking, update the status bar and select
        /// the element in the tree. Activating anything that is not an ElementView clears
        /// m_LastActiveElementID, so the next view activation always counts as a change.
        /// </summary>
        private void OnChildWindowActivated(object sender, EventArgs e) {
            if (sender is ElementView) {
                // Hack ad hoc menus to go away.
                for (int i = 0; i < msMainMenu.Items.Count; i++) {
                    ToolStripDropDownItem tMenu = msMainMenu.Items[i] as ToolStripDropDownItem;
                    if (tMenu != null)
                        tMenu.HideDropDown();
                }

                // Re-activating the same element skips the rewiring, so CaretMoved is not
                // subscribed twice.
                if (m_LastActiveElementID != ((ElementView)sender).Element.ID) {
                    // Detaches the previous editor first, so its caret movements stop updating the
                    // status bar.
                    RemoveEditorCaretMovedEventForLastActiveEditor();

                    _lastChildWindowEnhancedEditorView = sender as EnhancedEditorView;
                    if (_lastChildWindowEnhancedEditorView == null) {
                        // Not an editor; blank out the caret
                        m_StatusBar.Caret = string.Empty;
                    } else {
                        m_StatusBar.Caret = string.Format(SR.GetString("EditorCaretLocation"),
                            _lastChildWindowEnhancedEditorView.Line, _lastChildWindowEnhancedEditorView.Column);
                        _lastChildWindowEnhancedEditorView.CaretMoved += EditorCaretMoved;
                    }

                    // Move selection to the active element view element
                    m_LastActiveElementID = ((ElementView)sender).Element.ID;
                    _SyncWithActiveElementView((ElementView)sender);
                }
            } else {
                m_LastActiveElementID = string.Empty;
                m_StatusBar.Caret = string.Empty;
            }
            // The commands (their keys and tool bar buttons) follow the view that has the focus, once it has it.
            BeginInvoke(new MethodInvoker(delegate { _OnEditDropDownOpening(sender, e); _UpdateProgramItemsForActiveElement(); }));
        }

        /// <summary>
        /// Any exception while detaching is swallowed. If the removal itself throws, the field
        /// keeps its reference.
        /// </summary>
        void RemoveEditorCaretMovedEventForLastActiveEditor() {
            try {
                if (_lastChildWindowEnhancedEditorView != null) {
                    _lastChildWindowEnhancedEditorView.CaretMoved -= EditorCaretMoved;
                    _lastChildWindowEnhancedEditorView = null;
                }
            } catch {
            }
        }

        /// <summary>
        /// Stops quietly if the view or its element is gone or disposed. For Data, a shortcut to it
        /// inside the active container is selected instead, so the selection lands on the entry
        /// under the current container.
        /// </summary>
        private void _SyncWithActiveElementView(ElementView eView) {
            if (eView == null || eView.IsDisposed)
                return;
            Element elem = eView.Element;
            
            if (elem == null || elem.IsDisposed)
                return;

            if (elem is Data) {
                ArrayList shortcuts = ((GARRETRA.EG.ProjectElements.Data)elem).ShortCutElements;
                if (shortcuts != null) {
                    foreach (ShortCutToElement s in shortcuts) {
                        // Only a shortcut that points to this element and lives in the active
                        // container is chosen, and the first match wins.
                        if (s.ReferenceElement.ID == elem.ID && ActiveContainer != null && s.Container == ActiveContainer.ID) {
                            elem = s;
                            break;
                        }
                    }
                }
            }
            SelectElement(elem);            
        }

        /// <summary>
        /// With several tiles, the emptied tile shows the flow only if every other tile is already
        /// empty; otherwise it gets a placeholder. With one tile, it always returns to the flow.
        /// </summary>
        private void OnContentAreaEmpty(object sender, EventArgs e) {

            ContentPanel cPanel = sender as ContentPanel;
            if (AllContentPanels.Count > 1) {
                CloseAllElementViews(cPanel);
                bool isEmpty = true;
                foreach (ContentPanel panel in AllContentPanels) {
                    if (panel != cPanel && !panel.ContainsEmptyView) {
                        isEmpty = false;
                        break;
                    }
                }
                if (isEmpty) {
                    ShowProcessFlow(cPanel);
                }
                else {
                    AddToContentArea(cPanel, new EmptyContentViewPanel(), null);
                }
                // Repaints the tile area so the new content shows at once.
                DockPanelCenter.Panel1.Refresh();
            }
            else {
                CloseAllElementViews(cPanel);
                ShowProcessFlow(cPanel);
            }
        }

        /// <summary>
        /// Closing collapses to single mode in every case. With three tiles, one is removed here,
        /// and ConfigureWindowTiles(Single) then removes every tile after index 0.
        /// </summary>
        private void OnContentAreaClosed(object sender, EventArgs e) {
            ContentPanel cPanel = sender as ContentPanel;

            if (AllContentPanels.Count > 1) {
                RemoveWindowTile(cPanel);
            } else {
                CloseAllElementViews(cPanel);
                ShowProcessFlow(cPanel);
            }
            // DrawTileWindows sets this again from the tile count in its finally block.
            AllContentPanels[0].ShowSelectedWorkspaceButton = false;
            ConfigureWindowTiles(WindowTileOrientation.Single);
        }

        private void OnContentAreaRequestsFlow(object sender, EventArgs e) {
            if (sender is ContentPanel) {
                ShowProcessFlow((ContentPanel)sender);
            }
        }

        /// <summary>
        /// A full rebuild clears the list and starts it with the separator. With containers only,
        /// the entries above the separator are kept and everything after it is replaced. For
        /// example, [A, B, sep, P1, P2] gives idx 3, P1 and P2 are removed, and the current
        /// containers are inserted from index 3.
        /// </summary>
        private void ResetContentDropDown(bool bContainersOnly) {
            IList<ContainerElement> containers = null;
            int idx = 0;

            if (project != null) {
                containers = project.ContainerList;
            }

            if (!bContainersOnly) {
                // Remove all existing old elements
                m_ContentHeaderDropDownMenu.Clear();

                // add separator
                m_ContentHeaderDropDownMenu.Add(m_ContentMruSeparator);
                idx++;
            } else {
                // remember where the separator is...
                idx = m_ContentHeaderDropDownMenu.IndexOf(m_ContentMruSeparator) + 1;

                // remove old containers
                m_ContentHeaderDropDownMenu.RemoveRange(idx, m_ContentHeaderDropDownMenu.Count - idx);
            }

            if (containers != null) {
                // Adds the containers (Projects, Servers) to the dropdown
                foreach (ContainerElement cont in containers) {
                    // Each container item opens through OnHeaderItemClicked and carries the
                    // container in Tag.
                    ToolStripMenuItem menuItem = new ToolStripMenuItem(cont.Label,
                        cont.IconSmall.ToBitmap(), OnHeaderItemClicked);
                    menuItem.Tag = cont;
                    m_ContentHeaderDropDownMenu.Insert(idx++, menuItem);
                }
            }
        }

        /// <summary>
        /// Moves an element to the top of the recent list, or creates an entry for it there.
        /// Collectors and null are never added.
        /// </summary>
        private void AddToContentDropDown(Element element) {
            if (element == null || element.Type == ElementType.Collector)
                return;

            ToolStripItem menuItem = null;
            foreach (ToolStripItem item in m_ContentHeaderDropDownMenu) {
                if (item.Tag == element) {
                    menuItem = item;
                    break;
                } else if (ElementsAreLinkedPrograms(item.Tag as Element, element)) {
                    menuItem = item;
                    break;
                }
            }

            if (menuItem != null) {
                // found so just remove and add back at the top
                m_ContentHeaderDropDownMenu.Remove(menuItem);
                m_ContentHeaderDropDownMenu.Insert(0, menuItem);
            } else {
                // Create new
                Image img = element.IconSmall.ToBitmap();
                menuItem = new ToolStripMenuItem(element.Label, img, OnHeaderItemClicked);
                menuItem.Tag = element;
                menuItem.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                m_ContentHeaderDropDownMenu.Insert(0, menuItem);
            }
        }

        /// <summary>
        /// Refreshes each item's text and icon from its element before the dropdown shows. Recent
        /// entries above the separator are hidden when they are in elementsToHide or linked to one
        /// of them. The separator shows only if at least one recent entry is visible, and container
        /// entries below it are enabled only in a single workspace.
        /// </summary>
        private void UpdateContentDropDown(List<Element> elementsToHide) {
            bool foundMRUElem = false;
            bool isMultiWorkspace = false;

            //look for other panels that may be in the multiwindow
            foreach (ContentPanel cPanel in AllContentPanels) {
                // Counts as a multi-workspace only when a tile other than the one opening its
                // header shows the flow.
                if (cPanel != m_LastUsedContentPanel && cPanel.ContainsProcessFlow) {
                    isMultiWorkspace = true;
                    break;
                }
            }
            bool isSingleWorkspace = !isMultiWorkspace;

            bool ableToAdd = true;
            int nAdded = 0;
            foreach (ToolStripItem item in m_ContentHeaderDropDownMenu) {
                // stop adding more in the current workspace
                if (item == m_ContentMruSeparator) {
                    ableToAdd = false;
                    m_ContentMruSeparator.Visible = foundMRUElem;
                    continue;
                }

                if (item.Tag is Element) {
                    item.Text = ((Element)item.Tag).Label;
                    item.Image = ((Element)item.Tag).BitmapSmall;
                }

                //if the item is in the list to be hidden, skip logic below
                if (elementsToHide.Contains(item.Tag as Element)) {
                    item.Visible = false;
                } else {
                    //assume item should be visible
                    bool tmpVisible = true;

                    //strict check against other content panels, but allow linked
                    //programs to be added as well
                    if (ableToAdd) {
                        foreach (Element cElem in elementsToHide) {
                            if (ElementsAreLinkedPrograms(item.Tag as Element, cElem)) {
                                tmpVisible = false;
                                break;
                            }
                        }

                        item.Visible = tmpVisible;
                        if (tmpVisible) {
                            foundMRUElem = true;
                        }

                        // The post-increment counts every recent entry not in elementsToHide,
                        // visible or not. Values 0 to 14 pass, so at most 15 are shown, and the
                        // 20th counted entry, at 19, is hidden.
                        if (nAdded++ >= 15) {
                            item.Visible = false;
                        }
                    } else {
                        item.Visible = true;
                    }

                    // Recent entries are always enabled. Container entries are disabled when
                    // another tile already shows the flow.
                    item.Enabled = ableToAdd || isSingleWorkspace;
                }
            }
        }

        /// <summary>
        /// Removes only the first item whose Tag is this exact element reference. Entries for
        /// linked programs are not matched.
        /// </summary>
        internal void RemoveFromContentDropDown(Element element) {
            ToolStripItem menuItem = null;
            foreach (ToolStripItem item in m_ContentHeaderDropDownMenu) {
                if (item.Tag == element) {
                    menuItem = item;
                    break;
                }
            }

            if (menuItem != null) {
                m_ContentHeaderDropDownMenu.Remove(menuItem);
            }
        }

        /// <summary>
        /// Opens the element in m_LastUsedContentPanel, which OnContentHeaderDropDownOpening sets
        /// before the dropdown can be clicked.
        /// </summary>
        private void OnHeaderItemClicked(object sender, EventArgs e) {
            ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
            Element el = menuItem.Tag as Element;
            if (el != null) {
                OpenElementView(el, m_LastUsedContentPanel);

                //  Bug 206106.  If you open a MRU file, we update the display tab to show the data set name. 
                //  We should therefore make the same change to the window content tile label.
                if (el.Type == ElementType.Collector) {
                    m_LastUsedContentPanel.HeaderText = el.Label;
                }
            }
        }

        /// <summary>
        /// Hides the opening tile's own base element and the base element of every other tile
        /// showing fewer than two views. The filtered shared list is then handed to the opening
        /// tile's header.
        /// </summary>
        private void OnContentHeaderDropDownOpening(object sender, EventArgs e) {
            //cache the last used content panel
            m_LastUsedContentPanel = sender as ContentPanel;
            List<Element> elementsToHide = new List<Element>();

            foreach (ContentPanel cPanel in AllContentPanels) {
                if (cPanel == m_LastUsedContentPanel) {
                    if (cPanel.BaseElement != null) {
                        elementsToHide.Add(cPanel.BaseElement);
                    }
                } else if (cPanel.VisiblePanels.Count < 2) {
                    elementsToHide.Add(cPanel.BaseElement);
                }
            }

            UpdateContentDropDown(elementsToHide);

            // The items are passed as an array built from the shared list, in their current order.
            m_LastUsedContentPanel.AddDropDownItems(m_ContentHeaderDropDownMenu.ToArray());
        }

        #endregion Handled Events

        #region Element Handling

        /// <summary>
        /// Open the element if it is not currently open in any content panel.
        /// </summary>
        /// <param name="el">The element to open.</param>
        /// <returns>true if the element view was successfully opened, false otherwise.</returns>
        private bool OpenElementView(Element el) {
            // Delegates with fromCollector set to false.
            return OpenElementView(el, false);
        }

        /// <summary>
        /// Open the element if it is not currently open in any content panel.
        /// </summary>
        /// <param name="el">The element to open.</param>
        /// <returns>true if the element view was successfully opened, false otherwise.</returns>
        private bool OpenElementView(Element el, bool fromCollector) {
            // Chooses a target tile in priority order. First comes a tile whose active view
            // already shows the element, then a tile with an empty view, then a selected workspace
            // where it is visible, then an unselected one where it is visible, and finally
            // SelectedWorkspace. For the empty, visible and hidden cases, the last matching tile
            // in the list wins.
            ContentPanel cPanelWithOpenView = null;
            ContentPanel cPanelWithVisibleView = null;
            ContentPanel cPanelWithHiddenView = null;
            ContentPanel cPanelWithEmptyView = null;
            foreach (ContentPanel cPanel in AllContentPanels) {
                if (cPanel.ActiveViewPanel != null) {
                    Element candidate = cPanel.ActiveViewPanel.Element;
                    // Shortcuts are resolved on both sides, so a shortcut and its target count as
                    // the same open element. The visible and hidden checks below compare el
                    // directly, without this resolution.
                    Element compareCandidate = candidate is ShortCutToElement ? ((ShortCutToElement)candidate).ReferenceElement : candidate;
                    Element compareThis = el is ShortCutToElement ? ((ShortCutToElement)el).ReferenceElement : el;

                    if (compareCandidate == compareThis) {
                        cPanelWithOpenView = cPanel;
                        break;
                    }
                }

                if (cPanel.ContainsEmptyView) {
                    cPanelWithEmptyView = cPanel;
                }

                foreach (ContentViewPanel cvPanel in cPanel.VisiblePanels) {
                    if (cvPanel.Element == el) {
                        if (cPanel.SelectedWorkspace) {
                            cPanelWithVisibleView = cPanel;
                            break;
                        } else {
                            cPanelWithHiddenView = cPanel;
                            break;
                        }
                    }
                }
            }

            ContentPanel probableSuitableContentArea;

            if (cPanelWithOpenView != null) {
                probableSuitableContentArea = cPanelWithOpenView;
            } else if (cPanelWithEmptyView != null) {
                probableSuitableContentArea = cPanelWithEmptyView;
            } else if (cPanelWithVisibleView != null) {
                probableSuitableContentArea = cPanelWithVisibleView;
            } else if (cPanelWithHiddenView != null) {
                probableSuitableContentArea = cPanelWithHiddenView;
            } else {
                // No tile relates to the element, so it opens in the currently selected workspace.
                probableSuitableContentArea = SelectedWorkspace;
            }

            // All overloads end in this call, which does the actual opening and returns its
            // result.
            return OpenElementView(el, probableSuitableContentArea, fromCollector, null);
        }

        /// <summary>
        /// Open the element in the specified content panel.  If it is already open, make it the active element.
        /// </summary>
        /// <param name="el">The element to open.</param>
        /// <param name="contentArea">The location in which to display the element.</param>
        /// <returns>true if the element view was successfully opened, false otherwise.</returns>
        private bool OpenElementView(Element el, ContentPanel contentArea) {
            // The caller has already chosen the tile, so no search is done and fromCollector is
            // false.
            return OpenElementView(el, contentArea, false, null);
        }
        #endregion Element Handling
        #endregion Handled Event
        #endregion Public Class Methods / Elements
    }
}
