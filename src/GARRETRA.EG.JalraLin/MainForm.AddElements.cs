/*
 * Adds new elements (tasks, data, notes, stored processes and process flows) to the open project,
 * and keeps the active container and selection in step with the process flow view and the project
 * tree. Most add paths first call GetDefaultProcessFlow. It finds a process flow or creates one,
 * and returns null when no project is open; in that case the add path does nothing. AddTask finds
 * its input data, asking the user for a file when needed. It then begins the task, adds it to the
 * project and shows it, and afterwards deletes or submits it depending on the result; its
 * exception handlers remove the task if it had already been added. The stored-process paths build
 * a StoredProcessManager from the project's get-values callback, value options and prompts, and
 * fill it from the element or its parent task. They copy settings back only on a save result. The
 * write and synchronize paths ask for confirmation first, then move code between the parent task
 * and the stored process.
 */
#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using GARRETRA.Shared;
using GARRETRA.Shared.AddIns;
using GARRETRA.Shared.Parameters;
using GARRETRA.Shared.FileSelectionDialogs;
using GARRETRA.Shared.FileSelectionDialogs.Utilities;

using GARRETRA.EG.JalraLin.Forms;
using GARRETRA.EG.Options;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.Utilities;
using GARRETRA.EG.Controls.EGProjectTreeView;
using GARRETRA.EG.SDS;
using GARRETRA.EG.DataAccess;
using GARRETRA.EG.DataAccess.DataModel;
using GARRETRA.EG.DataAccess.OpenDialogs;
using GARRETRA.EG.StoredProcessAuthoring;
using GARRETRA.EG.Controls.Parameters;


using Model = GARRETRA.EG.SDS.Model;
using Images = GARRETRA.SharedImages.Images;
using AddIns=GARRETRA.Shared.AddIns;

#endregion

namespace GARRETRA.EG.JalraLin
{
	/// <summary>
	/// Summary description for MainForm.
	/// </summary>
	public sealed partial class MainForm : Form
	{
		#region Add element commands	

