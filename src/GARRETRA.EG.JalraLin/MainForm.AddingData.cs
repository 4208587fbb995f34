/*
 * Adds existing information maps, files and data sets to the open project and starts import tasks
 * on them. Most paths begin with a FileOpenDialog whose filespaces depend on the user's rights
 * (eProgID.Action1, eProgID.Action2). The chosen DNADecoder is turned into a project element
 * placed in the default process flow. When an ElementException says the item is already in the
 * project or container, the element it carries is reused instead of failing. Each dialog that
 * subscribes the column-information handler removes it and clears that cache in a finally block.
 * The import info-map task path calls BeginTask, then adds the task to this.project and shows it,
 * and calls EndTask last, on every exit.
 */
namespace GARRETRA.EG.JalraLin
{
    #region Using Directives

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Resources;
    using System.Text;
    using System.Windows.Forms;

    using log4net;

    using GARRETRA.EG.Controls;
    using GARRETRA.EG.DataAccess;
    using GARRETRA.EG.DataAccess.Credentials;
    using GARRETRA.EG.DataAccess.OpenDialogs;
    using GARRETRA.EG.Options;
    using GARRETRA.EG.ProjectElements;
    using GARRETRA.EG.ProjectElements.Forms;
    using GARRETRA.EG.ProjectElements.Services;
    using GARRETRA.EG.SDS;
    using GARRETRA.EG.SDS.Dialogs;
    using GARRETRA.EG.SDS.Model;
    using GARRETRA.EG.SDS.Model.Proxies;
    using GARRETRA.EG.SDS.Util;
    using GARRETRA.EG.JalraLin.Forms;
    using GARRETRA.EG.StoredProcessAuthoring;
    using GARRETRA.EG.Utilities;
    using GARRETRA.Shared;
    using GARRETRA.Shared.AddIns;
    using GARRETRA.Shared.FileSelectionDialogs;
    using GARRETRA.Shared.FileSelectionDialogs.Filespaces;
    using GARRETRA.Shared.MSOffice;

    using EGTask = GARRETRA.EG.ProjectElements.EGTask;
    using StatusBarPanel = System.Windows.Forms.StatusBarPanel;
    using TreeNode = System.Windows.Forms.TreeNode;

    #endregion Using Directives

    #region MainForm

    /// <summary>
    /// This is the main form class for GARRETRA Enterprise Guide.
    /// </summary>
    public sealed partial class MainForm : Form
    {
        #region Adding Data

        /// <summary>
        /// Returns the shortcut for the map in the default process flow, or null when the map's
        /// data type is Olap2WayTable. In that case only a message is shown. When the project
        /// reports the map as already in the container, the existing shortcut taken from the
        /// exception is returned instead. With addTask true, an import task is then opened on that
        /// shortcut.
        /// </summary>
        internal ShortCutToInfoMap AddExistingInfoMap(DNADecoder decoder, bool addTask)
        {
            if (decoder == null)
            {
                throw new ArgumentNullException("decoder");
            }

            // Only information-map decoders are accepted, and this is checked before CreateObject
            // is called.
            if (decoder.Type != DNADecoder.eTypes.InformationMap)
            {
                throw new ArgumentException("Invalid decoder type", "decoder");
            }

            ShortCutToInfoMap sc = null;

            GARRETRA.EG.SDS.Model.InformationMap sdsOlapInfoMap = decoder.CreateObject() as GARRETRA.EG.SDS.Model.InformationMap;
            // Two-way OLAP tables are refused; every other map type is wrapped in a project
            // element named after the SDS map.
            if (sdsOlapInfoMap.DataType != GARRETRA.EG.SDS.Model.InformationMap.eDataType.Olap2WayTable)
            {
                GARRETRA.EG.ProjectElements.InformationMap infoMap = new GARRETRA.EG.ProjectElements.InformationMap(sdsOlapInfoMap, sdsOlapInfoMap.Name, this.project);

                try
                {
                    // The default process flow's ID is the container the new shortcut goes into.
                    Element defaultPFD = GetDefaultProcessFlow();
                    string defaultPFDID = defaultPFD.ID;

                    sc = this.project.AddInformationMap(infoMap, defaultPFDID);
                }
                catch (ElementException ex)
                {
                    // A repeat add is not an error: the shortcut already in the flow is returned.
                    // Any other ElementException propagates to the caller.
                    if (ex.Type == ElementExceptionType.AlreadyInContainer)
                    {
                        sc = ex.EGElement as ShortCutToInfoMap;
                    }
                    else
                    {
                        throw;
                    }
                }

                if (sc != null)
                {
                    // AddImportInfoMapTask passes false here, because it builds its own task from
                    // the returned shortcut; passing true there would start a second task.
                    if (addTask)
                    {
                        AddImportInfoMapTask(sc);
                    }
                }
            }
            else
            {
                EGMessageBox.Show(SR.GetString("InfoMapImport.OLAPNotSupportedMessage"),
                    SR.GetString("InfoMapImport.OLAPNotSupportedTitle"));
                sc = null;
            }

            return sc;
        }

