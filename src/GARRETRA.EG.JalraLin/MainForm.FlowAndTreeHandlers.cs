/*
 * Routes user actions from the process flow view, the project tree view, element views and the
 * task list to the main form's own operations, mostly by a switch on the event type that calls one
 * form method per case. Both views share the form's active-element state: each handler that
 * changes selection or focus updates the form's ActiveElement, mirrors the check or active state
 * into the other view, and then refreshes the program and file menu items. Running several flow
 * items goes through OnRunProcessFlowEvent, which prepares each item, begins and later ends a task
 * on each submitable element, clears output data panels and then submits the whole list at once.
 * LaunchTask is the shared path for starting a task from a drag-drop or a task list click, and it
 * sets a template name that is reset to empty once the task has been dispatched.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using log4net;
using GARRETRA.EG.Controls;
using GARRETRA.EG.Controls.EGProjectTreeView;
using GARRETRA.EG.Controls.StyleEditor;
using GARRETRA.EG.DataAccess.Credentials;
using GARRETRA.EG.DataAccess.DataModel;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.ProjectElementViews;
using GARRETRA.EG.SDS.Model;
using StoredProcess = GARRETRA.EG.ProjectElements.StoredProcess;
using GARRETRA.EG.SDS.Model.Proxies;
using GARRETRA.EG.SDS.Util;
using GARRETRA.EG.JalraLin.Forms;
using GARRETRA.EG.StoredProcessAuthoring;
using GARRETRA.EG.Utilities;
using GARRETRA.Shared;
using GARRETRA.Shared.AddIns;
using GARRETRA.Shared.AddIns.Consumers;
using GARRETRA.Shared.FileSelectionDialogs;
using GARRETRA.SharedImages;
using GARRETRA.SharedPrompting;
using GARRETRA.SharedUI;

namespace GARRETRA.EG.JalraLin
{
  public sealed partial class MainForm : Form
  {
    #region Event Handling Routines

    #region ProcessFlowView Handler Routines

    /// <summary>
    /// Processes the client's events.
    /// </summary>
    /// <param name="sender">
    /// The object sending the event.
    /// </param>
    /// <param name="args">
    /// Extra events description.
    /// </param>
    void OnProcessFlowViewEvent( object sender, ProcessFlowEventArgs args )
    {
      // Each case forwards to one form method. The File-menu style handlers are called with null
      // sender and null event args because no menu item raised them.
      switch ( args.EventType )
      {
        case ProcessFlowEventType.CloseProject:
          {
            this.OpenNewProject();
          }
          break;

        case ProcessFlowEventType.OpenProject:
          {
            this.DoOpenProjectDialog();
          }
          break;

        case ProcessFlowEventType.AddNewProcessFlow:
          {
            this.AddNewProcessFlow();
          }
          break;

        case ProcessFlowEventType.AddNewData:
          {
            this.AddNewData();
          }
          break;

        case ProcessFlowEventType.AddNewCode:
          {
            this.AddNewCode();
          }
          break;

        case ProcessFlowEventType.AddNote:
          {
            this.AddNewNote( args.Element );
          }
          break;

        case ProcessFlowEventType.AddOrderedList:
          {
            this.CreateOrderedList();
          }
          break;

        case ProcessFlowEventType.ScheduleProject:
          {
            // Scheduling the project passes the whole project, not args.Element, so the element
            // carried by the event is ignored here.
            this.OnScheduleElement( this.project );
          }
          break;

        case ProcessFlowEventType.OpenData:
          {
            this.OnFileOpenData( null, null );
          }
          break;

        case ProcessFlowEventType.OpenReports:
          {
            this.OnFileOpenReport( null, null );
          }
          break;

        case ProcessFlowEventType.OpenCode:
          {
            this.OnFileOpenCode( null, null );
          }
          break;

        case ProcessFlowEventType.OpenInformationMap:
          {
            // A shortcut to an information map becomes an import task for that map. Any other
            // element falls back to the generic open-information-map dialog.
            Element element = args.Element;
            if ( element is ShortCutToInfoMap )
            {
              this.AddImportInfoMapTask( element );
              return;
            }
            else
            {
              this.OnFileOpenInfomap( null, null );
            }
          }
          break;

        case ProcessFlowEventType.OpenStoredProcess:
          {
            this.OnFileOpenStoredProcess( null, null );
          }
          break;

        case ProcessFlowEventType.OpenOLAPCube:
          {
            this.OnFileOpenOLAPCube( null, null );
          }
          break;

        case ProcessFlowEventType.OpenFromExchange:
          {
            this.OnFileOpenFromExchange( null, null );
          }
          break;

        case ProcessFlowEventType.OpenFromOLEDB:
          {
            this.OnFileOpenFromOLEDB( null, null );
          }
          break;

        case ProcessFlowEventType.OpenFromODBC:
          {
            this.OnFileOpenFromODBC( null, null );
          }
          break;

        case ProcessFlowEventType.OpenFromOther:
          {
            this.OnFileOpenOther( null, null );
          }
          break;

        case ProcessFlowEventType.AddNewStoredProcess:
          {
            // An element that is present and is not a process flow is passed to
            // CreateStoredProcess as a SubmitableElement. No element, or a process flow, starts
            // the plain new-stored-process path instead.
            if ( args.Element != null && args.Element.Type != ElementType.ProcessFlow )
            {
              this.CreateStoredProcess( args.Element as SubmitableElement );
            }
            else
            {
              this.AddNewStoredProcess();
            }
          }
          break;

        case ProcessFlowEventType.AddExistingDataFile:
          {
            // args.Info is read as a file path here, and the decoder factory picks the decoder for
            // that file.
            DNADecoder decoder = GARRETRA.EG.ProjectElements.Services.DecoderFactory.Create( new FileInfo( args.Info ) );
            this.AddExistingLocalItem( decoder );
          }
          break;

        case ProcessFlowEventType.AddProjectFile:
          {
            FileInfo projectFile = new FileInfo( args.Info );
            // A PC file decoder is built by hand from the file's short name, and the full path is
            // then set as its own property so that OpenExistingProject can locate the file.
            DNADecoder decoder = new DNADecoder( DNADecoder.eTypes.FILE_PC, projectFile.Name, 1 );
            decoder.SetProperty( DNADecoder.eProperties.FULLNAME_PC, projectFile.FullName );

            this.OpenExistingProject( decoder );
          }
          break;

        case ProcessFlowEventType.AddTask:
          {
            Guid guid = Guid.Empty;
            Boolean isWizard = false;
            String templateName = null;

            // args.Info holds the drag-drop XML, which is unpacked into the task's GUID, the
            // wizard flag and a template name before the task is launched on the drop target.
            GARRETRA.EG.ProjectElements.Services.TaskDragDropUtils.GetInfoFromDragDropXML( args.Info, out guid, out isWizard, out templateName );
            this.LaunchTask( args.Element, guid, isWizard, templateName, string.Empty, string.Empty );
          }
          break;

        case ProcessFlowEventType.OpenElement:
          {
            // Only when Ctrl is the sole modifier held does an open request become a modify
            // request. For example, Ctrl+Shift does not equal Keys.Control, so it opens the view
            // as usual.
            if ( Control.ModifierKeys == Keys.Control )
            {
              this.ModifyElement( args.Element );
            }
            else
            {
              this.OpenElementView( args.Element );
            }
          }
          break;

        case ProcessFlowEventType.OpenInEditor:
          {
            this.CreatePublisher( args.Element );
          }
          break;

        case ProcessFlowEventType.LaunchPluginAsStep:
          {
            EGTask task = args.Element as EGTask;
            if ( task != null )
            {
              // The task's current view type is saved and switched to the natural language view
              // before the task view is opened. If the user cancels, the saved view type is
              // restored. On any other result the task keeps the natural language view.
              ViewType cachedView = task.CurrentViewType;
              task.CurrentViewType = ViewType.NaturalLanguage;

              ShowResult naturalLanguageViewResult = this.OpenTaskView( args.Element );

              if ( naturalLanguageViewResult == ShowResult.Canceled )
              {
                task.CurrentViewType = cachedView;
              }
            }
          }
          break;

        case ProcessFlowEventType.RunElement:
          {
            this.RunElement( args.Element, true );
          }
          break;

        case ProcessFlowEventType.ModifyElement:
          {
            this.ModifyElement( args.Element );
          }
          break;

        case ProcessFlowEventType.RunSelectedCode:
          {
            // Only submitable elements can run selected code, so the request is ignored for any
            // other element.
            if ( args.Element is SubmitableElement )
            {
              this.RunSelectedCode();
            }
          }
          break;

        case ProcessFlowEventType.SaveAs:
          {
            // A project collection is saved through the project save-as path with a false
            // argument. Any other element goes through the per-element save-as.
            if ( args.Element is ProjectCollection )
            {
              this.SaveAsProject( false );
            }
            else
            {
              this.SaveAsElement( args.Element );
            }
          }
          break;

        case ProcessFlowEventType.Properties:
          {
            this.ShowProperties( args.Element, this );
          }
          break;

        case ProcessFlowEventType.CheckElement:
          {
            // Check and uncheck in the flow view are mirrored onto the same element in the project
            // tree view, so both views show the same state.
            this.prjTreeView.SetState( args.Element, true );
          }
          break;

        case ProcessFlowEventType.UncheckElement:
          {
            this.prjTreeView.SetState( args.Element, false );
          }
          break;

        case ProcessFlowEventType.SelectionChanged:
          {
            // Selection is copied to both the form and the tree view before the menu items are
            // refreshed, so the refresh reads the new active element.
            this.ActiveElement = args.Element;
            this.prjTreeView.ActiveElement = args.Element;
            this._UpdateProgramItemsForActiveElement();
            this._UpdateFileItemsForActiveElement();
          }
          break;

        case ProcessFlowEventType.SendToMail:
          {
            this.SendToMail( args.Element );
          }
          break;

        case ProcessFlowEventType.SendToExcel:
          {
            this.SendToExcel( args.Element );
          }
          break;

        case ProcessFlowEventType.SendToWord:
          {
            this.SendToWord( args.Element );
          }
          break;

        case ProcessFlowEventType.SendToPowerPoint:
          {
            this.SendToPowerPoint( args.Element );
          }
          break;

        case ProcessFlowEventType.SendToJMP:
          {
            this.SendToJmp( args.Element );
          }
          break;

        case ProcessFlowEventType.SendToSystemViewer:
          {
            this.SendToSystemViewer( args.Element );
          }
          break;

        case ProcessFlowEventType.CreateCodeTemplate:
          {
            this.CreateCodeTemplate( args.Element );
          }
          break;

        case ProcessFlowEventType.CreateReport:
          {
            this.CreateReport( args.Element );
          }
          break;

        case ProcessFlowEventType.CreateReportSnapshot:
          {
            this.CreateReportSnapshot( args.Element );
          }
          break;

        case ProcessFlowEventType.AddReportSnapshot:
          {
            this.AddReportSnapshot( args.Element );
          }
          break;

        case ProcessFlowEventType.CreateAdvancedQuery:
          {
            this.CreateQueryFromActiveData();
          }
          break;

        case ProcessFlowEventType.CreateAdvancedSlice:
          {
            this.CreateCubeSliceFromActiveData();
          }
          break;

        case ProcessFlowEventType.CreateNewFilterAndSortItem:
          {
            this.CreateNewFilterAndSortItem();
          }
          break;

        case ProcessFlowEventType.ImportFromElement:
          {
            // Only a shortcut to a file can be imported. For any other element, a message naming
            // the element's label is shown and nothing is imported.
            if ( args.Element is ShortCutToFile )
            {
              this.ImportFromElement( args.Element as ShortCutToFile );
            }
            else
            {
              String msg = String.Format( SR.GetString( "InvalidElementForImport" ), args.Element.Label );
              EGMessageBox.Show( this, msg, this.appName );
            }
          }
          break;

        case ProcessFlowEventType.ScheduleElement:
          {
            this.OnScheduleElement( args.Element );
          }
          break;

        case ProcessFlowEventType.SelectElement:
          {
            this.SelectElement( args.Element );
          }
          break;

        case ProcessFlowEventType.ElementPreview:
          {
            this.OnElementPreview( args.Element );
          }
          break;

        case ProcessFlowEventType.SaveElement:
          {
            if ( args.Element is ProjectCollection )
            {
              this.SaveProject();
            }
            else
            {
              this.SaveElement( args.Element );
            }
          }
          break;

        case ProcessFlowEventType.CloseElement:
          {
            // Closing a project collection closes the whole project. For other elements, only an
            // open content view is closed, and an element with no open view is left alone.
            if ( args.Element is ProjectCollection )
            {
              this.CloseProject();
            }
            else
            {
              ContentViewPanel panel = this.FindElementViewEx( args.Element );
              if ( panel != null )
              {
                panel.Close();
              }
            }
          }
          break;

        case ProcessFlowEventType.CanRunSelectedCode:
          {
            // This case returns a value: the answer is written back into args.Result so that the
            // flow view can read it after the event returns.
            args.Result = this.CanRunSelectedCode();
          }
          break;

        case ProcessFlowEventType.ExportAs:
          {
            this.ExportElement( args.Element );
          }
          break;

        case ProcessFlowEventType.SynchronizeWithStoredProcessServer:
          {
            this.SynchronizeCodeWithStoredProcessServer( args.Element as StoredProcess );
          }
          break;

        case ProcessFlowEventType.WriteCodeToStoredProcessServer:
          {
            this.WriteCodeToStoredProcessServer( args.Element as StoredProcess );
          }
          break;

        case ProcessFlowEventType.ExportAsStep:
          {
            this.ExportElementAsStep( args.Element );
          }
          break;

        case ProcessFlowEventType.SendMailAsStep:
          {
            this.SendMailAsStep( args.Element );
          }
          break;

        case ProcessFlowEventType.AddCondition:
          {
            this.AddCondition();
          }
          break;

        case ProcessFlowEventType.RemoveCondition:
          {
            this.RemoveCondition();
          }
          break;

        case ProcessFlowEventType.EditCondition:
          {
            this.EditCondition();
          }
          break;
      }
    }

    /// <summary>
    /// This overload uses the prompt-to-replace choice carried by the event args and delegates the
    /// work to the three-argument overload.
    /// </summary>
    void OnRunProcessFlowEvent( object sender, ProcessListEventArgs args )
    {
      OnRunProcessFlowEvent( sender, args, args.PromptToReplace );
    }

    void OnRunProcessFlowEvent( object sender, ProcessListEventArgs args, bool promptToReplace )
    {
      // A null process list means there is nothing to run, so the method returns before changing
      // the cursor or starting any task.
      if ( args.ProcessList == null )
      {
        return;
      }

      // A single item skips the batch path and runs through RunElement, which uses the caller's
      // promptToReplace. In the batch path below, submitable elements are prepared with false
      // instead.
      if ( args.ProcessList.Length == 1 )
      {
        this.RunElement( args.ProcessList[0].Runnable as Element, promptToReplace );
        return;
      }

      // processList collects only the items that passed preparation. beginTasks records every
      // element that BeginTask was called on, so that the finally block can end exactly those.
      System.Collections.Generic.IList<ProcessObject> processList = new System.Collections.Generic.List<ProcessObject>();
      ArrayList beginTasks = new ArrayList();
      Cursor saveCursor = this.Cursor;

      this.Cursor = System.Windows.Forms.Cursors.WaitCursor;

      SubmitableElement targetElement = null;
      StoredProcess storedProcess = null;

      try
      {
        for ( int p = 0; p < args.ProcessList.Length; p++ )
        {
          ProcessObject processObject = args.ProcessList[p];
          SubmitableElement se = processObject.Runnable as SubmitableElement;
          StoredProcess sp = processObject.Runnable as StoredProcess;
          // storedProcess is overwritten on every pass, including with null. After the loop it
          // therefore reflects only the last item examined, and that value chooses the
          // ArgumentException message below.
          storedProcess = sp;

          ShortCutToElement sce = processObject.Runnable as ShortCutToElement;
          // A shortcut is replaced by the element it refers to, so the referenced submitable
          // element is prepared. The ProcessObject added to the list is still the original one.
          if ( sce != null )
          {
            se = sce.ReferenceElement as SubmitableElement;
          }

          if ( se != null )
          {
            targetElement = se;
            // BeginTask is called and recorded before preparation. If preparation then fails and
            // returns early, the finally block still calls EndTask for this element.
            se.BeginTask();
            beginTasks.Add( se );
            if ( this.PrepareToRunElement( se, false, null ) == null )
            {
              // A null result from preparation abandons the whole batch: nothing is submitted,
              // including items already prepared. The finally block still restores the cursor and
              // ends the tasks begun so far.
              return;
            }
            processList.Add( processObject );
          }
          else if ( sp != null )
          {

            // Stored processes are prepared with the caller's promptToReplace. Unlike submitable
            // elements, they are not bracketed by BeginTask and EndTask.
            if ( this.PrepareToRunStoredProcess( sp, promptToReplace, false ) == null )
            {
              return;
            }

            processList.Add( processObject );
          }
          else if ( processObject.Runnable != null )
          {
            // Runnables that are neither submitable elements nor stored processes are submitted
            // without preparation. Items whose runnable is null are left out of the submission.
            processList.Add( processObject );
          }
        }

        // Output data panels are removed from every content panel before submission. This step is
        // reached only if every item was prepared without an early return.
        foreach ( ContentPanel panel in MainForm.AllContentPanels )
        {
          panel.RemoveOutputDataPanels();
        }
        Submitter.Submit( processList, project, true );
      }
      catch ( InvalidOperationException exc )
      {
        MainForm._logger.Error( "OnRunProcessFlowEvent() - Error.", exc );
        App.ShowErrorMessage( this, exc.Message );
      }
      catch ( ArgumentException exc )
      {
        MainForm._logger.Error( "OnRunProcessFlowEvent() - Error.", exc );
        if ( storedProcess != null )
        {
          String errorMsg = this.resMessages.GetString( "DamagedStoredProcess" );
          App.ShowErrorMessage( this, errorMsg );
        }
        else
        {
          App.ShowErrorMessage( this, exc.Message );
        }
      }
      catch ( ElementException exc )
      {
        MainForm._logger.Error( "OnRunProcessFlowEvent() - Error.", exc );
        App.ShowErrorMessage( this, exc.Message );
      }
      catch ( AddInException exc )
      {
        MainForm._logger.Error( "OnRunProcessFlowEvent() - Error.", exc );
        // An AddInException of the DisplayAndReportException type shows no message here. A Server
        // type error names the server of the last submitable element that was prepared. Any other
        // type shows the exception text.
        if ( ErrorType.DisplayAndReportException != exc.Type )
        {
          if ( targetElement != null && ErrorType.Server == exc.Type )
          {
            String message = String.Format( this.resMessages.GetString( "ServerConnectionFailed" ), targetElement.Server );
            App.ShowErrorMessage( this, message );
          }
          else
          {
            App.ShowErrorMessage( this, exc.Message );
          }
        }
      }
      catch ( Exception exc )
      {
        MainForm._logger.Error( "OnRunProcessFlowEvent failed.", exc );
        // Exceptions not matched above are logged, and only the text returned by
        // ExtractGARRETRAMessage is shown to the user.
        App.ShowErrorMessage( this, UtilityFunctions.ExtractGARRETRAMessage( exc.Message ) );
      }
      finally
      {
        this.Cursor = saveCursor;

        // EndTask is called once for each element that BeginTask was called on, including when the
        // method returns early or an exception is thrown.
        foreach ( SubmitableElement begin in beginTasks )
        {
          try
          {
            SubmitableElement element = begin;
            if ( element != null )
            {
              element.EndTask();
            }
          }
          catch ( ElementException exc )
          {
            // element probably deleted
            if ( ElementExceptionType.Missing != exc.Type )
            {
              // A Missing ElementException while ending a task is swallowed, so the remaining
              // elements still get EndTask. Any other ElementException is rethrown from the
              // finally block.
              throw;
            }
          }
        }
      }
    }

    void OnCreateStoredProcessEvent( object sender, ProcessListEventArgs args )
    {
      // The generator builds stored process code and its inputs from the selected flow items. Any
      // warnings from generation are shown before the wizard opens.
      StoredProcessFromFlowGenerator generator = new StoredProcessFromFlowGenerator( this.project, args.ProcessList );
      App.GenerateCodeForCreatingAStoredProcessFromFlowAndShowWarnings( this, generator );

      String name = this.project.GetDefaultElementName( ElementType.StoredProcess );
      // The new stored process gets the project's default stored-process name and is placed in the
      // default process flow.
      StoredProcess sp = new StoredProcess( name, this.GetDefaultProcessFlow().ID );

      // The wizard is seeded with the generator's code, input data, output save-as paths and
      // parameters, so those values must be read after generation has run.
      this.InvokeStoredProcessWizard( sp,
                                      generator.Code,
                                      generator.InputDataCollection,
                                      generator.OutputSaveAsPaths,
                                      generator.Parameters );
    }

    #endregion ProcessFlowView Handler Routines

    #region ProjectTreeView Handler Routines

    /// <summary>
    /// Processes the client's events.
    /// </summary>
    /// <param name="sender">
    /// The object sending the event.
    /// </param>
    /// <param name="args">
    /// Extra events description.
    /// </param>
    void OnProjectTreeViewEvent( object sender, ref EGTreeViewEventArgs args )
    {
      // Tree events arrive with args passed by reference, so a case can write a result back into
      // them, as the CanRunSelectedCode case does.
      switch ( args.EventType )
      {
        case TreeViewEventType.OpenExistingProject:
          {
            this.OpenExistingProject( args.Decoder );
          }
          break;

        case TreeViewEventType.AddTask:
          {
            Guid guid = Guid.Empty;
            Boolean isWizard = false;
            String templateName = null;

            // args.Info holds the drag-drop XML, unpacked here exactly as in the flow-view AddTask
            // case.
            GARRETRA.EG.ProjectElements.Services.TaskDragDropUtils.GetInfoFromDragDropXML( args.Info, out guid, out isWizard, out templateName );

            this.LaunchTask( args.Element, guid, isWizard, templateName, string.Empty, string.Empty );
          }
          break;

        case TreeViewEventType.AddExistingLocalItem:
          {
            // When the event names an element, it is selected first, and only then is the local
            // item added.
            if ( args.Element != null )
            {
              this.SelectElement( args.Element );
            }
            this.AddExistingLocalItem( args.Decoder );
          }
          break;

        case TreeViewEventType.OpenElement:
          {
            // A process flow is made active in the flow view before it is opened or modified, so
            // the flow view shows the flow the user picked in the tree.
            if ( args.Element != null && args.Element.Type == ElementType.ProcessFlow )
            {
              pcsFlowView.ActiveElement = args.Element;
            }

            if ( Control.ModifierKeys == Keys.Control )
            {
              this.ModifyElement( args.Element );
            }
            else
            {
              this.OpenElementView( args.Element );
            }
          }
          break;

        case TreeViewEventType.CreateReport:
          {
            this.CreateReport( args.Element );
          }
          break;

        case TreeViewEventType.CreateReportSnapshot:
          {
            this.CreateReportSnapshot( args.Element );
          }
          break;

        case TreeViewEventType.CreateAdvancedQuery:
          {
            this.CreateQueryFromActiveData();
          }
          break;

        case TreeViewEventType.CreateAdvancedSlice:
          {
            this.CreateCubeSliceFromActiveData();
          }
          break;

        case TreeViewEventType.CreateNewFilterAndSortItem:
          {
            this.CreateNewFilterAndSortItem();
          }
          break;

        case TreeViewEventType.OpenInEditor:
          {
            this.CreatePublisher( args.Element );
          }
          break;

        case TreeViewEventType.RunElement:
          {
            this.RunElement( args.Element, true );
          }
          break;

        case TreeViewEventType.ModifyElement:
          {
            this.ModifyElement( args.Element );
          }
          break;

        case TreeViewEventType.SaveAs:
          {
            this.SaveAsElement( args.Element );
          }
          break;

        case TreeViewEventType.Save:
          {
            this.SaveElement( args.Element );
          }
          break;

        case TreeViewEventType.ExportAs:
          {
            this.ExportElement( args.Element );
          }
          break;

        case TreeViewEventType.Properties:
          {
            this.ShowProperties( args.Element, this );
          }
          break;

        case TreeViewEventType.ScheduleElement:
          {
            this.OnScheduleElement( args.Element );
          }
          break;

        case TreeViewEventType.NewProject:
          {
            this.OpenNewProject();
          }
          break;

        case TreeViewEventType.AddProjectFile:
          {
            // Unlike the flow-view event of the same name, AddProjectFile from the tree opens the
            // project dialog rather than opening a file path carried by the event.
            this.DoOpenProjectDialog();
          }
          break;

        case TreeViewEventType.SelectionChanged:
          {
            // For a non-flow element, code and task elements selected in the flow view are
            // unchecked, and the chosen element is then checked, so the flow view's check state
            // follows the tree. Other selected element types keep their state.
            if ( args.Element.Type != ElementType.ProcessFlow )
            {
              IList<Element> elements = this.pcsFlowView.ProcessView.GetSelectedElements();
              foreach ( Element element in elements )
              {
                if ( element.Type == ElementType.Code || element.Type == ElementType.Task )
                {
                  this.pcsFlowView.SetState( element, false );
                }
              }

              this.pcsFlowView.SetState( args.Element, true );
            }
            else
            {
              this.pcsFlowView.ActiveElement = args.Element;
              // A process flow is made active in the flow view. The content panel header and the
              // process flow drop-down are updated only while the flow view is placed in a
              // top-level control.
              if ( this.pcsFlowView.TopLevelControl != null )
              {
                ContentPanel contentPanel = GetContentPanelForView( this.m_ProcessFlowViewPanel );
                if ( contentPanel != null )
                {
                  contentPanel.HeaderText = args.Element.Label;
                }

                this._UpdateProcessFlowDropDown();
              }
            }
          }
          break;

        case TreeViewEventType.UncheckElement:
          {
            this.pcsFlowView.SetState( args.Element, false );
          }
          break;

        case TreeViewEventType.HandleEnter:
          {
            this.ActiveElement = args.Element;
            bool elementIsInActivePCS = false;
            // The element counts as being in the active flow only when it is not itself a process
            // flow, a flow is active, and the element is among the elements in that flow's
            // container.
            if ( this.ActiveElement != null
                 && this.ActiveElement.Type != ElementType.ProcessFlow
                 && this.pcsFlowView.ActiveFlow != null )
            {
              string pcsId = this.pcsFlowView.ActiveFlow.ID;
              IList<Element> pcsElems = this.project.GetAllElementsInContainer( pcsId );
              if ( pcsElems.Contains( args.Element ) )
              {
                elementIsInActivePCS = true;
              }
            }
            // An element in the active flow becomes the flow view's active element. Otherwise,
            // calling SetState with null and false leaves nothing active or checked in the flow
            // view, as the inline comment states.
            if ( elementIsInActivePCS )
            {
              // set only active
              this.pcsFlowView.ActiveElement = args.Element;
            }
            else
            {
              // set nothing active and not checked flags
              this.pcsFlowView.SetState( null, false );
            }
            // The menu items are refreshed after the form's ActiveElement has been set by this
            // case.
            this._UpdateProgramItemsForActiveElement();
            this._UpdateFileItemsForActiveElement();
          }
          break;

        case TreeViewEventType.ImportFromElement:
          {
            // From the tree, this event only selects the element. The actual import is handled by
            // the ImportFromElementWithGARRETRA case.
            this.SelectElement( args.Element );
          }
          break;

        case TreeViewEventType.SendToMail:
          {
            this.SendToMail( args.Element );
          }
          break;

        case TreeViewEventType.SendToWord:
          {
            this.SendToWord( args.Element );
          }
          break;

        case TreeViewEventType.SendToSystemViewer:
          {
            this.SendToSystemViewer( args.Element );
          }
          break;

        case TreeViewEventType.SendToExcel:
          {
            this.SendToExcel( args.Element );
          }
          break;

        case TreeViewEventType.SendToPowerPoint:
          {
            this.SendToPowerPoint( args.Element );
          }
          break;

        case TreeViewEventType.SendToJMP:
          {
            this.SendToJmp( args.Element );
          }
          break;

        case TreeViewEventType.AddReportSnapshot:
          {
            this.AddReportSnapshot( args.Element );
          }
          break;

        case TreeViewEventType.CreateStoredProcess:
          {
            this.CreateStoredProcess( args.Element );
          }
          break;

        case TreeViewEventType.ElementPreview:
          {
            this.OnElementPreview( args.Element );
          }
          break;

        case TreeViewEventType.CreateCodeTemplate:
          {
            this.CreateCodeTemplate( args.Element );
          }
          break;

        case TreeViewEventType.CanRunSelectedCode:
          {
            // The result is stored in the by-reference args, so the tree view can read it after
            // the handler returns.
            args.CanRunSelectedCode = this.CanRunSelectedCode();
          }
          break;

        case TreeViewEventType.CloseProject:
          {
            this.CloseProject();
          }
          break;

        case TreeViewEventType.RunProject:
          {
            this.RunProject();
          }
          break;

        case TreeViewEventType.SynchronizeWithStoredProcessServer:
          {
            this.SynchronizeCodeWithStoredProcessServer( args.Element as StoredProcess );
          }
          break;

        case TreeViewEventType.WriteCodeToStoredProcessServer:
          {
            this.WriteCodeToStoredProcessServer( args.Element as StoredProcess );
          }
          break;

        case TreeViewEventType.OpenElementWithSystemViewer:
          {
            this.OpenElementWithSystemViewer( args.Element as IOpenWith );
          }
          break;

        case TreeViewEventType.ImportFromElementWithGARRETRA:
          {
            // Only a shortcut to a file can be imported. For any other element, a message with the
            // element's label is shown, as in the flow-view import case.
            if ( args.Element is ShortCutToFile )
            {
              this.ImportFromElement( (ShortCutToFile) args.Element );
            }
            else
            {
              String msg = String.Format( SR.GetString( "InvalidElementForImport" ), args.Element.Label );
              EGMessageBox.Show( this, msg, this.appName );
            }
          }
          break;


        case TreeViewEventType.ExportAsStep:
          {
            this.ExportElementAsStep( args.Element );
          }
          break;

        case TreeViewEventType.SendMailAsStep:
          {
            this.SendMailAsStep( args.Element );
          }
          break;

        case TreeViewEventType.LaunchPluginAsStep:
          {
            // Same view-type swap as in the flow-view handler: natural language view while the
            // task view opens, restored to the saved type only on cancel.
            EGTask task = args.Element as EGTask;
            if ( task != null )
            {
              ViewType cachedView = task.CurrentViewType;
              task.CurrentViewType = ViewType.NaturalLanguage;

              ShowResult naturalLanguageViewResult = this.OpenTaskView( args.Element );

              if ( naturalLanguageViewResult == ShowResult.Canceled )
              {
                task.CurrentViewType = cachedView;
              }
            }
          }
          break;

        case TreeViewEventType.CloseData:
          {
            this.CloseData( args.Element );
          }
          break;

        case TreeViewEventType.OpenInformationMap:
          {
            Element element = args.Element;
            // Only shortcuts to information maps are handled. Any other element is ignored here,
            // unlike the flow-view case, which falls back to the open-information-map dialog.
            if ( element is ShortCutToInfoMap )
            {
              this.AddImportInfoMapTask( element );
            }
          }
          break;
      }
    }

    #endregion ProjectTreeView Handler Routines

    /// <summary>
    /// Answers whether a task may be used by filling in the event args. When no add-in information
    /// is registered for the task's Clsid, the args are left unchanged.
    /// </summary>
    void OnIsTaskAuthorized( TaskAuthorizationEventArgs e )
    {
      ISASAddInElementInfo addInInfo = null;

      addInInfo = taskReg.ElementInfo( e.Clsid );
      if ( addInInfo != null )
      {
        string cultureName = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
        // The add-in information is given the current UI culture name before any of its properties
        // are read.
        addInInfo.CultureInfo( cultureName );

        // A task outside the standard categories counts as custom and is checked with the
        // custom-task authorization. Standard tasks use the general authorization check.
        bool isCustomTask = !( addInInfo.StandardCategory );
        if ( isCustomTask )
        {
          e.Authorized = ActionProxy.IsCustomTaskAuthorized(e.Clsid);
        }
        else
        {
          e.Authorized = ActionProxy.IsAuthorized(e.Clsid);
        }

        // Template support is copied from the add-in information whatever the authorization
        // result.
        e.SupportsTemplates = addInInfo.SupportsTemplates;
      }
    }

    /// <summary>
    /// Handles events thrown from an ElementView.
    /// </summary>
    void OnElementViewEvent( object sender, ElementViewEventArgs e )
    {
      // Each element view request maps to the same form operation that the tree and flow view
      // handlers use for the element that the view carries.
      switch ( e.EventType )
      {
        case ElementViewEventType.Save:
          {
            this.SaveElement( e.Element );
          }
          break;

        case ElementViewEventType.SaveAs:
          {
            this.SaveAsElement( e.Element );
          }
          break;

        case ElementViewEventType.ExportAs:
          {
            this.ExportElement( e.Element );
          }
          break;

        case ElementViewEventType.SendToMail:
          {
            this.SendToMail( e.Element );
          }
          break;

        case ElementViewEventType.SendToExcel:
          {
            this.SendToExcel( e.Element );
          }
          break;

        case ElementViewEventType.SendToWord:
          {
            this.SendToWord( e.Element );
          }
          break;

        case ElementViewEventType.SendToPowerPoint:
          {
            this.SendToPowerPoint( e.Element );
          }
          break;

        case ElementViewEventType.SendToSystemViewer:
          {
            this.SendToSystemViewer( e.Element );
          }
          break;

        case ElementViewEventType.Properties:
          {
            this.ShowProperties( e.Element, this );
          }
          break;

        case ElementViewEventType.RunElement:
          {
            // Only submitable elements can run from an element view. They are run with true and
            // null arguments, and other elements are ignored.
            SubmitableElement se = e.Element as SubmitableElement;
            if ( se != null )
            {
              this.RunSubmitableElement( se, true, null );
            }
          }
          break;

        case ElementViewEventType.RunSelectedCode:
          {
            this.RunSelectedCode();
          }
          break;

        case ElementViewEventType.ChangeServerForCodeTask:
          {
            // The server change applies only to code tasks. Any other element ignores the event.
            CodeTask codeTask = e.Element as CodeTask;
            if ( codeTask != null )
            {
              this.ChangeServerForCodeTask( codeTask );
            }
          }
          break;
      }
    }

    /// <summary>
    /// Handles clean-up when an element view closes.
    /// </summary>
    void OnElementViewClosed( object sender, EventArgs e )
    {
      // The three handlers are removed with new delegate instances. This works because C# delegate
      // equality compares the target object and method. Removing them releases the form's handlers
      // from the closed view.
      ElementView view = sender as ElementView;
      if ( view != null )
      {
        view.ElementViewGotFocus -= new EventHandler( OnChildWindowActivated );
        view.ElementViewEvent -= new ElementViewEventHandler( OnElementViewEvent );
        view.Closed -= new EventHandler( OnElementViewClosed );

        // If the closed view was the last editor that had focus, its caret-moved listener is
        // removed as well, so the status bar stops tracking a closed editor.
        if ( view == this._lastChildWindowEnhancedEditorView )
        {
          // unregister listener for status bar line and column display
          this.RemoveEditorCaretMovedEventForLastActiveEditor();
        }
      }
    }

    /// <summary>
    /// Updates the internal state when an ElementView gains the focus.
    /// </summary>
    void HandleElementViewEnter( object sender, EventArgs e )
    {
      ElementView view = sender as ElementView;
      // The form's active element follows whichever element view gains focus.
      this.ActiveElement = view.Element;
    }

    /// <summary>
    /// Processes taskview events.
    /// </summary>
    private void OnTaskListViewClick( object sender, TaskViewEventArgs args )
    {
      // A task list click targets the active data and passes along the task's XML and template
      // details from the event.
      LaunchTask( this.ActiveData, args.TaskGuid, args.IsWizard, args.Xml, args.TemplateName, args.TemplateFileName );
    }

    private void LaunchTask( Element target, Guid taskGuid, Boolean bIsWizard, String xml, String templateName, String templateNameFullPath )
    {
      // An element that can be input data is selected first, before the branches below run.
      // Several of those branches read ActiveElement or ActiveData rather than target.
      if ( target is ICanBeInputData )
      {
        SelectElement( target );
      }

      // The template full path is published through TaskTemplateUtilities for the duration of the
      // dispatch, and is reset to empty once the chosen branch returns.
      TaskTemplateUtilities.TemplateName = templateNameFullPath;
      // A few built-in task GUIDs are routed to dedicated form actions: append table, query
      // builder, filter and sort, import, and information map. Every other GUID goes to the
      // generic AddTask with the active data.
      if ( taskGuid == this.dataAppendTableGuid )
      {
        this.CreateAppendTaskFromActiveData();
      }
      else if ( taskGuid == this.dataQueryBuilderGuid )
      {
        this.OnDataAdvancedQuery( null, EventArgs.Empty );
      }
      else if ( taskGuid == this.dataFilterSortGuid )
      {
        this.OnDataFilter( null, EventArgs.Empty );
      }
      else if ( this.createImportGuid == taskGuid )
      {
        this.AddImportTask( ActiveElement );
      }
      else if ( taskGuid == this.openInfomapGuid )
      {
        this.AddImportInfoMapTask( ActiveElement );
      }
      else
      {
        this.AddTask( taskGuid, this.ActiveData, bIsWizard, xml, templateName, templateNameFullPath );
      }
      TaskTemplateUtilities.TemplateName = String.Empty;
      // Runs after the template name has been cleared, on every path that reaches the end of the
      // method.
      LaunchTemplateManagerLoop();
    }

    #endregion Event Handling Routines


  }
}