		/// <summary>
		/// A null xml is rejected. An empty xml means no template, and then the label and template
		/// file name are ignored too. inputData may be null; if the task needs data, the user is
		/// asked for a file. Every early return happens before the task is added to the project, so
		/// nothing needs undoing.
		/// </summary>
		private void AddTask(Guid taskGuid, Element inputData, bool bIsWizard, string xml, string templateName, string templateNameFullPath)
		{
            if (xml == null)
            {
                throw new ArgumentNullException("xml", "xml cannot be null");
            }


			EGTask task = null;
			Cursor neutral = Cursor.Current;
			Element newElement = null;
			bool bOutputContainerSet = false;

			// The flow's ID is the task's parent. With no project open no flow is found, and the
			// method does nothing.
			PFD pfd = GetDefaultProcessFlow() as PFD;
			if (pfd != null)
			{
				try
				{
					task = new EGTask(taskGuid, pfd.ID, project, bIsWizard);
                    if(xml != string.Empty)
                    {
                        task.TemplateXML = xml;

                        if (!string.IsNullOrEmpty(templateName))
                        {
                            task.SetLabelToTemplateName(templateName);
                        }

                        if (!string.IsNullOrEmpty(templateNameFullPath))
                        {
                            task.TemplateFileName = templateNameFullPath;
                        }
                    }                    

					// The user is asked for input only when the task needs data and the caller
					// supplied none.
					if (task.RequiresData && inputData == null) 
					{						
 						// A null decoder means the user picked nothing, so the task is dropped
 						// quietly.
 						DNADecoder inputDecoder = GetTaskInputDecoder();
						if (inputDecoder == null)
						{
							return;
						}

						// Processes pending window messages after the chooser closes and before
						// the data is opened.
						Application.DoEvents();
				
						// Only data files that are neither text nor HTML are accepted. Both
						// rejection branches show the same InvalidDataFile message with the chosen
						// name.
						if (ExternalFileFilters.IsDataFile(inputDecoder))
						{ 
							if(!ExternalFileFilters.IsTextFile(inputDecoder.Name) && !ExternalFileFilters.IsHtmlFile(inputDecoder.Name) )
							{
								inputData = AddExistingData( inputDecoder, false );
							}
							else
							{
								string msgError = string.Format(SR.GetString("InvalidDataFile"), inputDecoder.Name);
								string headerMessage = SR.GetString("Error");
								EGMessageBox.Show(this, msgError, headerMessage, MessageBoxButtons.OK);
								return;
							}
						}
						else 
						{
							string msg = string.Format(SR.GetString("InvalidDataFile"), inputDecoder.Name);
							string header = SR.GetString("Error");
							EGMessageBox.Show(this, msg, header, MessageBoxButtons.OK);
							return;
						}
					}

					// Input is also attached when the task only initializes data and the caller
					// passed some. GetActiveInputData may substitute another element, and it
					// reports any element it created through newElement so that a cancel can
					// delete it.
					if ((task.RequiresData || task.InitializeData) && inputData != null)
					{
						Element active = GetActiveInputData( inputData, out newElement );
						if (active == null)
						{
							string msgFormat = SR.GetString("InvalidDataFile");
							string headerMessage = SR.GetString("Error");
							EGMessageBox.Show(this, string.Format(msgFormat, inputData.Label), headerMessage, MessageBoxButtons.OK);
							return;
						}

						if (active != inputData)
						{
							inputData = active;
						}

						// Only ITaskInput elements can be attached. If the input lives outside the
						// active container, the task moves into the input's container.
						if (inputData != null && inputData is ITaskInput) 
						{
							if (inputData.Container != ActiveContainer.ID)
							{
								task.Container = inputData.Container;
							}

							task.AddInput((ITaskInput) inputData);
						}
					}										

					// A task that needs data but still has no input after this is abandoned
					// without a message.
					if (task.RequiresData && task.InputData.Count <= 0)
					{						
						return;
					}

					Cursor.Current = Cursors.WaitCursor;					
					// bOutputContainerSet is set only after BeginTask returns, so the finally
					// block calls EndTask only when BeginTask succeeded.
					task.BeginTask();
                    bOutputContainerSet = true;
                    
                    // The task joins the project only after BeginTask. A failure before this point
                    // leaves it out, which is why each handler checks ContainsElement before
                    // deleting.
                    project.AddElement(task);

                    task.CanICloseNowCallback = new CanICloseNow(CanICloseNowCallback);

					ShowResult showResult = ShowResult.Canceled;
					showResult = task.Show(this); 

					// On cancel, any input element that AddTask created is removed along with the
					// task, so a cancelled task leaves nothing behind; prompting is restored
					// afterwards.
					if (showResult == ShowResult.Canceled) 
					{
						promptToBeDeleted = false; // no need to ask to delete if user presses cancel
						project.DeleteItem(task);
						if (newElement != null)
						{
							project.DeleteItem(newElement);
						}
						promptToBeDeleted = true;
					} 
					else if (showResult == ShowResult.Run) 
					{
						// Run submits at once; any other result keeps the task in the project
						// unsubmitted.
						SubmitElement(task);
					}

				}
				catch (AddInException ex)
				{
					//Dont care when user cancels out
					if (ex.Type != AddIns.ErrorType.UserCanceled)
					{
						// A connection failure with a task present names the task's server in the
						// message; other add-in errors show their own message.
						if (task != null && ex.Type == AddIns.ErrorType.ConnectionFailed)
						{
							string DisplayMessage = string.Format(resMessages.GetString("ServerConnectionFailed"), task.Server);
							App.ShowErrorMessage(this, DisplayMessage);
						}
						else
						{
							App.ShowErrorMessage(this, ex.Message);
						}
						// If this happens, the task may not have
						// been added to the Project yet
						if (task != null)
						{
							if (project.ContainsElement(task))
							{
								// Project will clean up references.
								project.DeleteItemNoPrompt(task);
							}
						}
					}
				}
				catch (ElementException ex)
				{
					// The error for exceeding the maximum open tasks or displays is custom worded to improve clarity over the standard element
					// validation check.
					if (ex.Type != ElementExceptionType.MaxTasksOrDisplaysOpen)
						App.ShowErrorMessage(ex.Message);
					// If this happens, the task may not have
					// been added to the Project yet
					if (task != null)
					{
						if (project.ContainsElement(task))
						{
							// Project will clean up references.
							project.DeleteItemNoPrompt(task);
						}
					}
				}
				catch (DataModelException ex)
				{
					// DataModelException and SDSException are handled like the element case: the
					// message is shown, and the task is removed if it was already added.
					App.ShowErrorMessage(ex.Message);
					// If this happens, the task may not have
					// been added to the Project yet
					if (task != null)
					{
						if (project.ContainsElement(task))
						{
							// Project will clean up references.
							project.DeleteItemNoPrompt(task);
						}
					}
				}
				catch (SDSException ex)
				{
					App.ShowErrorMessage(ex.Message);
					// If this happens, the task may not have
					// been added to the Project yet
					if (task != null)
					{
						if (project.ContainsElement(task))
						{
							// Project will clean up references.
							project.DeleteItemNoPrompt(task);
						}
					}
				}
				finally 
				{
					// EndTask always pairs with a BeginTask that succeeded.
					if (task != null)
					{
						if (bOutputContainerSet)
						{
							task.EndTask();
						}
					}
					// Restores the cursor on every path, including the early returns made before
					// the wait cursor was set.
					Cursor.Current = neutral;					
				}
			}
		}