        /// <summary>
        /// Passes true for the ref flag. So when the file is already in the project, its view is
        /// opened and null is returned rather than the existing element.
        /// </summary>
        internal Element AddExistingFile(DNADecoder decoder, ExternalFileType fileType, bool bFireOpenEvent)
        {
            bool bAlreadyInProjectThrowEx = true;

            return AddExistingFile(decoder, fileType, ref bAlreadyInProjectThrowEx, bFireOpenEvent);
        }

        /// <summary>
        /// Adds a file to the default process flow and selects it. On entry, a true flag means an
        /// already-present file is opened in its view and null is returned; false means the
        /// existing element is returned. On exit the flag is false only when a new file was added.
        /// For example, entering with false for a file already in the project returns that element
        /// and sets the flag to true. Returns null with the flag untouched when there is no default
        /// flow of type PFD.
        /// </summary>
        internal Element AddExistingFile(DNADecoder decoder, ExternalFileType fileType, ref bool bAlreadyInProjectThrowEx, bool bFireOpenEvent)
        {
            if (decoder == null)
            {
                throw new ArgumentNullException("decoder");
            }

            Element file = null;
            // The `as` cast gives null when the default flow is not a PFD; then nothing is added.
            PFD defaultPFD = (GetDefaultProcessFlow() as PFD);
            if (null != defaultPFD)
            {
                ExternalFile extFile;
                // VBScript files get the VBSFile element; every other type is a plain ExternalFile
                // of the given kind.
                if (fileType == ExternalFileType.VBScriptFile)
                {
                    extFile = new VBSFile(decoder, this.project);
                }
                else
                {
                    extFile = new ExternalFile(decoder, fileType, this.project);
                }
                try
                {
                    file = this.project.AddFile(extFile, bFireOpenEvent, defaultPFD.ID);
                    // Cleared before SelectElement, so a failure there still reports the file as
                    // newly added.
                    bAlreadyInProjectThrowEx = false;

                    SelectElement(file);
                }
                catch (ElementException ex)
                {
                    if (ex.Type == ElementExceptionType.AlreadyInProject)
                    {
                        // if the caller doesn't want to handle
                        //  the exception then just open the file
                        if (bAlreadyInProjectThrowEx == true)
                        {
                            this.OpenElementView(ex.EGElement, false);
                        }
                        else
                        {
                            file = ex.EGElement;
                        }

                        // Tells the caller the file was already in the project, whichever branch
                        // ran above.
                        bAlreadyInProjectThrowEx = true;
                    }
                    else
                    {
                        // Errors other than AlreadyInProject propagate with the flag unchanged.
                        throw;
                    }
                }
            }

            return file;
        }


        #region Task Helpers

