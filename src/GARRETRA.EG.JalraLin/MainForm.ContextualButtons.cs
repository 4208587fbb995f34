/*
 * Builds the items that make up the form's contextual toolbar for a selected element. Each factory
 * creates a new button, drop-down or split button, gives it localized text through _MenuText and
 * often an icon from Images, and hooks its Click, ButtonClick or DropDownOpening event to a
 * handler on the form. Most factories put the element in Tag so shared handlers can recover it
 * from the sender, as GoToLogProblem shows. Task drop-downs are filled from the submenu arrays
 * held by m_Librarian, and other menus come from _CreateContextual*Menu helpers. Run, Select
 * server and Connect buttons are also added to form-level lists, and ActionProxy authorization
 * hides or leaves out some entries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using GARRETRA.EG.DataAccess.DataModel;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.ProjectElements.Forms;
using GARRETRA.EG.SDS.Model;
using GARRETRA.EG.SDS.Model.Proxies;
using GARRETRA.EG.JalraLin.Forms;
using GARRETRA.EG.StoredProcessAuthoring;
using GARRETRA.EG.Utilities;
using GARRETRA.Report.Viewer;
using GARRETRA.Shared.AddIns;
using GARRETRA.Shared.AddIns.Consumers;
using GARRETRA.SharedImages;
using GARRETRA.EG.Controls;
using GARRETRA.EG.Controls.StyleEditor;

namespace GARRETRA.EG.JalraLin {
	public sealed partial class MainForm : Form {
		/// <summary>
		/// Create Analyze button in drop down style.
		/// </summary>
		/// <param name="el">The Element.</param>
		/// <returns>Analyze button.</returns>
		private ToolStripItem _CreateContextualAnalyzeButton(Element el) {
			// Fills the Analyze drop-down in three blocks: ANOVA, regression, multivariate and
			// survival; then capability, control charts and Pareto; then time series and data
			// mining. needSeparator records whether the current block added anything, so a
			// separator only follows a block that added something, and an empty block never
			// produces two separators side by side. A group whose librarian array is null or empty
			// gets no menu entry at all, so no dead submenu appears.
			ToolStripItem[] toolItems;
			bool needSeparator = false;
			var analyze = new ToolStripDropDownButton(_MenuText("Tasks.Analyze"));
			analyze.AutoToolTip = false;
			analyze.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			// The element is kept in Tag, as on most items here, so a handler can read it back
			// from the sender.
			analyze.Tag = el;

			ToolStripMenuItem anova = new ToolStripMenuItem(_MenuText("Tasks.Anova"));
			anova.AutoToolTip = false;
			anova.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			// toolItems is reused for every group. AddRange places these items under this submenu,
			// and a ToolStripItem has only one owner at a time.
			toolItems = m_Librarian.AnovaSubmenuCopy;
			if (toolItems != null && toolItems.Length > 0) {
				anova.DropDownItems.AddRange(toolItems);
				analyze.DropDownItems.Add(anova);
				needSeparator = true;
			}

			ToolStripMenuItem regression = new ToolStripMenuItem(_MenuText("Tasks.Regression"));
			regression.AutoToolTip = false;
			regression.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			toolItems = m_Librarian.RegressionSubmenuCopy;
			if (toolItems != null && toolItems.Length > 0) {
				regression.DropDownItems.AddRange(toolItems);
				analyze.DropDownItems.Add(regression);
				needSeparator = true;
			}

			ToolStripMenuItem mvTest = new ToolStripMenuItem(_MenuText("Tasks.Multivariate"));
			mvTest.AutoToolTip = false;
			mvTest.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			toolItems = m_Librarian.MultivariateSubmenuCopy;
			if (toolItems != null && toolItems.Length > 0) {
				mvTest.DropDownItems.AddRange(toolItems);
				analyze.DropDownItems.Add(mvTest);
				needSeparator = true;
			}

			ToolStripMenuItem survival = new ToolStripMenuItem(_MenuText("Tasks.Survival"));
			survival.AutoToolTip = false;
			survival.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			toolItems = m_Librarian.SurvivalSubmenuCopy;
			if (toolItems != null && toolItems.Length > 0) {
				survival.DropDownItems.AddRange(toolItems);
				analyze.DropDownItems.Add(survival);
				needSeparator = true;
			}
            // Ends the first block. The flag is cleared so the next block decides its own
            // separator.
            if (needSeparator) {
                analyze.DropDownItems.Add(_Separator);
			    needSeparator = false;
            }

            ToolStripMenuItem measureSys = new ToolStripMenuItem(_MenuText("Tasks.Capability"));
			measureSys.AutoToolTip = false;
			measureSys.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			toolItems = m_Librarian.CapabilitySubmenuCopy;
			if (toolItems != null && toolItems.Length > 0) {
				measureSys.DropDownItems.AddRange(toolItems);
				analyze.DropDownItems.Add(measureSys);
				needSeparator = true;
			}

			ToolStripMenuItem spcChart = new ToolStripMenuItem(_MenuText("Tasks.ControlCharts"));
			spcChart.AutoToolTip = false;
			spcChart.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			toolItems = m_Librarian.ControlChartsSubmenuCopy;
			if (toolItems != null && toolItems.Length > 0) {
				spcChart.DropDownItems.AddRange(toolItems);
				analyze.DropDownItems.Add(spcChart);
				needSeparator = true;
			}

			// The Pareto group adds only its first item, placed straight into the Analyze list
			// with no wrapping submenu; any further items in that array are not added.
			toolItems = m_Librarian.ParetoChartSubmenuCopy;
			if (toolItems != null && toolItems.Length > 0) {
				analyze.DropDownItems.Add(toolItems[0]);
				needSeparator = true;
			}

            if (needSeparator) {
                analyze.DropDownItems.Add(_Separator);
			    needSeparator = false;
            }

            // Time series and data mining form the last block and never set needSeparator, so no
            // separator is added after them.
            ToolStripMenuItem timeSeries = new ToolStripMenuItem(_MenuText("Tasks.TimeSeries"));
			timeSeries.AutoToolTip = false;
			timeSeries.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			toolItems = m_Librarian.TimeSeriesSubmenuCopy;
			if (toolItems != null && toolItems.Length > 0) {
				timeSeries.DropDownItems.AddRange(toolItems);
				analyze.DropDownItems.Add(timeSeries);
			}

            ToolStripMenuItem dataMining = new ToolStripMenuItem(_MenuText("Tasks.DataMining"));
			dataMining.AutoToolTip = false;
			dataMining.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			toolItems = m_Librarian.DataMiningSubmenuCopy;
			if (toolItems != null && toolItems.Length > 0) {
				dataMining.DropDownItems.AddRange(toolItems);
				analyze.DropDownItems.Add(dataMining);
			}

            // Trims a separator at either end of the list. Worked case: if only the ANOVA and
            // capability arrays have items, the list is ANOVA, separator, Capability, separator;
            // the last block adds nothing, so the trailing separator is removed and the drop-down
            // ends at Capability. itemCount is decremented after a front removal so that
            // itemCount-1 still indexes the last item.
            int itemCount = analyze.DropDownItems.Count;
            if (itemCount > 0 && analyze.DropDownItems[0] is ToolStripSeparator) {
                analyze.DropDownItems.RemoveAt(0);
                itemCount--;
            }
            if ((itemCount>0) && analyze.DropDownItems[itemCount-1] is ToolStripSeparator ) {
                analyze.DropDownItems.RemoveAt(itemCount-1);
            }

            return analyze;
		}

		/// <summary>
		/// Create close data button.
		/// </summary>
		/// <param name="el">The Element.</param>
		/// <returns>Close data button.</returns>
		private ToolStripItem _CreateContextualCloseDataButton(Element el) {
            // Text-only button that keeps the element in Tag for OnCloseData.
            var closeData = new ToolStripButton(_MenuText("Contextual.CloseDataSet"));
            closeData.AutoToolTip = false;
			closeData.DisplayStyle = ToolStripItemDisplayStyle.Text;
			closeData.Tag = el;
            closeData.Click += OnCloseData;
			return closeData;
		}

		/// <summary>
		/// Create Create button in drop down style.
		/// </summary>
		/// <param name="el">The Element.</param>
		/// <returns>Create button.</returns>
		private ToolStripItem _CreateContextualCreateButton(Element el) {
			// Returns null when _CreateContextualCreateMenu gives no array, so callers must handle
			// getting no item. Otherwise the drop-down is enabled only if at least one entry is
			// enabled. For example, three disabled entries leave the whole Create button greyed
			// out, while a single enabled entry is enough to enable it. No element is stored in
			// Tag here, because the entries are built from el by the helper.
			ToolStripItem[] createMenu = _CreateContextualCreateMenu(el);
			if (createMenu != null) {
				var create = new ToolStripDropDownButton(_MenuText("Contextual.Create"));
				create.AutoToolTip = false;
				create.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
				create.DropDownItems.AddRange(createMenu);
				bool anyCreateOptions = false;
				// The scan stops at the first enabled entry. An empty array leaves
				// anyCreateOptions false and the button disabled.
				foreach (var item in create.DropDownItems) {
					var ddItem = item as ToolStripItem;
					if (ddItem.Enabled) {
						anyCreateOptions = true;
						break;
					}
				}
				create.Enabled = anyCreateOptions;
				return create;
			}
			return null;
		}

		/// <summary>
		/// Create Modify Report button in drop down style.
		/// </summary>
		/// <param name="el">The Element.</param>
		/// <returns>Modify Report button.</returns>
		private ToolStripItem _CreateContextualModifyReportButton(Element el) {
			// Returns null when there is no modify menu. The element must be a
			// ReportBuilderElement, because its IsSnapshot flag chooses the button type. A
			// snapshot gets a plain drop-down. Any other report gets a split button whose button
			// half acts on modifyMenu[0] as its default item, so the array needs at least one
			// entry.
			ToolStripItem[] modifyMenu = _CreateContextualModifyReportMenu(el);
			if (modifyMenu != null) {
				ToolStripItem modifyReport = null;
				ReportBuilderElement rbel = el as ReportBuilderElement;
				if (rbel.IsSnapshot) {
					ToolStripDropDownButton modifySnapshot = new ToolStripDropDownButton(_MenuText("Contextual.ModifySnapshot"));
					// The fixed Name gives each variant an identifier that does not change with
					// the localized caption.
					modifySnapshot.Name = "GARRETRAReport_ModifySnapshot";
					modifySnapshot.DropDownItems.AddRange(modifyMenu);
					modifyReport = modifySnapshot;
				} else {
					ToolStripSplitButton modifyReportBtn = new ToolStripSplitButton(_MenuText("Contextual.ModifyReport"));
					modifyReportBtn.Name = "GARRETRAReport_ModifyReport";
					modifyReportBtn.DropDownItems.AddRange(modifyMenu);
					modifyReportBtn.DefaultItem = modifyMenu[0];
					// Type.GetType("Mono.Runtime") is non-null only on Mono, and that check is how
					// the runtime is detected here.
					if (Type.GetType("Mono.Runtime") != null) {
						// Mono's split button does not click its default item itself, as the .NET one does.
						modifyReportBtn.ButtonClick += delegate { modifyReportBtn.DefaultItem.PerformClick(); };
					}
					modifyReport = modifyReportBtn;
				}
				// The settings below apply to whichever variant was chosen, since both are held in
				// the same ToolStripItem variable.
				modifyReport.AutoToolTip = false;
				modifyReport.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
				modifyReport.Image = Images.GetIconAsBitmap((Images.IMAGEID) 1622, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
				modifyReport.ToolTipText = _MenuText("Contextual.ModifyReport.Tooltip");
				return modifyReport;
			}
			return null;
		}

		/// <summary>
		/// Create header and footer button.
		/// </summary>
		/// <param name="el">The Element.</param>
		/// <returns>header and footer button.</returns>
		private ToolStripItem _CreateContextualHeaderAndFooterButton(Element el) {
			// Text-only button that carries the element in Tag and a fixed Name, with
			// OnHeaderAndFooter as its handler.
			var headerAndFooter = new ToolStripButton(_MenuText("Contextual.Header&Footer"));
			headerAndFooter.AutoToolTip = false;
			headerAndFooter.DisplayStyle = ToolStripItemDisplayStyle.Text;
			headerAndFooter.ToolTipText = _MenuText("Contextual.Header&Footer.Tooltip");
			headerAndFooter.Tag = el;
			headerAndFooter.Name = "GARRETRAReport_HeaderFooter";
			headerAndFooter.Click += OnHeaderAndFooter;
			return headerAndFooter;
		}

		/// <summary>
		/// Create page setup button.
		/// </summary>
		/// <param name="el">The Element.</param>
		/// <returns>page setup button.</returns>
		private ToolStripItem _CreateContextualPageSetupButton(Element el) {
			// Text-only button that keeps the element in Tag and uses OnFilePageSetup as its
			// handler.
			var pageSetup = new ToolStripButton(_MenuText("Contextual.PageSetup"));
			pageSetup.AutoToolTip = false;
			pageSetup.DisplayStyle = ToolStripItemDisplayStyle.Text;
			pageSetup.ToolTipText = _MenuText("Contextual.PageSetup.Tooltip");
			pageSetup.Tag = el;
			pageSetup.Click += OnFilePageSetup;
			return pageSetup;
		}

		/// <summary>
		/// Create normal view button.
		/// </summary>
		/// <param name="el">The Element.</param>
		/// <returns>normal view button.</returns>
		private ToolStripItem _CreateContextualNormalViewButton(Element el) {
			// Normal view and page view are built the same way. They differ only in caption,
			// tooltip, Name and handler: OnNormalReportView versus OnPageReportView.
			var normalView = new ToolStripButton(_MenuText("Contextual.NormalView"));
			normalView.AutoToolTip = false;
			normalView.DisplayStyle = ToolStripItemDisplayStyle.Text;
			normalView.ToolTipText = _MenuText("Contextual.NormalView.Tooltip");
			normalView.Name = "GARRETRAReport_NormalView";
			normalView.Tag = el;
			normalView.Click += OnNormalReportView;
			return normalView;
		}

		/// <summary>
		/// Create page view button.
		/// </summary>
		/// <param name="el">The Element.</param>
		/// <returns>page view button.</returns>
		private ToolStripItem _CreateContextualPageViewButton(Element el) {
			var pageView = new ToolStripButton(_MenuText("Contextual.PageView"));
			pageView.AutoToolTip = false;
			pageView.DisplayStyle = ToolStripItemDisplayStyle.Text;
			pageView.ToolTipText = _MenuText("Contextual.PageView.Tooltip");
			pageView.Name = "GARRETRAReport_PageView";
			pageView.Tag = el;
			pageView.Click += OnPageReportView;
			return pageView;
		}

		/// <summary>
		/// Create advanced button.
		/// </summary>
		/// <param name="el">The Element.</param>
		/// <returns>advanced button.</returns>
		private ToolStripItem _CreateContextualAdvancedButton(Element el) {
			// Unlike its neighbours, this button stores no element in Tag and sets no tooltip, so
			// OnAdvancedReporting receives only the bare sender.
			var advanced = new ToolStripButton(_MenuText("Contextual.AdvancedReporting"));
			advanced.AutoToolTip = false;
			advanced.DisplayStyle = ToolStripItemDisplayStyle.Text;
			advanced.Click += OnAdvancedReporting;
			return advanced;
		}

		/// <summary>
		/// Create Data button in drop down style.
		/// </summary>
		/// <param name="el">The Element.</param>
		/// <returns>Data button.</returns>
		private ToolStripItem _CreateContextualDataButton(Element el) {
			// Append Table comes first, and only when ActionProxy authorizes the data-exploration
			// action. Without that authorization the entry is left out entirely rather than
			// disabled. The librarian's data items follow, so the drop-down is empty when neither
			// source adds anything.
			var data = new ToolStripDropDownButton(_MenuText("Tasks.Data"));
			data.AutoToolTip = false;
			data.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			data.Tag = el;

			if (ActionProxy.IsAuthorized(Broker.DataExplorationID)) {
				ToolStripMenuItem append = new ToolStripMenuItem(_MenuText("Tasks.Data.AppendTable"));
				append.AutoToolTip = false;
				append.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
				append.Image = Images.GetIconAsBitmap((Images.IMAGEID) 1745, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
				append.Click += OnDataAppendTable;
				// This entry's Tag holds dataAppendTableGuid, not the element, so code that reads
				// this item's Tag gets that value.
				append.Tag = dataAppendTableGuid;
				data.DropDownItems.Add(append);
			}

			ToolStripItem[] toolItems = m_Librarian.DataSubmenuCopy;
			if (toolItems != null && toolItems.Length > 0) {
				data.DropDownItems.AddRange(toolItems);
			}
			return data;
		}

		/// <summary>
		/// Create Describe button in drop down style.
		/// </summary>
		/// <param name="el">The Element.</param>
		/// <returns>Describe button.</returns>
		private ToolStripItem _CreateContextualDescribeButton(Element el) {
			// Same pattern as Graph: a drop-down filled from one librarian array, and left empty
			// when that array is null or has no items.
			var describe = new ToolStripDropDownButton(_MenuText("Tasks.Describe"));
			describe.AutoToolTip = false;
			describe.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			describe.Tag = el;
			ToolStripItem[] toolItems = m_Librarian.DescribeSubmenuCopy;
			if (toolItems != null && toolItems.Length > 0) {
				describe.DropDownItems.AddRange(toolItems);
			}
			return describe;
		}

		/// <summary>
		/// Create Edit Document button.
		/// </summary>
		/// <param name="el">The Element.</param>
		/// <returns>Edit Document button.</returns>
		private ToolStripItem _CreateContextualEditDocumentButton(Element el) {
			// Shows image and text, and keeps the element in Tag for OnEditDocument.
			var editDocument = new ToolStripButton(_MenuText("Contextual.EditDocument"));
			editDocument.AutoToolTip = false;
			editDocument.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			editDocument.Tag = el;
			editDocument.Click += OnEditDocument;
			return editDocument;
		}

		/// <summary>
		/// Create LogNextProblem button.
		/// </summary>
		/// <param name="el">The Element.</param>
		/// <returns>LogNextProblem button.</returns>
		private ToolStripItem _CreateContextualLogNextProblemButton(Element el) {
			// Image-only button with no caption, so the tooltip is the only text the user sees.
			// The previous-problem button below differs only in icon, tooltip and handler.
			var logNextProblem = new ToolStripButton();
			logNextProblem.AutoToolTip = false;
			logNextProblem.ToolTipText = _MenuText("Contextual.LogNextWarningOrError.Tooltip");
			logNextProblem.DisplayStyle = ToolStripItemDisplayStyle.Image;
			logNextProblem.Tag = el;
			logNextProblem.Image = Images.GetIconAsBitmap((Images.IMAGEID) 801, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			logNextProblem.Click += OnLogNextProblem;
			return logNextProblem;
		}

		/// <summary>
		/// Create LogPreviousProblem button.
		/// </summary>
		/// <param name="el">The Element.</param>
		/// <returns>LogPreviousProblem button.</returns>
		private ToolStripItem _CreateContextualLogPreviousProblemButton(Element el) {
			var logPreviousProblem = new ToolStripButton();
			logPreviousProblem.AutoToolTip = false;
			logPreviousProblem.ToolTipText = _MenuText("Contextual.LogPreviousWarningOrError.Tooltip");
			logPreviousProblem.DisplayStyle = ToolStripItemDisplayStyle.Image;
			logPreviousProblem.Tag = el;
			logPreviousProblem.Image = Images.GetIconAsBitmap((Images.IMAGEID) 800, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			logPreviousProblem.Click += OnLogPreviousProblem;
			return logPreviousProblem;
		}

		/// <summary>
		/// Both log navigation handlers call GoToLogProblem with the sender, so its Tag identifies
		/// the element; true searches forward and false searches backward.
		/// </summary>
		private void OnLogNextProblem(object sender, EventArgs e) {
			GoToLogProblem(sender, true);
		}

		private void OnLogPreviousProblem(object sender, EventArgs e) {
			GoToLogProblem(sender, false);
		}

		/// <summary>
		/// Selects the next (or previous) warning or error in the view of the button's log; beeps when there is none.
		/// </summary>
		private void GoToLogProblem(object sender, bool forward) {
			// If no view panel is found for the element, or its view is not an EnhancedEditorView,
			// nothing happens and no beep plays. The beep is played only when a matching view
			// reports no further problem in that direction.
			ContentViewPanel panel = FindElementViewEx(((ToolStripItem)sender).Tag as Element);
			GARRETRA.EG.ProjectElementViews.EnhancedEditorView view = panel == null ? null : panel.View as GARRETRA.EG.ProjectElementViews.EnhancedEditorView;
			if (view != null && !view.GoToProblem(forward)) {
				System.Media.SystemSounds.Beep.Play();
			}
		}

		/// <summary>
		/// Create ModifyResults button.
		/// </summary>
		/// <param name="el">The Element.</param>
		/// <returns>ModifyResults button.</returns>
		private ToolStripItem _CreateContextualModifyElementButton(Element el) {
			// The caption key defaults to the task wording. It switches to the stored-process
			// wording only when the element has a parent whose Type is StoredProcess. GetParent is
			// called twice: once for the null check and once for the type.
			string modifyTextKey = "Contextual.ModifyTask";
			if (el.GetParent() != null && el.GetParent().Type == ElementType.StoredProcess) {
				modifyTextKey = "Contextual.ModifyStoredProcess";
			}
			// The tooltip inserts the chosen caption into the shortcut format string and then
			// removes every ampersand, so a menu mnemonic marker does not appear in the tooltip
			// text. For example, a caption such as "&Modify" becomes "Modify".
			var tooltipFormat = _MenuText("Modify.TooltipShortcut.Format");
			var toolTip = string.Format(tooltipFormat, _MenuText(modifyTextKey));
			toolTip = toolTip.Replace("&", string.Empty);
			var modifyElement = new ToolStripButton(_MenuText(modifyTextKey));
			modifyElement.AutoToolTip = false;
			modifyElement.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			modifyElement.ToolTipText = toolTip;
			modifyElement.Image = Images.GetIconAsBitmap((Images.IMAGEID) 1622, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			modifyElement.Tag = el;
			modifyElement.Click += OnModifyResults;
			return modifyElement;
		}

		/// <summary>
		/// Create ProcessFlowExport button.
		/// </summary>
		/// <returns>ProcessFlowExport button.</returns>
		private ToolStripItem _CreateContextualProcessFlowExportButton() {
			// Binds no element. A single placeholder item titled "Empty" makes the button a
			// drop-down before its contents are known. What it lists when opened depends on
			// OnProcessFlowExportDropDownOpening, which runs each time the list opens.
			var processFlowExport = new ToolStripDropDownButton(_MenuText("Contextual.Export"));
			processFlowExport.AutoToolTip = false;
			processFlowExport.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			processFlowExport.Name = "Export";
			processFlowExport.DropDownOpening += OnProcessFlowExportDropDownOpening;
			processFlowExport.DropDownItems.Add("Empty");
			return processFlowExport;
		}

		/// <summary>
		/// Create Export button in drop down style.
		/// </summary>
		/// <param name="el">The Element.</param>
		/// <returns>Export button.</returns>
		private ToolStripItem _CreateContextualExportButton(Element el) {
			// Enabled follows the same rule as Create: at least one enabled entry. For an
			// ODSResult, the result's own CanExport flag then replaces that outcome, whatever the
			// scan found.
			var export = new ToolStripDropDownButton(_MenuText("Contextual.Export"));
			export.AutoToolTip = false;
			export.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			export.DropDownItems.AddRange(_CreateContextualExportMenu(el));
			bool anyExportOptions = false;
			for (int i = 0; i < export.DropDownItems.Count; i++) {
				if (export.DropDownItems[i].Enabled) {
					anyExportOptions = true;
					break;
				}
			}
			export.Enabled = anyExportOptions;
			if (el is ODSResult) {
				export.Enabled = ((ODSResult) el).CanExport;
			}
			return export;
		}

		/// <summary>
		/// Create FilterSortData button.
		/// </summary>
		/// <param name="el">The Element.</param>
		/// <returns>FilterSortData button.</returns>
		private ToolStripItem _CreateContextualFilterSortButton(Element el) {
			// Keeps the element in Tag for OnDataFilter.
			var filterSortData = new ToolStripButton(_MenuText("Contextual.FilterSortData"));
			filterSortData.AutoToolTip = false;
			filterSortData.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			filterSortData.Image = Images.GetIconAsBitmap((Images.IMAGEID) 1800, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			filterSortData.Tag = el;
			filterSortData.Click += OnDataFilter;
			return filterSortData;
		}

		/// <summary>
		/// Create Graph button in drop down style.
		/// </summary>
		/// <param name="el">The Element.</param>
		/// <returns>Graph button.</returns>
		private ToolStripItem _CreateContextualGraphButton(Element el) {
			// A drop-down filled from the librarian's graph array, with the element in Tag; it
			// stays empty when the array is null or has no items.
			var graph = new ToolStripDropDownButton(_MenuText("Tasks.Graph"));
			graph.AutoToolTip = false;
			graph.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			graph.Tag = el;
			ToolStripItem[] toolItems = m_Librarian.GraphSubmenuCopy;
			if (toolItems != null && toolItems.Length > 0) {
				graph.DropDownItems.AddRange(toolItems);
			}
			return graph;
		}

		/// <summary>
		/// Create ProcessFlowProperties button in split button style.
		/// </summary>
		/// <returns>ProcessFlowProperties button.</returns>
		private ToolStripItem _CreateContextualProcessFlowPropertiesButton() {
			// Split button: clicking its main part runs OnProcessFlowProperties, and the arrow
			// lists the entries from _CreateContextualPropertiesMenu. It holds no element, unlike
			// the per-element Properties button further down, which shares its caption and icon
			// but uses OnFileProperties.
			var properties = new ToolStripSplitButton(_MenuText("Contextual.Properties"));
			properties.AutoToolTip = false;
			properties.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			properties.Image = Images.GetIconAsBitmap((Images.IMAGEID) 2604, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			properties.Name = "Properties";
			properties.ButtonClick += OnProcessFlowProperties;
			properties.DropDownItems.AddRange(_CreateContextualPropertiesMenu());
			return properties;
		}

		/// <summary>
		/// Create ProjectLog button.
		/// </summary>
		/// <returns>ProjectLog button.</returns>
		private ToolStripItem _CreateContextualProjectLogButton() {
			// The project-log buttons take no element. Each has a caption and a handler, and this
			// one also has an icon. Show, on and off carry fixed Names, while the clear button has
			// none.
			var projectLog = new ToolStripButton(_MenuText("View.ProjectLog"));
			projectLog.AutoToolTip = false;
			projectLog.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			projectLog.Image = Images.GetIconAsBitmap((Images.IMAGEID) 1701, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			projectLog.Name = "ShowProjectLog";
			projectLog.Click += OnShowProjectLogView;
			return projectLog;
		}

		/// <summary>
		/// Create ProjectLogOn button.
		/// </summary>
		/// <returns>ProjectLogOn button.</returns>
		private ToolStripItem _CreateContextualProjectLogOnButton() {
			// Text-only button that turns the project log on through OnProjectLogOn.
			var projectLogOn = new ToolStripButton(_MenuText("Contextual.ProjectLog.On"));
			projectLogOn.AutoToolTip = false;
			projectLogOn.DisplayStyle = ToolStripItemDisplayStyle.Text;
			projectLogOn.Name = "TurnOn";
			projectLogOn.Click += OnProjectLogOn;
			return projectLogOn;
		}

		/// <summary>
		/// Create ProjectLogOff button.
		/// </summary>
		/// <returns>ProjectLogOff button.</returns>
		private ToolStripItem _CreateContextualProjectLogOffButton() {
			// Text-only counterpart of the on button, with OnProjectLogOff as its handler.
			var projectLogOff = new ToolStripButton(_MenuText("Contextual.ProjectLog.Off"));
			projectLogOff.AutoToolTip = false;
			projectLogOff.DisplayStyle = ToolStripItemDisplayStyle.Text;
			projectLogOff.Name = "TurnOff";
			projectLogOff.Click += OnProjectLogOff;
			return projectLogOff;
		}

		/// <summary>
		/// Create ProjectLogClear button.
		/// </summary>
		/// <returns>ProjectLogClear button.</returns>
		private ToolStripItem _CreateContextualProjectLogClearButton() {
			// Text-only button with no Name, wired to OnProjectLogClear.
			var projectLogClear = new ToolStripButton(_MenuText("Contextual.ProjectLog.Clear"));
			projectLogClear.AutoToolTip = false;
			projectLogClear.DisplayStyle = ToolStripItemDisplayStyle.Text;
			projectLogClear.Click += OnProjectLogClear;
			return projectLogClear;
		}

		/// <summary>
		/// Create Properties button.
		/// </summary>
		/// <param name="el">The Element.</param>
		/// <returns>Properties button.</returns>
		private ToolStripItem _CreateContextualPropertiesButton(Element el) {
			// Per-element properties: the element goes in Tag and the click goes to
			// OnFileProperties.
			var properties = new ToolStripButton(_MenuText("Contextual.Properties"));
			properties.AutoToolTip = false;
			properties.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			properties.Image = Images.GetIconAsBitmap((Images.IMAGEID) 2604, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			properties.Tag = el;
			properties.Click += OnFileProperties;
			return properties;
		}

		/// <summary>
		/// Create Publish button.
		/// </summary>
		/// <param name="el">The Element.</param>
		/// <returns>Publish button.</returns>
		private ToolStripItem _CreateContextualPublishButton(Element el) {
			var publish = new ToolStripButton(_MenuText("Contextual.Publish"));
			publish.AutoToolTip = false;
			publish.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			publish.Tag = el;
			publish.Click += OnShowPublishWizard;
			// Enabled copies el.CanPublish at the moment the button is built. A user without
			// publishing authorization does not see the button at all, because Visible is cleared
			// no matter what Enabled holds.
			publish.Enabled = el.CanPublish;
			if (!ActionProxy.IsAuthorized(Broker.PublishingID)) {
				publish.Visible = false;
			}
			return publish;
		}

		/// <summary>
		/// Create QueryBuilder button.
		/// </summary>
		/// <param name="el">The Element.</param>
		/// <returns>QueryBuilder button.</returns>
		private ToolStripItem _CreateContextualQueryBuilderButton(Element el) {
			// Keeps the element in Tag and uses OnDataAdvancedQuery as its handler.
			var queryData = new ToolStripButton(_MenuText("Contextual.QueryBuilder"));
			queryData.AutoToolTip = false;
			queryData.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			queryData.Image = Images.GetIconAsBitmap((Images.IMAGEID) 1801, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			queryData.Tag = el;
			queryData.Click += OnDataAdvancedQuery;
			return queryData;
		}

		/// <summary>
		/// Create Refresh button.
		/// </summary>
		/// <param name="el">The Element.</param>
		/// <returns>Refresh button.</returns>
		private ToolStripItem _CreateContextualRefreshButton(Element el) {
			// Keeps the element in Tag and uses OnRefreshResults as its handler.
			var refresh = new ToolStripButton(_MenuText("Contextual.Refresh"));
			refresh.AutoToolTip = false;
			refresh.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			refresh.Image = Images.GetIconAsBitmap((Images.IMAGEID) 1812, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			refresh.Tag = el;
			refresh.Click += OnRefreshResults;
			return refresh;
		}

		/// <summary>
		/// Create the context sensitive Run Button and deeper sub-options.
		/// </summary>
		/// <param name="el">The Element.</param>
		/// <returns>A <see cref="ToolStripSplitButton"/>.</returns>
		private ToolStripItem _CreateContextualRunButton(Element el) {
			// Split button: its main part and the first drop-down entry both call OnCodeRun, so
			// clicking the button or choosing Run from the list does the same thing. The second
			// entry calls OnCodeRunSelection instead. OnRunDropDownOpening runs each time the list
			// opens.
			var run = new ToolStripSplitButton(_MenuText("Program.Run"));
			run.AutoToolTip = false;
			run.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			run.ToolTipText = _MenuText("Run.TooltipShortcut");
			run.Image = Images.GetIconAsBitmap((Images.IMAGEID) 1673, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			run.Tag = el;
			run.ButtonClick += OnCodeRun;
			run.DropDownOpening += OnRunDropDownOpening;

			// Adding a button thats not part of an ribbon group
			//  allows us to keep track of the Run option along with
			//  state management
			lstContextRunButtons.Add(run);

			// Every entry carries the same element in Tag as the split button itself.
			var runCode = new ToolStripMenuItem(_MenuText("Program.Run"));
			runCode.AutoToolTip = false;
			runCode.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			runCode.Image = Images.GetIconAsBitmap((Images.IMAGEID) 1673, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			runCode.Tag = el;
			runCode.Click += OnCodeRun;
			run.DropDownItems.Add(runCode);

			var runSelect = new ToolStripMenuItem(_MenuText("Program.RunSelection"));
			runSelect.AutoToolTip = false;
			runSelect.DisplayStyle = ToolStripItemDisplayStyle.Text;
			runSelect.Tag = el;
			runSelect.Click += OnCodeRunSelection;
			run.DropDownItems.Add(runSelect);

			return run;
		}

		/// <summary>
		/// Create Run button for Process Flow.
		/// </summary>
		/// <returns>Run button.</returns>
		private ToolStripItem _CreateContextualRunProcessFlowButton() {
			// Process-flow variant: a plain drop-down with no default action, so every run choice
			// comes from _CreateContextualRunPfdMenu, and OnPfdRunDropDownOpening runs each time
			// the list opens. It has a Name but no element.
			var run = new ToolStripDropDownButton(_MenuText("Program.Run"));
			run.AutoToolTip = false;
			run.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			run.ToolTipText = _MenuText("Run.TooltipShortcut");
			run.Image = Images.GetIconAsBitmap((Images.IMAGEID) 1673, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			run.Name = "Run";
			run.DropDownItems.AddRange(_CreateContextualRunPfdMenu());
			run.DropDownOpening += OnPfdRunDropDownOpening;
			return run;
		}

		/// <summary>
		/// Create Save button in drop down style.
		/// </summary>
		/// <param name="el">The Element.</param>
		/// <returns>Save button.</returns>
		private ToolStripItem _CreateContextualSaveButton(Element el) {
			// Entries come from _CreateContextualSaveMenu for this element, and
			// OnSaveDropDownOpening runs each time the list opens.
			var save = new ToolStripDropDownButton(_MenuText("Contextual.Save"));
			save.AutoToolTip = false;
			save.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			save.DropDownItems.AddRange(_CreateContextualSaveMenu(el));
			save.DropDownOpening += OnSaveDropDownOpening;
			save.Image = Images.GetIconAsBitmap((Images.IMAGEID) 2602, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			save.Tag = el;
			return save;
		}

		/// <summary>
		/// Create Schedule button.
		/// </summary>
		/// <returns>Schedule button.</returns>
		private ToolStripItem _CreateContextualScheduleButton() {
			// Built like the process-flow Export button: text-only, with a placeholder "Empty"
			// item, and its contents depend on OnScheduleDropDownOpening.
			var schedule = new ToolStripDropDownButton(_MenuText("Contextual.Schedule"));
			schedule.AutoToolTip = false;
			schedule.DisplayStyle = ToolStripItemDisplayStyle.Text;
			schedule.Name = "Schedule";
			schedule.DropDownOpening += OnScheduleDropDownOpening;
			schedule.DropDownItems.Add("Empty");
			return schedule;
		}

		/// <summary>
		/// Create Select server button.
		/// </summary>
		/// <param name="el">The Element.</param>
		/// <returns>Select server button.</returns>
		private ToolStripItem _CreateContextualSelectServerButton(Element el) {
			// The caption shows the element's server, and an element that is not a
			// SubmitableElement leaves the name empty. The broker's Root.Servers is consulted only
			// for a non-empty name that it contains. In that case the name is replaced with the
			// text from GetContextualServerNameWithConnectionStatus. A name the broker does not
			// know stays as stored, with no status text.
			var submitableElement = el as SubmitableElement;
			var serverName = "";
			if (submitableElement != null) {
				serverName = submitableElement.Server;
			}
			var broker = new Broker();
			if(!string.IsNullOrEmpty(serverName) && broker.Root.Servers.Contains(serverName)) {
				var server = (Server)broker.Root.Servers[serverName];
				serverName = GetContextualServerNameWithConnectionStatus(server);
			}

			var selectServer = new ToolStripDropDownButton(string.Format(_MenuText("Contextual.SelectServer"), serverName));
			selectServer.Tag = el;
			selectServer.AutoToolTip = false;
			selectServer.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			// Hidden rather than disabled when the user lacks job-execution authorization. The
			// button is still built, still filled and still added to the list below.
			selectServer.Visible = ActionProxy.IsAuthorized(Broker.JobExecutionID);
			selectServer.DropDownItems.AddRange(_CreateContextualSelectServerItems(el));

			lstContextSelectServerButton.Add(selectServer);

			return selectServer;
		}

		/// <summary>
		/// Create connect to server button.
		/// </summary>
		/// <param name="el">The Element.</param>
		/// <returns>connect to server button.</returns>
		private ToolStripItem _CreateContextualConnectToServerButton(Element el) {
			// The server name is found the same way as for Select server, but it goes into the
			// tooltip as stored, with no broker lookup or status text. An element that is not
			// submitable puts an empty name into the formatted tooltip.
			var submitableElement = el as SubmitableElement;
			var serverName = "";
			if (submitableElement != null) {
				serverName = submitableElement.Server;
			}

			// Image-only button, so the formatted tooltip is its only text; its element is kept in
			// Tag for OnCodeConnectToServer.
			var connectToServer = new ToolStripButton();
			connectToServer.AutoToolTip = false;
			connectToServer.DisplayStyle = ToolStripItemDisplayStyle.Image;
			connectToServer.Visible = true;
			connectToServer.Click += OnCodeConnectToServer;
			connectToServer.ToolTipText = string.Format(_MenuText("Contextual.Tooltip.ConnectToServerFormatted"),
				serverName);
			connectToServer.Tag = el;
			connectToServer.Image = Images.GetIconAsBitmap((Images.IMAGEID) 1822, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			// Adding a button thats not part of an ribbon group
			//  allows us to keep track of the Connect option along with
			//  state management
			lsContextConnectButton.Add(connectToServer);
			
			// update the button based on the current element state
			UpdateContextSensitiveConnect();

			return connectToServer;
		}
	}
}