		/// <summary>
		/// Runs the new-data wizard seeded with the server and library used last time, then adds
		/// the resulting Data element to the default flow.
		/// </summary>
		private void AddNewData()
		{
			PFD pfd = GetDefaultProcessFlow() as PFD;
			if (pfd != null)
			{
				try 
				{
					// On first use, or after the fields are cleared, the defaults are
					// Model.Server.DefaultServerName and the library "WORK".
					if (string.IsNullOrEmpty(this._lastNewDataServer))
					{
						this._lastNewDataServer = Model.Server.DefaultServerName;
					}
					if (string.IsNullOrEmpty(this._lastNewDataLibrary))
					{
						this._lastNewDataLibrary = "WORK";
					}
					Icon wizicon = Images.GetIcon(Images.IMAGEID.IMAGE_EG_NEWDATA, new Size(Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE));
					using (NewDataWizard nwiz = new NewDataWizard(_lastNewDataServer, _lastNewDataLibrary, wizicon, project.GetDefaultElementName(ElementType.Data)))
					{
						if (DialogResult.OK == nwiz.ShowWizard(this))
						{
							SaveAsPath dataPath = nwiz.SaveAsPath;
							// OK with no save path creates nothing.
							if (dataPath!=null)
							{
								// Remembers the chosen server and the path's parent library for
								// the next wizard.
								_lastNewDataServer = dataPath.Server.Name;
								this._lastNewDataLibrary = dataPath.SDSParent.Name;
								
								Data data = new Data(dataPath, nwiz.ColumnInfo, project);
								
								try
								{
									project.AddData(data, true, pfd.ID);
								}
								catch (ElementException ex)
								{
									// When the path already belongs to a data element, any open
									// view of it is closed and the data view is reopened instead
									// of reporting an error. Other element errors are rethrown to
									// the outer handler, which shows their message.
									if( ElementExceptionType.DataPathInUse == ex.Type )
									{
										ContentViewPanel viewPanel = FindElementViewEx( data );
										if (viewPanel!=null)
										{
											viewPanel.Close();
										}
										OpenElementView(data);
									}
									else
									{
										throw ex;
									}
								}
							}
						}
					}
				}
				catch (ElementException ex)
				{
					App.ShowErrorMessage(ex.Message);
				}
			}
		}

		/// <summary>
		/// Ensures there is an active container, creating a default flow if needed. A null target,
		/// or the project collection itself, is replaced by the active container.
		/// </summary>
		private void AddNewNote(Element target)
		{
            if(CheckForDefaultActiveContainer())
            {
			    Element container = target;
                if (container == null || container is ProjectCollection )
                {
						container = ActiveContainer;
                }
               if( container != null )
               {
				string asgnTo = container.Container;
				// A container target assigns the note to itself; any other element assigns it to
				// that element's Container value, so the note joins the target's flow.
				if (container is ContainerElement)
					asgnTo = container.ID;
				string label = project.GetDefaultElementName(ElementType.Note);

				Note note = new Note(container, label, asgnTo);
				project.AddElement(note);
			
				OpenElementView(note);
			}
            }
		}