        /// <summary>
        /// Builds Data elements for a decoder and never returns null. Chooser and OMPDS decoders
        /// give one element. Database-style files show a multi-select sheet chooser and give one
        /// element per chosen sheet, or none if it is cancelled. Anything else is tried as a single
        /// Data element.
        /// </summary>
        private ArrayList GetDataElementsFromDecoder(DNADecoder decoder)
        {
            Element ipData = null;
            ArrayList selectedData = new ArrayList();

            if ((decoder.Type == DNADecoder.eTypes.ChooserSLDecoder) || (decoder.Type == DNADecoder.eTypes.OmpdsDecoder))
            {
                ipData = new GARRETRA.EG.ProjectElements.Data(decoder);
                selectedData.Add(ipData);
            }
            else if (GARRETRA.EG.ProjectElements.ExternalFileFilters.IsDBFile(decoder))
            {
                using (SheetSelector ss = new SheetSelector(decoder))
                {
                    ss.Multiselect = true;
                    if (ss.ShowDialog() == DialogResult.OK)
                    {
                        foreach (DNADecoder dnaDecoder in ss.DNADecoders)
                        {
                            ipData = new GARRETRA.EG.ProjectElements.Data(dnaDecoder);
                            selectedData.Add(ipData);
                        }
                    }
                }
            }
            else
            {
                try
                {
                    ipData = new GARRETRA.EG.ProjectElements.Data(decoder);
                    selectedData.Add(ipData);
                }
                catch (Exception ex)
                {
                    // Any construction failure is logged and swallowed, so the caller gets an
                    // empty list.
                    _logger.Error("GetDataElementsFromDecoder() - TODO: Unknown data type.", ex);
                }
            }

            return selectedData;
        }

        #endregion Task Helpers

        #endregion Adding Data

        #region Task Methods


        /// <summary>
        /// Local browsing needs Action1 rights and is off in OnDemandForProsMode; server file
        /// navigation needs Action2.
        /// </summary>
        private DNADecoder GetTaskInputDecoder()
        {
            bool allowLocalNavigation = (ActionProxy.IsAuthorized(eProgID.Action1) && (!SharedEnvironment.OnDemandForProsMode));
            bool allowServerFilesNavigation = ActionProxy.IsAuthorized(eProgID.Action2);
            return GetTaskInputDecoder(allowLocalNavigation, allowServerFilesNavigation);
        }

        /// <summary>
        /// Returns one chosen data decoder, or null on cancel. Unlike the server filespace in
        /// ChooseItemsToOpen, it is always added here; only its file navigation follows the flag.
        /// The folders filespace lists OMDataset items.
        /// </summary>
        private DNADecoder GetTaskInputDecoder(bool allowLocalNavigation, bool allowServerFilesNavigation)
        {
            DNADecoder decoder = null;

            String settingsFile = SharedEnvironment.ApplicationDataFolder + "\\" + FileOpenDialog.SettingsFileName;
            using (FileOpenDialog ofd = new FileOpenDialog(settingsFile))
            {
                if (allowLocalNavigation)
                {
                    LocalFilespace local = new LocalFilespace();
                    ofd.Filespaces.Add(local);
                }

                ServersFilespace servers = new ServersFilespace();
                servers.CanNavigateFilesystem = allowServerFilesNavigation;
                ofd.Filespaces.Add(servers);

                GARRETRAFoldersFilespace folders = new GARRETRAFoldersFilespace(new Type[] { typeof(OMDataset) });
                ofd.Filespaces.Add(folders);
                ofd.Title = SR.GetString("FileOpenDlg.Title");
                ofd.AllowMultipleSelection = false;
                ofd.StartPosition = FormStartPosition.CenterParent;
                // The filter follows the OpenImportableData option: metadata-compatible data only,
                // or the ODS filter.
                if (options.OpenImportableData == OpenImportableDataAction.OnlyOpenMetadataCompatable)
                {
                    ofd.Filter = FODFilters.OpenDataFilters;
                }
                else
                {
                    ofd.Filter = FODFilters.Filter(Filters.ODS);
                }
                ofd.FilterIndex = 0;
                ofd.InitialLocationKey = "InitialOpenLocation";
                ofd.UseLabelsForVariableNames = this.CurrentOptions.ShowColAsLabels;
                ofd.DisplayVariablesInAlphaOrder = this.CurrentOptions.DisplayColumnAlphaOrder;

                try
                {
                    // The handler fills column details from the cache. The finally block detaches
                    // it and clears the cache even when the dialog throws. Detaching with a new
                    // delegate works because delegates to the same static method compare equal.
                    ofd.GetColumnInformation += new EventHandler<ColumnInformationEventArgs>(GARRETRA.EG.ProjectElements.Services.FODDataInfoHelper.GetColumnInformationFromFODCache);

                    if (ofd.ShowDialog() == DialogResult.OK && (null != ofd.SelectedDNADecoder))
                    {
                        decoder = ofd.SelectedDNADecoder;

                        // If we have a protected excel file or something show the sheet selector dialog
                        if (GARRETRA.EG.ProjectElements.ExternalFileFilters.IsDBFile(decoder))
                        {

                            using (SheetSelector ss = new SheetSelector(decoder))
                            {
                                ss.Multiselect = false;
                                DialogResult tmp = ss.ShowDialog();
                                // Processes pending window messages after the sheet chooser closes
                                // and before work continues.
                                Application.DoEvents();

                                // The file-level decoder is dropped, so cancelling or choosing no
                                // sheet returns null rather than the whole file.
                                decoder = null;
                                if (DialogResult.OK == tmp && ss.DNADecoders.Length > 0)
                                {
                                    decoder = ss.DNADecoders[0];
                                }
                            }
                        }
                    }
                }
                finally
                {
                    ofd.GetColumnInformation -= new EventHandler<ColumnInformationEventArgs>(FODDataInfoHelper.GetColumnInformationFromFODCache);
                    GARRETRA.EG.ProjectElements.Services.FODDataInfoHelper.ClearFODCache();
                }
            }

            return decoder;
        }