		/// <summary>
		/// The new stored process is not added here. InvokeStoredProcessWizard adds it on save and
		/// disposes it on cancel.
		/// </summary>
		private void AddNewStoredProcess()
		{
			PFD pfd = GetDefaultProcessFlow() as PFD;
			if (pfd != null)
			{
				string label = project.GetDefaultElementName( ElementType.StoredProcess);
				StoredProcess sp = new StoredProcess(label, pfd.ID);
				this.InvokeStoredProcessWizard(sp, string.Empty, null, null, null);
			}
		}

		/// <summary>
		/// Wraps a server stored process in the default flow without a dialog: it takes the
		/// broker's name, adds the element to the project, then copies the DNA.
		/// </summary>
		private void AddExistingStoredProcess(Model.StoredProcess spBroker)
		{
			PFD pfd = GetDefaultProcessFlow() as PFD;
			if (pfd != null)
			{
				StoredProcess sp = new StoredProcess(spBroker.Name, pfd.ID);
				project.AddElement(sp);
				sp.DNA = spBroker.DNA;
			}
		}

		private void OnCreateStoredProcess(object sender, EventArgs e)
		{
			System.Windows.Forms.ToolStripItem menuItem = sender as System.Windows.Forms.ToolStripItem;
			// The menu item's Tag carries the element; a Tag that is not an Element does nothing.
			Element element = menuItem.Tag as Element;
			if(element != null)
			{
				CreateStoredProcess(element);
			}
		}
		
		/// <summary>
		/// A submittable element is wrapped in a new stored process and opened in the wizard. A
		/// process flow is handled by the flow view, with its active element switched to the
		/// project for the call and restored afterwards. Any other type throws ArgumentException.
		/// </summary>
		private void CreateStoredProcess(Element element)
		{			
			if (element == null)
				throw new ArgumentNullException("element");

			SubmitableElement submittableElement = element as SubmitableElement;
			PFD processFlow = element as PFD;

			if (submittableElement != null)
			{
				StoredProcess sp = new StoredProcess(submittableElement);
				this.InvokeStoredProcessWizard(sp, string.Empty, null, null, null);
			}
			else if (processFlow != null)
			{
				Element lastActiveElement = this.pcsFlowView.ActiveElement;
				this.pcsFlowView.ActiveElement = this.project;
				this.pcsFlowView.ProcessView.CreateStoredProcessFromFlow();
				this.pcsFlowView.ActiveElement = lastActiveElement;
			}
			else
			{
				throw new System.ArgumentException("Unable to create sp from this element type.");
			}		
		}
		
		private void EditStoredProcess(StoredProcess element)
		{
			this.RunStoredProcessElement(element, true, true);
		}

		/// <summary>
		/// Same as the full overload with the dialog shown.
		/// </summary>
		private StoredProcessManagerResult InvokeStoredProcessWizard(StoredProcess element, string defaultCode, List<ICanBeInputData> defaultInputDataSources, List<SaveAsPath> defaultOutputDataSources, ParameterWrapper[] additionalParameters)
		{
			return this.InvokeStoredProcessWizard(element, defaultCode, defaultInputDataSources, defaultOutputDataSources, true, additionalParameters);
		}

        private GetValuesCallback CreateGetValuesCallback()
        {
			return new GetValuesCallback(this.GetMacroManagerValues);
        }

        /// <summary>
        /// Builds the three value sources offered in prompts, in this order: local file, server,
        /// project. Each has its own icon.
        /// </summary>
        private ArrayList CreateGetValuesOptions()
        {
            ArrayList getValuesOptions = new ArrayList(); 

			System.Drawing.Icon getValuesIcon = Images.GetIcon(Images.IMAGEID.IMAGE_OPEN_16, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			var getValueOptionLocal = new GetValuesOption(SR.GetString("FOD.OpenLocalFile.Title"), getValuesIcon, LoadValueOptionType.File);
			getValuesOptions.Add(getValueOptionLocal);

			getValuesIcon = Images.GetIcon(Images.IMAGEID.IMAGE_OPEN_REMOTE_16, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			var getValueOptionRemote = new GetValuesOption(SR.GetString("LoadValueOption.GARRETRAServer"), getValuesIcon, LoadValueOptionType.Server);
			getValuesOptions.Add(getValueOptionRemote);

			getValuesIcon = project.IconSmall;
			GetValuesOption getValuesOptionProject = new GetValuesOption(SR.GetString("LoadValueOption.Project"), getValuesIcon, LoadValueOptionType.Project);
			getValuesOptions.Add(getValuesOptionProject);

            return getValuesOptions;
        }

        /// <summary>
        /// Copies each project parameter's prompt definition into a new list; a project without
        /// parameters gives an empty list.
        /// </summary>
        private IList<com.garretra.prompts.definitions.PromptDefinitionInterface> GetProjectPrompts()
        {
            IList<com.garretra.prompts.definitions.PromptDefinitionInterface> projectParameters = new List<com.garretra.prompts.definitions.PromptDefinitionInterface>();
            foreach (ParameterWrapper parameterWrapper in this.project.Parameters.ParametersCollection)
            {
                projectParameters.Add(parameterWrapper.PromptDefinitionObj);
            }

            return projectParameters;
        }

		/// <summary>
		/// Seeds a manager from the element and the caller's defaults. A parent task then overrides
		/// the code and the data sources. After that the dialog runs (or is skipped), and on save
		/// the result is written back. Any exception is logged and shown, and the method returns
		/// Cancel.
		/// </summary>
		private StoredProcessManagerResult InvokeStoredProcessWizard(StoredProcess element, string defaultCode, List<ICanBeInputData> defaultInputDataSources, List<SaveAsPath> defaultOutputDataSources, bool showDialog, ParameterWrapper[] additionalParameters)
		{
			StoredProcessManager manager = null;
			StoredProcessManagerResult result = StoredProcessManagerResult.Cancel;

			try
			{
                this.pcsFlowView.Flush();
                manager = new StoredProcessManager(this.CreateGetValuesCallback(), this.CreateGetValuesOptions(), this.GetProjectPrompts(), 
                    this.options.ShowColAsLabels);


                manager.Name = element.Label;
				manager.UIDefaultValues = this.options.StoredProcessUIDefaults;
				// A non-empty defaultCode takes precedence over the element's code. Null settings
				// and DNA become empty strings.
				manager.Code = string.IsNullOrEmpty(defaultCode) ? element.GetCode() : defaultCode;

				manager.Settings = element.Settings == null ? "" : element.Settings;
                manager.Dna = element.DNA == null ? "" : element.DNA;

				SubmitableElement task = null;
				manager.InputDataSources.Clear();
				if (defaultInputDataSources != null)
				{
					foreach (ICanBeInputData savePath in defaultInputDataSources)
					{
						manager.InputDataSources.Add(savePath);
					}
				}

				manager.OutputDataSources.Clear();
				if (defaultOutputDataSources != null)
				{
					foreach (SaveAsPath savePath in defaultOutputDataSources)
					{
						manager.OutputDataSources.Add(savePath);
					}
				}

				#region Populate Stored Process Manager with info about the specified task

				manager.IsDerivedFromTask = false;
				// When the element's Parent resolves to a submittable task, the caller's input and
				// output defaults are discarded in favour of the task's inputs and expected
				// outputs.
				if(element.Parent != null)
				{
					task = this.project.GetElement(element.Parent) as SubmitableElement;
					if(task != null)
					{
						StoredProcessFromFlowGenerator spGenerator = new StoredProcessFromFlowGenerator(this.project, task);

						bool spGeneratedWithoutProblem = spGenerator.GenerateStoredProcessCode();
						bool warnUserAboutItemsMissingFromSP = false;

						// A code task supplies its own text and never triggers the warning. Other
						// tasks use the generated code and warn when generation reported a
						// problem.
						if (task is CodeTask)
						{
							manager.Code = task.SubmitString;
						}
						else
						{
							manager.Code = spGenerator.Code;
							warnUserAboutItemsMissingFromSP = !spGeneratedWithoutProblem;
						}

						if (warnUserAboutItemsMissingFromSP)
						{                            
							string message = SR.GetString("StoredProcessFromTaskDisclaimer", CultureInfo.CurrentUICulture);
							EGMessageBox.Show(this, message, this.appName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
						}

						// Generator parameters are taken only when marked for automatic inclusion.
						// The task's named parameters are looked up in the project, and names it
						// does not know are skipped.
						foreach (ParameterWrapper parameter in spGenerator.Parameters)
						{
							if (parameter.AutomaticallyIncludeInStoredProcess)
							{
								manager.AdditionalParameters.Add(parameter);
							}
						}

						manager.InputDataSources.Clear();
						foreach (ITaskInput iTaskInput in task.InputData)
						{
							ICanBeInputData iCanBeInputData = iTaskInput as ICanBeInputData;
							if (iCanBeInputData != null)
							{
								manager.InputDataSources.Add(iCanBeInputData);
							}
						}

						manager.OutputDataSources.Clear();
						EGTask egTask = task as EGTask;
                        // IsDerivedFromTask is set only for EGTask parents.
                        if (egTask != null)
						{
							manager.IsDerivedFromTask = true;
						}

						if (task.CanUseParameters && task.HasParameters)
						{
							foreach (string parameterName in task.ParameterNames)
							{
								ParameterWrapper parameter = this.project.Parameters.Parameter(parameterName);
								if (parameter != null)
								{
									manager.AdditionalParameters.Add(parameter);
								}
							}
						}

						foreach (SaveAsPath outputDataAsSAP in task.ExpectedOutputDataAsSAP)
						{
							manager.OutputDataSources.Add(outputDataAsSAP);
						}
					}
				
				}
				#endregion
 
				#region Populate Stored Process Manager with info about existing stored process (if any)

				// An empty or null name falls back to the project's default stored process name.
				if (manager.Name == null || manager.Name.Length == 0)
				{
					manager.Name = project.GetDefaultElementName( ElementType.StoredProcess);
				}

                // Assigned on the type, not on this manager, so it applies wherever
                // StoredProcessManager reads it.
                StoredProcessManager.GetNewItemsCallback = new NewItemsAdder(PublishHelper.ShowAddCodeDialog);

				// Parameters from the caller are appended after those derived from the task.
				if (additionalParameters != null && additionalParameters.Length > 0)
				{
					foreach (ParameterWrapper parameter in additionalParameters)
					{
						manager.AdditionalParameters.Add(parameter);
					}
				}

				#endregion

				// Without a dialog the method acts as if the user chose save and run.
				if(showDialog == false)
				{
					result = StoredProcessManagerResult.Save_Run;
				}
				else
				{
					result = manager.ShowDialog(this);
				}
				// Whatever the result, the UI defaults are stored back into options afterwards, so
				// they persist even after a cancel.
				Application.DoEvents();

				//Make the defaults stick wherever possible
				options.StoredProcessUIDefaults = manager.UIDefaultValues;

				//Save only if OK was pressed.
				if (result == StoredProcessManagerResult.Save_Close || result == StoredProcessManagerResult.Save_Run)
				{
					// On save, settings and DNA are copied back, the element is added if it has no
					// project yet, and it is renamed when the dialog changed the name.
					element.Settings = manager.Settings;
                    element.DNA = manager.Dna;

					if (element.Project == null)
						project.AddElement(element);

					if(manager.Name != element.Label)
						project.RenameElement(element, manager.Name);

					// check whether code was updated
					CodeTask codeTask = task as CodeTask;
					// Code is compared after turning CRLF into LF and trimming spaces and newlines
					// at both ends. For example, "a\r\nb\n " and "a\nb" count as equal, so no
					// prompt appears. A failed update is logged and shown, but the run still
					// proceeds.
					if (codeTask != null)
					{
						string taskCode = codeTask.SubmitString.Replace("\r\n", "\n").Trim(' ', '\n');
						string managerCode = manager.Code.Replace("\r\n", "\n").Trim(' ', '\n');
						if (taskCode.Length != managerCode.Length || taskCode != managerCode)
						{
                            if (DialogResult.Yes == EGMessageBox.Show(SR.GetString("StoredProcessUpdateCode"),
                                this.appName, MessageBoxButtons.YesNo))
                            {
                                try
                                {
                                    codeTask.SubmitString = manager.Code;
                                }
                                catch (Exception e)
                                {
                                    _logger.Error("InvokeStoredProcessWizard() - error saving code.", e);

                                    string format = SR.GetString("UnableToUpdateCodeItemWithStoredProcessCodeFormatted", CultureInfo.CurrentUICulture);
                                    string message = String.Format(format, e.Message);
                                    App.ShowErrorMessage(message);
                                }
                            }
						}
					}

					if(result == StoredProcessManagerResult.Save_Run)
					{
						// Both run flags follow showDialog, so a run without the dialog also runs
						// without prompts.
						this.RunStoredProcessElement(element, showDialog, showDialog);
					}
				}
				else if (element.Project == null) // if project is not null, the element was already in a project
				{
					// A cancelled element that never joined a project is disposed; elements
					// already in a project are left as they are.
					element.Dispose();
				}

			}
			catch( Exception e )
			{
				// Any failure ends as Cancel after logging and an error message.
				_logger.Error( "CallStoredProcessUI() - Create Stored Process failed: ", e );
 
                string format = SR.GetString("CreateStoredProcessFailedFormatted", CultureInfo.CurrentUICulture);
                string message = String.Format(format, e.Message);
				App.ShowErrorMessage(message);
				result = StoredProcessManagerResult.Cancel;
			}
			return result;
		}

		/// <summary>
		/// Acts only when the parent task allows writing. The confirmation defaults to No. The
		/// parent's code is regenerated and sent with the stored process's DNA, settings and
		/// generator parameters.
		/// </summary>
		private void WriteCodeToStoredProcessServer(StoredProcess storedProcess)
		{
			SubmitableElement submittableElement = storedProcess.GetParent() as SubmitableElement;
			if (submittableElement != null && submittableElement.CanWriteCodeToStoredProcessServer)
			{
				string format = SR.GetString("ConfirmWriteTaskCodeToStoredProcessFormatted", CultureInfo.CurrentUICulture);
				string message = string.Format(format, storedProcess.Label, submittableElement.Label);
				DialogResult userAction = EGMessageBox.Show(this, message, this.appName,
					MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
				Application.DoEvents();

				if (DialogResult.Yes != userAction)
					return;
				
				StoredProcessFromFlowGenerator spGenerator = new StoredProcessFromFlowGenerator(this.project, submittableElement);
				spGenerator.GenerateStoredProcessCode();

				string spCode = spGenerator.Code;

                if (storedProcess != null)
                {
                    StoredProcessManager manager = new StoredProcessManager( this.CreateGetValuesCallback(), this.CreateGetValuesOptions(), 
                        this.GetProjectPrompts(), this.options.ShowColAsLabels );
                    manager.Dna = storedProcess.DNA;
                    manager.Code = spCode;

                    manager.Settings = storedProcess.Settings;

                    foreach (ParameterWrapper parameter in spGenerator.Parameters)
                    {
                        manager.AdditionalParameters.Add(parameter);
                    }

                    EGTask egTask = submittableElement as EGTask;
                    if (egTask != null)
                    {
                        manager.IsDerivedFromTask = true;
                    }

                    StoredProcessManagerResult result = manager.SetStoredProcessCode(this);
					// Settings are copied back whatever the result; the confirmation appears only
					// on Save_Close.
					storedProcess.Settings = manager.Settings;

                    if (StoredProcessManagerResult.Save_Close == result)
                    {
						string msg = SR.GetString("StoredProcessCodeUpdated");
						EGMessageBox.Show(this, msg, this.appName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
			}
		}

		/// <summary>
		/// Works in the opposite direction from writing. The manager starts from the task's current
		/// submit text, the generator is used only for its parameters, and on Save_Close the
		/// manager's code is written back into the task.
		/// </summary>
		private void SynchronizeCodeWithStoredProcessServer(StoredProcess storedProcess)
		{
			SubmitableElement submittableElement = storedProcess.GetParent() as SubmitableElement;
			if (submittableElement != null && submittableElement.CanSynchronizeCodeWithStoredProcessServer)
			{
				string format = SR.GetString("ConfirmSynchronizeTaskCodeWithStoredProcessFormatted", CultureInfo.CurrentUICulture);
				string message = string.Format(format, storedProcess.Label, submittableElement.Label);
				DialogResult userAction = EGMessageBox.Show(this, message, this.appName,
					MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
				Application.DoEvents();

				if (DialogResult.Yes != userAction)
					return;

				StoredProcessFromFlowGenerator spGenerator = new StoredProcessFromFlowGenerator(this.project, submittableElement);
				spGenerator.GenerateStoredProcessCode();

				StoredProcessManager manager = new StoredProcessManager(this.CreateGetValuesCallback(), this.CreateGetValuesOptions(), this.GetProjectPrompts(), this.options.ShowColAsLabels);

                if (storedProcess != null)
                {
                    manager.Dna = storedProcess.DNA;
                    manager.Code = submittableElement.SubmitString;
                    manager.Settings = storedProcess.Settings;

                    foreach (ParameterWrapper parameter in spGenerator.Parameters)
                    {
                        manager.AdditionalParameters.Add(parameter);
                    }

                    StoredProcessManagerResult result = manager.SynchronizeCode(this);
                    if (StoredProcessManagerResult.Save_Close == result)
                    {
						storedProcess.Settings = manager.Settings;
						submittableElement.SubmitString = manager.Code;
						// Refreshes the task's view so it shows the synchronized code.
						submittableElement.OnUpdateView(EventArgs.Empty);
                        string msg = SR.GetString("StoredProcessCodeSynchronized");
                        EGMessageBox.Show(this, msg, this.appName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
			}
		}

        #endregion

        #region Add container related methods

        /// <summary>
        /// With no project open this opens a new project instead. Otherwise the new flow becomes
        /// both the active container and the active element.
        /// </summary>
        private void AddNewProcessFlow()
		{
			if (project == null)
			{
				// This is to deal with the deleted project scenario and have
				// the Add New Process Flow doing the same as New Project
				OpenNewProject();
				return;
			}

			if (project != null)
			{
				ContainerElement newProcessFlow = project.AddContainer( ContainerType.Pfd );
				activeContainer = newProcessFlow;
				activeElement = newProcessFlow;

				// Clears the selection in both views before pointing them at the new flow.
				pcsFlowView.SetState(null, false);
				prjTreeView.SetState(null, false);

				pcsFlowView.ActiveElement = newProcessFlow;
				prjTreeView.ActiveElement = newProcessFlow;

				// Name the new flow in the content header (and its list) and the tool bar, as opening a project does.
				ResetContentDropDown(true);
				ShowProcessFlow();
			}
		}

		/// <summary>
		/// The process flow new elements go to: the active container when it is a process flow, else the
		/// flow shown, else the project's first flow. A project without a flow gets one, which becomes the
		/// active container. Null when no project is open.
		/// </summary>
		private ContainerElement GetDefaultProcessFlow()
		{
			if (project == null)
			{
				return null;
			}

			// The order is: the active container if it is a flow, then the flow shown, then the
			// project's first flow. For example, with a non-flow active container, nothing shown
			// and flows A and B, A is returned.
			ContainerElement flow = ActiveContainer as PFD ?? pcsFlowView.ActiveFlow as PFD ?? (PFD)project.ContainerList.Find(c => c is PFD);
			if (flow == null)
			{
				// A project without flows gets one, which becomes the active container and the
				// flow view's active element.
				flow = project.AddContainer(ContainerType.Pfd);
				activeContainer = flow;
				pcsFlowView.ActiveElement = flow;
			}
			return flow;
		}

		/// <summary>
		/// Makes the default process flow the active container when there is none; true when there is one.
		/// </summary>
		private bool CheckForDefaultActiveContainer()
		{
			// An existing active container is kept even when it is not a process flow.
			if (ActiveContainer == null)
			{
				activeContainer = GetDefaultProcessFlow();
			}
			return ActiveContainer != null;
		}

		/// <summary>
		/// Makes the element (null for none) the active one and selects it alone in the process flow and
		/// the project tree, then refreshes the menus that depend on it.
		/// </summary>
		private void SelectElement(Element el)
		{
			// Both views are cleared first, so only the given element ends up selected; null
			// leaves nothing selected.
			pcsFlowView.SetState(null, false);
			prjTreeView.SetState(null, false);

			ActiveElement = el;
			pcsFlowView.ActiveElement = el;
			prjTreeView.ActiveElement = el;
			if (el != null)
			{
				pcsFlowView.SetState(el, true);
				prjTreeView.SetState(el, true);
			}

			_UpdateProgramItemsForActiveElement();
			_UpdateFileItemsForActiveElement();
		}

		#endregion
    }
}