		/// <summary>
		/// Shows the open dialog over this computer and the servers, as the user's rights allow, and over the
		/// metadata folders showing <paramref name="folderTypes"/> when they are given; null when nothing was chosen.
		/// </summary>
		private List<DNADecoder> ChooseItemsToOpen(string title, string filter, Type[] folderTypes, bool multiSelect, string locationKey)
		{
			using (FileOpenDialog ofd = new FileOpenDialog(SharedEnvironment.ApplicationDataFolder + "\\" + FileOpenDialog.SettingsFileName))
			{
				if (ActionProxy.IsAuthorized(eProgID.Action1) && !SharedEnvironment.OnDemandForProsMode)
				{
					ofd.Filespaces.Add(new LocalFilespace());
				}
				if (ActionProxy.IsAuthorized(eProgID.Action2))
				{
					// The server filespace is added only with Action2 rights, and it can always
					// browse the file system.
					ofd.Filespaces.Add(new ServersFilespace { CanNavigateFilesystem = true });
				}
				if (folderTypes != null)
				{
					ofd.Filespaces.Add(new GARRETRAFoldersFilespace(folderTypes));
				}
				// With no filespace the user could browse nowhere, so a warning is shown and null
				// returned without opening the dialog.
				if (ofd.Filespaces.Count == 0)
				{
					EGMessageBox.Show(this, SR.GetString("FOD.NotAuthorizedToOpenAnything"), appName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return null;
				}
				ofd.Title = title;
				ofd.Filter = filter;
				ofd.FilterIndex = 0;
				ofd.IgnoreSettings = eIgnoreSettings.Filters;
				ofd.AllowMultipleSelection = multiSelect;
				ofd.StartPosition = FormStartPosition.CenterParent;
				ofd.InitialLocationKey = locationKey;
				ofd.FileOk += HandleIsFileOpenOK;
				// A choice counts only with OK and at least one selection; the selection is copied
				// into a new list.
				bool chosen = ofd.ShowDialog(this) == DialogResult.OK && ofd.SelectedDNADecoders.Count > 0;
				return chosen ? new List<DNADecoder>(ofd.SelectedDNADecoders) : null;
			}
		}

		/// <summary>
		/// Lets the user choose files or data sets and adds them to the project. The dialog has no "open as" choice, so the
		/// first of <paramref name="openAsValues"/> is used (OpenAs.Default: each item as its kind says). Local data files
		/// that can be imported go through AddExistingLocalItem (sheet choice or import, as the options say).
		/// </summary>
		private void OpenItemsFromLocalOrServer(string title, string filter, Type[] folderTypes, string[] openAsNames, OpenAs[] openAsValues, bool multiSelect)
		{
			List<DNADecoder> decoders = ChooseItemsToOpen(title, filter, folderTypes, multiSelect, "InitialOpenLocation");
			if (decoders != null)
			{
				// A null or empty openAsValues falls back to OpenAs.Default, so each item is
				// handled as its kind says.
				OpenElements(decoders.ToArray(), openAsValues != null && openAsValues.Length > 0 ? openAsValues[0] : OpenAs.Default, true);
			}
		}

		/// <summary>
		/// Adds the items to the project as <paramref name="openAs"/> says (OpenAs.Default: as each item's kind says):
		/// a project file is opened in place of the project, a server XML report or a report file becomes a report, the rest is added
		/// through App.Util.AddExistingItem. With <paramref name="importData"/>, local importable data files go through
		/// AddExistingLocalItem.
		/// </summary>
		internal void OpenElements(DNADecoder[] decoders, OpenAs openAs, bool importData = false)
		{
			foreach (DNADecoder decoder in decoders)
			{
				// Default is resolved per item, so one batch can mix projects, reports and data.
				OpenAs how = openAs == OpenAs.Default ? ExternalFileFilters.DetermineOpenAs(decoder) : openAs;
				try
				{
					// A file whose implementation type is "EGP" replaces the current project
					// rather than being added to it.
					if (how == OpenAs.External && decoder.GetProperty(DNADecoder.eProperties.IMPLEMENTATION_TYPE) == "EGP")
					{
						OpenExistingProject(decoder);
					}
					else if (decoder.Type == DNADecoder.eTypes.GARRETRA_DF_XML || ExternalFileFilters.GetImportFileType(decoder) == ExternalFileType.REPORT_DUMP)
					{
						OpenWRSReport(decoder);
					}
					else if (importData && decoder.Type == DNADecoder.eTypes.FILE_PC && IsAutomaticallyImportable(decoder, how))
					{
						AddExistingLocalItem(decoder);
					}
					else
					{
						App.Util.AddExistingItem(decoder, how, true);
					}
				}
				catch (Exception ex) when (ex is ElementException || ex is SDSException || ex is System.IO.IOException)
				{
					_logger.Error("OpenElements() - Error adding " + decoder.DisplayName, ex);
					App.ShowErrorMessage(this, ex.Message);
				}
			}
		}

		/// <summary>
		/// True when the file, opened as data, is a database, spreadsheet or text file that can be imported.
		/// </summary>
		private bool IsAutomaticallyImportable(DNADecoder d, OpenAs openAs)
		{
			// False for any other open mode, even when the file itself could be imported.
			return openAs == OpenAs.OpenAsData && ExternalFileFilters.CanImport(d);
		}

        /// <summary>
        /// Returns the first input-capable element in the container whose IsSameData matches
        /// ipdata, or null. A null ipdata skips the scan and always gives null. The search is
        /// linear over the container's elements.
        /// </summary>
        private ICanBeInputData FindInputDataInContainer(ICanBeInputData ipdata, string containerID)
        {
            ArrayList filesInPFD = new ArrayList();

            if (ipdata != null)
            {
                System.Collections.Generic.IList<Element> elements = project.GetAllElementsInContainer(containerID);
                foreach(Element element in elements)
                {
                    if (element is ICanBeInputData)
                    {
                         filesInPFD.Add(element);
                    }
                }
            }

            if(filesInPFD !=null)
            {
                for (int i = 0; i < filesInPFD.Count; i++)
                {
                    ICanBeInputData data = filesInPFD[i] as ICanBeInputData;
                    if (null != data && data.IsSameData(ipdata))
                    {
                        return data;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The input data a new task takes in the active process flow: the data itself when it is there,
        /// else the same data already placed there, else a new input shortcut to it there (also returned in
        /// newElement, which the caller removes when the task is cancelled). Null when the element is not
        /// data a task can read.
        /// </summary>
        private Element GetActiveInputData(Element inputData, out Element newElement)
        {
            newElement = null;
            ICanBeInputData data = inputData as ICanBeInputData;
            if (data == null || !(inputData is ITaskInput))
            {
                return null;
            }

            Element container = ActiveContainer;
            // With no container element active, or when the data already sits in the active flow,
            // the input is used as it is.
            if (!(container is ContainerElement) || inputData.Container == container.ID)
            {
                return inputData;
            }

            Element found = FindInputDataInContainer(data, container.ID) as Element;
            if (found != null)
            {
                return found;
            }

            ShortCutToElement shortcut = inputData as ShortCutToElement;
            // A shortcut is unwrapped to the Data it references. If the result is not Data, the
            // input is returned and no new element is made.
            Data source = (shortcut != null ? shortcut.ReferenceElement : inputData) as Data;
            if (source == null)
            {
                return inputData;
            }
            // The new input shortcut is added to the project at once, so the caller owns its
            // removal if the task is cancelled.
            newElement = new ShortCutToData(source, container.ID, ShortCutDataLeafType.Input, null);
            project.AddElement(newElement);
            return newElement;
        }

        /// <summary>
        /// Starts an import task on an information map. A null input first asks the user for a map:
        /// cancelling returns, and choosing a non-map item leaves the input null so no task is
        /// made. The task is shown after BeginTask and is deleted again when cancelled or when
        /// loading fails.
        /// </summary>
        private void AddImportInfoMapTask(Element inputData)
        {
            if (inputData == null)
            {
                String settingsFile = SharedEnvironment.ApplicationDataFolder + "\\" + FileOpenDialog.SettingsFileName;
                using (FileOpenDialog ofd = new FileOpenDialog(settingsFile))
                {
                    GARRETRAFoldersFilespace folders = new GARRETRAFoldersFilespace(new Type[] { typeof(GARRETRA.EG.SDS.Model.InformationMap) });
                    // OlapCube is added to the map types the folders filespace shows.
                    folders.InformationMapTypesShown.Add(GARRETRA.EG.SDS.Model.InformationMap.eDataType.OlapCube);
                    ofd.Filter = FODFilters.Filter(Filters.ImportInfoMapFile);
                    ofd.FilterIndex = 0;
                    ofd.Filespaces.Add(folders);
                    ofd.AllowMultipleSelection = false;
                    ofd.InitialLocationKey = "ImportInfomap";

                    DialogResult result = DialogResult.OK;
                    try
                    {
                        ofd.GetColumnInformation += new EventHandler<ColumnInformationEventArgs>(GARRETRA.EG.ProjectElements.Services.FODDataInfoHelper.GetColumnInformationFromFODCache);
                        result = ofd.ShowDialog(Owner);
                    }
                    finally
                    {
                        ofd.GetColumnInformation -= new EventHandler<ColumnInformationEventArgs>(FODDataInfoHelper.GetColumnInformationFromFODCache);
                        GARRETRA.EG.ProjectElements.Services.FODDataInfoHelper.ClearFODCache();
                    }

                    if (result == DialogResult.OK)
                    {
                        if (ofd.SelectedDNADecoder.Type == DNADecoder.eTypes.InformationMap)
                        {
                            // Null comes back for two-way OLAP maps, so no task follows for them.
                            inputData = AddExistingInfoMap(ofd.SelectedDNADecoder, false);
                        }
                    }
                    else
                    {
                        return;
                    }
                }
            }

            // Only elements that implement ITaskInput can feed the task.
            if (inputData != null && inputData is ITaskInput)
            {
                // The task is created from openInfomapGuid and lives in the default process flow.
                EGTask task = new EGTask(this.openInfomapGuid, GetDefaultProcessFlow().ID, this.project, false);

                //if the server of the input is different than Task,
                //we need to change the task's server. EG may crash when 
                //a garretra file is dragged to the application which is connected 
                //to a different server, if we do not do this.
                if (inputData is GARRETRA.EG.ProjectElements.ShortCutToInfoMap)
                {
                    ShortCutToInfoMap infomap = inputData as ShortCutToInfoMap;
                    // One-slot arrays passed by ref to the helper, which may fill them in.
                    string[] schemaPath = new string[1];
                    string[] schemaElementValue = new string[1];
                    GARRETRA.EG.SDS.Model.Server infomapServer = Helpers.GetServerContextForMap(infomap.SdsInfoMap,
                        ref schemaPath, ref schemaElementValue);
                    // When no server context is found, the task keeps the server it was given when
                    // created.
                    if (infomapServer != null)
                    {
                        task.Server = infomapServer.Name;
                    }
                }

                task.AddInput((ITaskInput)inputData);

                Cursor oldCursor = Cursor.Current;
                // Set only after BeginTask returns, so the finally block calls EndTask only for a
                // task that was really begun.
                bool beginTaskSuccess = false;
                try
                {
                    Cursor.Current = Cursors.WaitCursor;

                    //call the BeginTask() method of ESC.
                    task.BeginTask();
                    beginTaskSuccess = true;

                    //add the task to the tree
                    this.project.AddElement(task);
                    task.CanICloseNowCallback = new CanICloseNow(this.CanICloseNowCallback);
                    ShowResult showRet = ShowResult.Canceled;
                    // Cancel removes the task again, with promptToBeDeleted false only for that
                    // delete. Run submits it; any other result leaves the task in the project.
                    if ((showRet = task.Show(this)) == ShowResult.Canceled)
                    {
                        promptToBeDeleted = false;
                        this.project.DeleteItem(task);
                        promptToBeDeleted = true;
                    }
                    else if (showRet == ShowResult.Run)
                    {
                        SubmitElement(task);
                    }
                }
                catch (AddInException ex)
                {
                    // FailedToExecute errors are neither shown nor cleaned up, and the task stays.
                    // A FailedToLoad error becomes a server-connection message naming task.Server.
                    if (ErrorType.FailedToExecute != ex.Type)
                    {
                        if ((task != null) &&
                            (ex.Type == ErrorType.FailedToLoad))
                        {
                            string tmp = string.Format(resMessages.GetString("ServerConnectionFailed"), task.Server);
                            App.ShowErrorMessage(this, tmp);
                        }
                        else
                        {
                            App.ShowErrorMessage(this, ex.Message);
                        }

                        // The task is deleted only if it got into the project, since BeginTask may
                        // have failed before AddElement.
                        if (task != null && this.project.ContainsElement(task))
                        {
                            this.project.DeleteItem(task);
                        }
                    }
                }
                catch (ElementException ex)
                {
                    App.ShowErrorMessage(ex.Message);
                    if (task != null && this.project.ContainsElement(task))
                    {
                        this.project.DeleteItem(task);
                    }
                }
                catch (SDS.SDSException ex)
                {
                    // A missing SDS path gets its own message; other SDS errors show their text.
                    if (ex.ErrorCode == GARRETRA.EG.SDS.eErrorCodes.SDSPathDoesNotExist)
                    {
                        App.ShowErrorMessage(SR.GetString("InformationMapPathDoesNotExist"));
                    }
                    else
                    {
                        App.ShowErrorMessage(ex.Message);
                    }

                    if (task != null && this.project.ContainsElement(task))
                    {
                        this.project.DeleteItem(task);
                    }
                }
                finally
                {
                    // EndTask runs after any outcome, caught or not, once BeginTask succeeded; the
                    // cursor is restored last.
                    if (beginTaskSuccess)
                    {
                        //call the EndTask() method of ESC;
                        task.EndTask();
                    }
                    Cursor.Current = oldCursor;
                }
            }//end if
        }

        /// <summary>
        /// Imports into the default process flow and does nothing when there is none. A null input
        /// opens a dialog: a choice CanImport accepts goes to ImportFromFile, any other choice gets
        /// an "invalid data file" message. A ShortCutToFile input goes to ImportFromElement; any
        /// other element is ignored.
        /// </summary>
        private void AddImportTask(Element inputData)
        {
            if (GetDefaultProcessFlow() != null)
            {
                try
                {
                    if (inputData == null)
                    {
                        DNADecoder decoder = null;

                        String settingsFile = SharedEnvironment.ApplicationDataFolder + "\\" + FileOpenDialog.SettingsFileName;
                        using (FileOpenDialog ofd = new FileOpenDialog(settingsFile))
                        {
                            // Same rights rules as GetTaskInputDecoder: local needs Action1 and no
                            // OnDemandForProsMode; servers need Action2.
                            if (ActionProxy.IsAuthorized(eProgID.Action1) && (!SharedEnvironment.OnDemandForProsMode))
                            {
                                LocalFilespace localFilespace = new LocalFilespace();
                                ofd.Filespaces.Add(localFilespace);
                            }

                            if (ActionProxy.IsAuthorized(eProgID.Action2))
                            {
                                ServersFilespace serversFilespace = new ServersFilespace();
                                serversFilespace.CanNavigateFilesystem = true;
                                // Servers can be browsed by file system but not by library, and
                                // database files cannot be drilled into.
                                serversFilespace.CanNavigateLibraries = false;
                                ofd.Filespaces.Add(serversFilespace);
                                serversFilespace.AllowDBFileDrilldown = false;
                            }

                            // Without any permitted filespace, a warning is shown and the import
                            // stops.
                            if (ofd.Filespaces.Count == 0)
                            {
                                string msg = SR.GetString("FOD.NotAuthorizedToOpenAnything");
                                EGMessageBox.Show(msg, null, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                return;
                            }

                            ofd.Title = SR.GetString("FileOpenDlg.Title");
                            ofd.AllowMultipleSelection = false;
                            ofd.StartPosition = FormStartPosition.CenterParent;
                            ofd.Filter = FODFilters.Filter(Filters.XLSorLIB, Filters.CSV, Filters.TAB, Filters.DAT, Filters.TXT, Filters.STACKED,
                                    Filters.CLASSIC, Filters.HTML, default(Filters));
                            ofd.FilterIndex = 0;
                            ofd.InitialLocationKey = "InitialImportLocation";
                            ofd.UseLabelsForVariableNames = this.CurrentOptions.ShowColAsLabels;
                            ofd.DisplayVariablesInAlphaOrder = this.CurrentOptions.DisplayColumnAlphaOrder;

                            try
                            {
                                ofd.GetColumnInformation += new EventHandler<ColumnInformationEventArgs>(GARRETRA.EG.ProjectElements.Services.FODDataInfoHelper.GetColumnInformationFromFODCache);

                                if (ofd.ShowDialog() == DialogResult.OK && (null != ofd.SelectedDNADecoder))
                                {
                                    decoder = ofd.SelectedDNADecoder;
                                }
                            }
                            finally
                            {
                                ofd.GetColumnInformation -= new EventHandler<ColumnInformationEventArgs>(FODDataInfoHelper.GetColumnInformationFromFODCache);
                                GARRETRA.EG.ProjectElements.Services.FODDataInfoHelper.ClearFODCache();
                            }
                        }
                        if (decoder == null)
                        {
                            return;
                        }

                        // Import support is checked only after the dialog closes, because the
                        // wider filter can still list files that cannot be imported.
                        if (ExternalFileFilters.CanImport(decoder))
                        {
                            ImportFromFile(decoder);
                            return;
                        }
                        else
                        {
                            string outMessage = string.Format(SR.GetString("InvalidDataFile"), decoder.Name);
                            string title = SR.GetString("Error");
                            EGMessageBox.Show(this, outMessage, title, MessageBoxButtons.OK);
                            return;
                        }
                    }
                    if (null != inputData && inputData is ShortCutToFile)
                    {
                        ImportFromElement(inputData as ShortCutToFile);
                    }
                }
                catch (ElementException ex)
                {
                    App.ShowErrorMessage(ex.Message);
                }
                catch (SDSException ex)
                {
                    App.ShowErrorMessage(ex.Message);
                }
            }
        }

        #endregion Task Methods
    }

    #endregion MainForm
}
