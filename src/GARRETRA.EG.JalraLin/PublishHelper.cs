/*
 * Builds the package a Publisher sends, and runs the open dialogs that let the user choose what
 * goes into it. AddElementsToPackage first resolves shortcuts to their real elements. A single
 * report builder, snapshot or report file then gets a ReportPackage carrying stylesheet and
 * static/hybrid flags. Everything else goes into an LDAPPackage item by item, with InsertAsFile
 * handling file-like elements. ShowAddItemsDialog turns the user's selections into project
 * elements and feeds them back through AddElementsToPackage as extra items. ShowAddCodeDialog
 * instead returns program text, either from a flow or through getCodeFromCodeTask. Both dialogs
 * share one settings file and the FOD column cache, and both read App.mainform.CurrentProject.
 */
using log4net;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using GARRETRA.EG.Controls.PubSub;
using GARRETRA.EG.Controls.StyleEditor;
using GARRETRA.EG.DataAccess.OpenDialogs;
using GARRETRA.EG.Options;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.ProjectElements.Forms;
using GARRETRA.EG.ProjectElements.Services;
using GARRETRA.EG.SDS.Model;
using StoredProcess = GARRETRA.EG.ProjectElements.StoredProcess;
using GARRETRA.EG.SDS.Model.Proxies;
using File = System.IO.File;
using GARRETRA.EG.Utilities;
using GARRETRA.Shared;
using GARRETRA.Report.Viewer;
using GARRETRA.Shared.FileSelectionDialogs;
using GARRETRA.Shared.FileSelectionDialogs.Filespaces;
using GARRETRA.SharedImages;

namespace GARRETRA.EG.JalraLin
{
	/// <summary>
	/// Helper class for Publishing
	/// </summary>
	public class PublishHelper
	{
      /// <summary>
      /// One logger shared by all the static members; every exception caught in this class is
      /// logged through it and not rethrown.
      /// </summary>
      private static readonly ILog _logger = LogManager.GetLogger(typeof(PublishHelper));

      /// <summary>
      /// Basic constructor
      /// </summary>
      public PublishHelper()
      {
      }

		/// <summary>
		/// Simple method to determine if a particular broker as a channel or not
		/// </summary>
		/// <param name="broker">The broker to check for channels</param>
		/// <returns>True if there is at least 1 channel, false otherwise</returns>
		public static bool CheckForChannels(Broker broker)
		{
			// A null argument is replaced by a newly built Broker instead of being rejected, so
			// null input never throws here.
			if (broker == null)
				broker = new Broker();
			try
			{
				// Any exception while reading Root.Channels is logged and falls through to false,
				// so callers get false both for zero channels and for a failure.
				if (broker.Root.Channels.Count>0)
					return true;
			}
			catch (Exception ex)
			{
				_logger.Error("CheckForChannels() - No Channels found.",ex);
			}
			return false;
		}

      /// <summary>
      /// Type checking which checks to see if a given element is a report builder element
      /// </summary>
      /// <param name="element">EG element</param>
      /// <returns>True or false</returns>
      private static bool IsReportBuilder(Element element)
      {
         return (element.Type == ElementType.ReportBuilderElement);
      }

      /// <summary>
      /// Type checking which checks to see if a given element is a report snapshot
      /// </summary>
      /// <param name="element">EG element</param>
      /// <returns>True or false</returns>
      private static bool IsReportSnapshot(Element element)
      {
         // An ODS result counts as a snapshot only when its result type is ODSPackage; other ODS
         // results are published as ordinary files through InsertAsFile.
         bool flag = false;

         if (element.Type == ElementType.ReportSnapshot)
            flag = true;

         else if (element.Type == ElementType.ODSResult)
         {
            ODSResult result = (ODSResult)element;
            if (result.ResultType == ODSResult.ODSResultTypes.ODSPackage)
               flag = true;
         }

         return flag;
      }

      private static bool IsGARRETRAReportFromFile(Element element)
      {
         bool flag = false;

         // Only shortcuts to external files of type REPORT_DUMP qualify; the is test runs first,
         // so the cast never sees another element type.
         if (element is ShortCutToFile && ((ShortCutToFile)element).ExternalFileType == ExternalFileType.REPORT_DUMP)
            flag = true;

         return flag;
      }

      /// <summary>
      /// Method to Add an element to the backing Package for a Publish action.
      /// </summary>
      /// <param name="publisher">publisher containing the package</param>
      /// <param name="elements">Elements to add to package</param>
      /// <param name="opts">An instance of EG's options</param>
      public static void AddElementsToPackage(Publisher publisher, Element[] elements, EGOptions opts)
      {
         // Forwards with addingExtraItem false, so a lone report builder, snapshot or report file
         // gets its own ReportPackage rather than the general package.
         AddElementsToPackage(publisher, elements, opts, false);
      }

      /// <summary>
      /// Method to Add an element to the backing Package for a Publish action.
      /// </summary>
      /// <param name="publisher">publisher containing the package</param>
      /// <param name="elements">Elements to add to package</param>
      /// <param name="opts">An instance of EG's options</param>
      /// <param name="addingExtraItem">True if adding item to existing package</param>
      public static void AddElementsToPackage(Publisher publisher, Element[] elements, EGOptions opts, bool addingExtraItem)
      {
         //Argument Checking
         if (publisher == null)
            throw new ArgumentNullException("Publisher","Publisher parameter cannot be null.");
         // Null entries inside the array are allowed; the general loop below skips them.
         if (elements == null)
            throw new ArgumentNullException("Elements","Elements parameter cannot be null.");

         // copy the array so we don't mess up the given array if we need to replace the elements (in the next loop).
         Element[] array = (Element[])elements.Clone();

         // If shortcut was given, set the copied array's element with the real element from shortcut.
         for (int i = 0; i < array.Length; i++)
         {
            // Shortcuts are resolved only in the clone, so the type checks and file paths below
            // see the referenced element while the caller's array still holds the shortcut.
            if (array[i] is ShortCutToElement)
            {
               ShortCutToElement sc=array[i] as ShortCutToElement;
               array[i] = sc.ReferenceElement;
            }
         }

         //Check to see what element ReportBuilder
         if (!addingExtraItem)
         {
            // The three report branches run only for a single element on a first publish, and each
            // returns early, so none of them reaches the general LDAPPackage code.
            if (array.Length == 1 && IsReportBuilder(array[0]))
            {
               publisher.PackageToPublish = new ReportPackage(publisher);
               ReportBuilderElement report = (ReportBuilderElement)array[0];
               // Flush runs before the icons and local file path are read, so the package is built
               // from the flushed report state.
               report.Flush();
               ((ReportPackage)publisher.PackageToPublish).Icons=report.IconHashtable;

               // The localized Publish text is a format string that takes the label as its
               // argument; the .srx extension names the package content file.
               string contentFileName=string.Format(SR.GetString("Publish"),array[0].Label)+".srx";

               PackageItem srxItem = publisher.PackageToPublish.AddItem(report.LocalFilePath,contentFileName,PackageItem.eItemTypes.Content,PackageItem.eOrigin.Local);
               srxItem.ProjectItemReference = report.ID;
               publisher.Title = contentFileName;
               publisher.SDSServer = Server.DefaultServerName;

               // create the hybrid / static flag from the parents of working items
               bool hasStoredProcessWorkingItem, hasSubmitableWorkingItem;
               // Both flags start false and are only ever raised, so one matching parent anywhere
               // among the items is enough to set each flag.
               hasStoredProcessWorkingItem = false;
               hasSubmitableWorkingItem = false;

               // Example: one item whose result has a stored-process parent and another whose
               // result has a submitable parent give hybrid true and static false. Items with no
               // stored-process parent at all give static true and hybrid false.
               foreach (ReportBuilderElement.ReportBuilderItem item in report.Items)
               {
                  System.Collections.Generic.IList<Element> parents = item.ODSResult.GetParents();

                  foreach (Element parent in parents)
                  {
                     if (parent is StoredProcess)
                     {
                        hasStoredProcessWorkingItem = true;
                     }

                     if (parent is SubmitableElement)
                     {
                        hasSubmitableWorkingItem = true;
                     }
                  }
               }

               // A null style sends no stylesheet. Only the Library and URL categories are
               // handled; any other category leaves SendStyleSheet untouched.
               if (report.Style != null)
               {
                  switch (report.Style.Category)
                  {
                     case StyleFinder.eCategory.Library:
                        {
                           ((ReportPackage)publisher.PackageToPublish).SendStyleSheet = true;
                           ((ReportPackage)publisher.PackageToPublish).StyleSheet = ((MyStyleInfo)report.Style).Path;
                           break;
                        }

                     case StyleFinder.eCategory.URL:
                        {
                           if (report.Style is URLStyleInfo)
                           {
                              bool isURL = Regex.IsMatch(((URLStyleInfo)report.Style).Path, @"\s*" + Uri.UriSchemeHttp + Uri.SchemeDelimiter)
                                           || Regex.IsMatch(((URLStyleInfo)report.Style).Path, @"\s*" + Uri.UriSchemeHttps + Uri.SchemeDelimiter);

                              // An existing local file takes precedence over the web-address test
                              // and sets both the send flag and the path. A web address sets only
                              // the send flag and leaves StyleSheet unchanged.
                              if (File.Exists(((URLStyleInfo)report.Style).Path))
                              {
                                 ((ReportPackage)publisher.PackageToPublish).SendStyleSheet = true;
                                 if (report.Style is URLStyleInfo)
                                 {
                                    ((ReportPackage)publisher.PackageToPublish).StyleSheet = ((URLStyleInfo)report.Style).Path;
                                 }
                              }
                              else if (isURL)
                              {
                                 //irrespective of whether the URL points to good content or not we send the Style definition as is
                                 //this is done so that we can let the user know if the content specified is not valid.
                                 ((ReportPackage)publisher.PackageToPublish).SendStyleSheet = true;
                              }
                           }
                           break;
                        }
                  }
               }

               ((ReportPackage)publisher.PackageToPublish).IsHybridCompositeDocument = (hasStoredProcessWorkingItem && hasSubmitableWorkingItem);
               ((ReportPackage)publisher.PackageToPublish).IsReportStatic = !hasStoredProcessWorkingItem;
               ((ReportPackage)publisher.PackageToPublish).IsCompositeReport = true;
               return;
            }
            else if (array.Length == 1 && IsReportSnapshot(array[0]))
            {
               // A plain ReportSnapshot keeps the raw label name built next, with no length limit;
               // only ODS results go through the localized format and the 60-character cap.
               publisher.PackageToPublish = new ReportPackage(publisher);
               IFileElement element = array[0] as IFileElement;

               string contentFileName = array[0].Label + ".srx";

               if (array[0] is ODSResult)
               {
                  ODSResult odsElement = array[0] as ODSResult;
                 try
                 {
                    // If formatting throws, the exception is logged and the raw label name set
                    // above stays in use.
                    contentFileName = string.Format(SR.GetString("Publish"),array[0].Label)+".srx";
                 }
                 catch (Exception ex)
                 {
                    _logger.Info(String.Format("Could not reformat ODS result element label for {0}", odsElement.Label), ex);
                 }

                 // Example: a 70-character label gives a 74-character raw name, which is still
                 // over 60, so it is cut to its first 55 characters plus .srx, 59 in all.
                 if (contentFileName.Length > 60)
                 {
                   contentFileName = array[0].Label + ".srx";

                   if (contentFileName.Length > 60)
                   {
                       contentFileName = contentFileName.Substring(0, 55) + ".srx";
                   }
                 }

                  // The result is flushed before its style reference is read.
                  odsElement.Flush();

                  if (odsElement.StyleReference != null)
                  {
                     //check if it's a library style
                     StyleInfo style = null;

                     // A new StyleFinder is filled from the built-in styles folder on every call,
                     // and the result's style reference is matched by URL. When nothing matches,
                     // no stylesheet is sent.
                     StyleFinder finder = new StyleFinder();
                     finder.BuiltInStylesPath = StyleLocations.BuiltInStylesFolder;
                     finder.BuildStyleList();

                     style = finder.FindStyleByUrl(odsElement.StyleReference);

                     if (style != null)
                     {
                        switch (style.Category)
                        {
                           case StyleFinder.eCategory.Library:
                              {
                                 ((ReportPackage)publisher.PackageToPublish).SendStyleSheet = true;
                                 ((ReportPackage)publisher.PackageToPublish).StyleSheet = ((MyStyleInfo)style).Path;
                                 break;
                              }
                           case StyleFinder.eCategory.URL:
                              {
                                 // Applies the same rules as the report builder branch: an
                                 // unanchored http or https test, with a local file taking
                                 // precedence and a web address only raising the send flag.
                                 bool isURL = Regex.IsMatch(((URLStyleInfo)style).Path, @"\s*" + Uri.UriSchemeHttp + Uri.SchemeDelimiter)
                                              || Regex.IsMatch(((URLStyleInfo)style).Path, @"\s*" + Uri.UriSchemeHttps + Uri.SchemeDelimiter);

                                 if (File.Exists(((URLStyleInfo)style).Path))
                                 {
                                    ((ReportPackage)publisher.PackageToPublish).SendStyleSheet = true;
                                    if (style is URLStyleInfo)
                                    {
                                       ((ReportPackage)publisher.PackageToPublish).StyleSheet = ((URLStyleInfo)style).Path;
                                    }
                                 }
                                 else if (isURL)
                                 {
                                    //irrespective of whether the URL points to good content or not we send the Style definition as is
                                    //this is done so that we can let the user know if the content specified is not valid.
                                    ((ReportPackage)publisher.PackageToPublish).SendStyleSheet = true;
                                 }

                                 break;
                              }
                        }
                     }
                  }
               }

               // The content item points at the snapshot's local file, and its project reference
               // is the resolved element's ID.
               PackageItem srxItem = publisher.PackageToPublish.AddItem(element.LocalFilePath, contentFileName, PackageItem.eItemTypes.Content, PackageItem.eOrigin.Local);
               srxItem.ProjectItemReference = array[0].ID;
               // Replace strips every .srx occurrence for the title, so Sales.srx becomes the
               // title Sales.
               contentFileName = contentFileName.Replace(".srx", "");

               publisher.Title = contentFileName;
               publisher.SDSServer = Server.DefaultServerName;

               // create the hybrid / static flag from the parents of working items
               foreach (Element parent in array[0].GetParents())
               {
                  if (parent is SubmitableElement)
                  {
                     ((ReportPackage)publisher.PackageToPublish).IsReportStatic = true;
                     break;
                  }
                  if (parent is StoredProcess)
                  {
                     ((ReportPackage)publisher.PackageToPublish).IsReportStatic = false;
                     break;
                  }
               }

               ((ReportPackage)publisher.PackageToPublish).IsHybridCompositeDocument = false;
               return;
            }
            else if (array.Length == 1 && IsGARRETRAReportFromFile(elements[0]))
            {
               // garretra report from file
               publisher.PackageToPublish = new ReportPackage(publisher);

               // Report dump files are published as their local .srx file under the localized
               // Publish name.
               IFileElement report = array[0] as IFileElement;

               string contentFileName = string.Format(SR.GetString("Publish"), array[0].Label) + ".srx";

               PackageItem srxItem = publisher.PackageToPublish.AddItem(report.LocalFilePath, contentFileName, PackageItem.eItemTypes.Content, PackageItem.eOrigin.Local);
               srxItem.ProjectItemReference = elements[0].ID;
               contentFileName = contentFileName.Replace(".srx", "");

               publisher.Title = contentFileName;
               publisher.SDSServer = Server.DefaultServerName;

               // Both flags start false and are filled by reference from the .srx content; the
               // package is marked hybrid only when the file is also static.
               bool isStatic = false, isHybrid = false;

               // set flags as appropriate for .srx file
               GARRETRA.Report.Viewer.GARRETRAReportView.GetContentType(report.LocalFilePath, ref isStatic, ref isHybrid);

               ((ReportPackage)publisher.PackageToPublish).IsReportStatic = isStatic;
               ((ReportPackage)publisher.PackageToPublish).IsHybridCompositeDocument = (isStatic && isHybrid);
               ((ReportPackage)publisher.PackageToPublish).SendStyleSheet = true;
               return;
            }
         }
         //All the other cases
         if ((!addingExtraItem && publisher.PackageToPublish == null) || !(publisher.PackageToPublish is LDAPPackage))
         {
            publisher.PackageToPublish = new LDAPPackage(publisher);
         }

         // Elements are added in array order. Each data or submitable element overwrites
         // publisher.SDSServer, so it ends up holding the server of the last such element
         // processed.
         for (int j=0; j<array.GetLength(0); j++)
         {
            Element e = array[j];

            // Null slots are skipped, such as those ShowAddItemsDialog leaves for files it
            // rejected.
            if (e != null)
            {
               switch (e.Type)
               {
                  case ElementType.Data:
                  {
                     // A Data element type alone is not enough; the element must also be a Data
                     // instance, otherwise this case adds nothing.
                     if (e is Data)
                     {
                        Data d = e as Data;
                        // A null or empty server on the data element falls back to the default
                        // server name.
                        try
                        {
                           //add to backing package
                           publisher.SDSServer = string.IsNullOrEmpty(d.Server) ? Server.DefaultServerName : d.Server;
                           // Data is added as a dataset addressed by its libref string and
                           // labelled with the element label.
                           PackageItem item=publisher.PackageToPublish.AddItem(d.LibrefString,d.Label,
                              PackageItem.eItemTypes.Dataset, PackageItem.eOrigin.Data);
                           item.ProjectItemReference = elements[j].ID;
                        }
                        catch (Exception ex)
                        {
                           // Any failure to add the element as a dataset falls back to publishing
                           // its underlying file, using the Data FileName branch of InsertAsFile.
                           _logger.Info(String.Format("Could not add data {0}", d.Label), ex);

                           // if we can't add data as data, add it as a regular file
                           _logger.Info("Add as normal file");
                           InsertAsFile(publisher, e);
                        }
                     }
                     break;
                  }

                  // ODS results that reach this loop go through InsertAsFile, which chooses the
                  // item type from the result type. This includes ODSPackage results published
                  // together with other elements.
                  case ElementType.ODSResult:
                  case ElementType.NonGARRETRACode:
                  case ElementType.Folder:
                     {
                        InsertAsFile(publisher, e);
                        break;
                     }
                  case ElementType.GARRETRAProgram:
                  case ElementType.Task:
                  case ElementType.StoredProcess:
                     {
                        // A submitable element sets the publisher's server, takes the ODS style
                        // from the options and turns on automatic encoding, then is added as a
                        // stored-process item named by its label.
                        if (e is SubmitableElement)
                        {
                           SubmitableElement p = e as SubmitableElement;
                           publisher.SDSServer = p.Server;
                           publisher.ODSStyle = opts.HtmlStyleName;
                           publisher.AutoEncoding = true;

                           PackageItem item = null;
                           item=publisher.PackageToPublish.AddItem(p.Label,p.Label,
                              PackageItem.eItemTypes.StoredProcess,PackageItem.eOrigin.Stp);
                           item.ProjectItemReference = elements[j].ID;
                        }


                        // Each declared output is looked up as a data shortcut and added as a
                        // LIB.MEMBER dataset; for example, library LIB1 and member T1 give
                        // LIB1.T1. A missing or non-data reference throws inside the try and is
                        // only logged, so the remaining outputs are still added.
                        foreach (System.Object output in ((SubmitableElement)e).OutputDataList)
                        {
                           try
                           {
                              ShortCutToData local = e.Project.GetElement(output.ToString()) as ShortCutToData;
                              string member = ((Data)local.ReferenceElement).GetLibraryAndMember(out string libName);
                              publisher.PackageToPublish.AddItem(string.Format("{0}.{1}",libName,member), local.Label,
                                 PackageItem.eItemTypes.Dataset, PackageItem.eOrigin.Data);
                           }
                           catch (Exception exception)
                           {

                              _logger.Warn ("Could not output data to publish package",
                                 exception);
                           }
                        }
                        break;
                     }
                  default:
                     break;
               }
            }
         }
      }

      /// <summary>
      /// Adds one element as a file item and returns it, or returns null when adding fails or the
      /// path is null. File elements supply their path and all local paths as companions; Data
      /// supplies only its FileName.
      /// </summary>
      private static PackageItem InsertAsFile(Publisher publisher, Element el)
      {
         PackageItem item = null;
         string fileName = string.Empty;
         StringCollection companionFiles = new StringCollection();
         if (el is IFileElement)
         {
            IFileElement file = el as IFileElement;
            fileName = file.LocalFilePath;
            companionFiles = file.AllLocalFilePaths;
         }
         else if (el is Data)
         {
            Data data = el as Data;
            fileName = data.FileName;
         }

         // fileName starts as an empty string, so this only stops a null path coming from the
         // element; an element of neither kind continues with the empty name.
         if (fileName != null)
         {
            PackageItem.eItemTypes fileType = PackageItem.eItemTypes.File;
            ODSResult odsResult = el as ODSResult;

            // For ODS results the label becomes "Parent (Result)"; for example, parent Program1
            // and result HTML give "Program1 (HTML)". A failed parent lookup is logged and leaves
            // the plain label.
            string fileLabel = el.Label;
            if (odsResult != null)
            {
               try
               {
                  fileLabel = string.Format("{0} ({1})", el.Project.GetElement(odsResult.Parent).Label, el.Label);
               }
               catch (Exception ex)
               {
                  _logger.Info(String.Format("Could not reformat ODS result element label for {0}", odsResult.Label), ex);
               }

               // Result types not listed here keep the generic File item type.
               switch (odsResult.ResultType)
               {
                  case ODSResult.ODSResultTypes.Image:
                     fileType = PackageItem.eItemTypes.Graph_File;
                     break;

                  case ODSResult.ODSResultTypes.HTML:
                     fileType = PackageItem.eItemTypes.HTML_File;
                     break;

                  case ODSResult.ODSResultTypes.LST:
                     fileType = PackageItem.eItemTypes.List_File;
                     break;

                  case ODSResult.ODSResultTypes.ODSPackage:
                     fileType = PackageItem.eItemTypes.Content;
                     break;

                  case ODSResult.ODSResultTypes.PDF:
                     fileType = PackageItem.eItemTypes.PDF_File;
                     break;
               }
            }

            try
            {

               // HTML output is copied to a temporary file, and its stylesheet is embedded into
               // that copy. The published page therefore carries its CSS inline while the
               // project's own result file is not rewritten.
               if ((odsResult != null) && (odsResult.ResultType == ODSResult.ODSResultTypes.HTML))
               {
                  //inline css
                  string tempFile = @Path.GetTempFileName() + "." + odsResult.DefaultExtension;
                  // The copy overwrites any file already at the temporary path.
                  File.Copy(fileName, tempFile, true);

                  OdsHtmlParser parser = new OdsHtmlParser();
                  parser.EmbedStylesheet(tempFile);

                  item = publisher.PackageToPublish.AddItem(tempFile, fileLabel, fileType, PackageItem.eOrigin.Local);
               }
               else
               {
                  item = publisher.PackageToPublish.AddItem(fileName, fileLabel, fileType, PackageItem.eOrigin.Local);
               }

               // The primary path is removed from the companion list so it is not attached twice.
               // For HTML the path removed is the original file, while the item itself points at
               // the temporary copy.
               item.ProjectItemReference = el.ID;
               companionFiles.Remove(fileName);

               // Each remaining local path, such as files that sit next to the result, becomes a
               // companion item of the main item.
               foreach (string companionFilePath in companionFiles)
               {
                  item.AddCompanionItem(companionFilePath, PackageItem.eItemTypes.File, PackageItem.eOrigin.Local);
               }
            }
            catch (Exception ex)
            {
               // Any failure in copying, embedding, adding or attaching is logged. item stays null
               // if AddItem itself failed; otherwise it is returned with the companions attached
               // before the failure.
               _logger.Warn("Could not add add companion items to publish package", ex);
            }
         }
         return item;
      }

      /// <summary>
      /// Shows the add code dialog box.
      /// If source is other than FODType.LocalComputer, FODType.GARRETRAServerBinder, or FODType.Project,
      /// we throw an exception.
      /// </summary>
      /// <param name="owner">owner window of the dialog box.</param>
      /// <param name="source">The source to be displayed in the Look In drop down.</param>
      /// <param name="code">the code the user ended up choosing. This must be an output param.</param>
      /// <returns>Dialog Result</returns>
      public static DialogResult ShowAddCodeDialog(IWin32Window owner, FODType source, out string code)
      {
         // throw an exception if source is something other than FODType.LocalComputer, FODType.GARRETRAServerBinder or FODType.Project
         if (source != FODType.Local && source != FODType.Server && source != FODType.Project)
            throw new ArgumentException("source param for ShowAddCodeDialog must be one of LocalComputer, GARRETRAServerBinder, or Project.");

         // code is set before anything can return, so the out parameter is defined on every normal
         // path, including the no-filespace cancel.
         code = String.Empty;
         DialogResult dlgResult = DialogResult.OK;
         // The dialog keeps its settings in a file under the application data folder, the same
         // file ShowAddItemsDialog uses.
         System.String settingsFile = SharedEnvironment.ApplicationDataFolder + '\\' + GARRETRA.Shared.FileSelectionDialogs.FileOpenDialog.SettingsFileName;
         GARRETRA.Shared.FileSelectionDialogs.FileOpenDialog dlg = null;
         // The outer finally disposes the dialog and its filespaces on every exit, including the
         // early cancel and exceptions.
         try
         {
            dlg = new GARRETRA.Shared.FileSelectionDialogs.FileOpenDialog(settingsFile);

            //create and add LocalFilespace
            if ((source == FODType.Local) && (ActionProxy.IsAuthorized(eProgID.Files)))
               dlg.Filespaces.Add(new LocalFilespace());

            //setup ServersFilespace, but only add it to the dialog if the server member is not set.
            if (source == FODType.Server && (ActionProxy.IsAuthorized(eProgID.Servers)))
            {
               // Library navigation is turned off, so the server filespace is limited to browsing
               // files.
               ServersFilespace svr = new ServersFilespace();
               svr.CanNavigateLibraries = false;
               dlg.Filespaces.Add(svr);
            }

            //Setup EGProjectFilespace, but only add it to the dialog if the project member is not set.
            if (source == FODType.Project)
            {
               // The project filespace offers only programs and code tasks from the current
               // project, and it ignores the dialog's filter string.
               EGProjectFilespace pce = new EGProjectFilespace();
               pce.IgnoreFilterString = true;
               pce.Project = App.mainform.CurrentProject;
               pce.TypesShown = new System.Collections.Generic.List<ElementType>() { ElementType.GARRETRAProgram, ElementType.TaskCode };
               dlg.Filespaces.Add(pce);
            }

            // Without permissions no filespace may be added. The dialog is then never shown, the
            // user is told why, and Cancel is returned.
            if (dlg.Filespaces.Count == 0)
            {
               string msg = SR.GetString("FOD.NotAuthorizedToOpenAnything");
               EGMessageBox.Show(msg, null, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
               return DialogResult.Cancel;
            }

            // One selection only, filtered by the file display filter, with the first filter
            // chosen.
            dlg.AllowMultipleSelection = false;
            dlg.Filter = FODFilters.Filter(Filters.FileDisplayFilter);
            dlg.FilterIndex = 0;
            dlg.Icon = Images.GetIcon(Images.IMAGEID.FileServerMDIIcon16, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
            dlg.Title = SR.GetString("Open");
            dlg.StartPosition = FormStartPosition.CenterParent;
            try
            {
               // The column-information handler is attached only while the dialog is open.
               dlg.GetColumnInformation += new EventHandler<ColumnInformationEventArgs>(FODDataInfoHelper.GetColumnInformationFromFODCache);
               dlgResult = dlg.ShowDialog(owner);
            }
            finally
            {
               // Removing a new delegate instance works because delegates compare by target and
               // method. The cache is cleared so column data does not carry over to the next
               // dialog.
               dlg.GetColumnInformation -= new EventHandler<ColumnInformationEventArgs>(FODDataInfoHelper.GetColumnInformationFromFODCache);
               FODDataInfoHelper.ClearFODCache();
            }

            // only an OK result with a selection yields code; anything else counts as canceled.
            if (dlgResult == DialogResult.OK && dlg.SelectedDNADecoder != null)
            {
               // if it's a flow file (I can identify this by DNADecoder.Type == DNADecoder.eTypes.StoredProcessComponentOrProgram)
               if (dlg.SelectedDNADecoder.Type == DNADecoder.eTypes.StoredProcessComponentOrProgram)
               {
                  // attempt to generate the code from the selected element
                  Element el = App.mainform.CurrentProject.GetElement(dlg.SelectedDNADecoder.GetProperty(DNADecoder.eProperties.ElementUniqueID));

                  // The selection is either a single submitable element or a container whose
                  // process list is copied into an array for the generator. Any other element
                  // leaves genproc null, and code stays empty while the result remains OK.
                  SubmitableElement se = el as SubmitableElement;
                  ContainerElement container = el as ContainerElement;

                  StoredProcessFromFlowGenerator genproc = null;

                  if (se != null)
                  {
                     genproc = new StoredProcessFromFlowGenerator(App.mainform.CurrentProject, se);
                  }
                  else if (container != null)
                  {
                     System.Collections.Generic.IList<GARRETRA.EG.ProjectElements.ProcessObject> processList = container.GetProcessList();
                     ProcessObject[] processArray = new ProcessObject[processList.Count];
                     processList.CopyTo(processArray, 0);
                     genproc = new StoredProcessFromFlowGenerator(App.mainform.CurrentProject, processArray);
                  }

                  if (genproc != null)
                  {
                     // Generation and its warnings run before Code is read, so code receives the
                     // generator's output.
                     App.GenerateCodeForCreatingAStoredProcessFromFlowAndShowWarnings(owner, genproc);
                     code = genproc.Code;
                  }
               }
               else
               {
                  // assume its a code task.
                  code = getCodeFromCodeTask(dlg.SelectedDNADecoder);
                  // no code means the code element could not be read
                  if (code.Length == 0)
                  {
                     // if there was an error creating the code element, skip out.
                     dlgResult = DialogResult.Cancel;
                  }
               }
            }
            else
            {
                  // A non-OK result, or OK with nothing selected, is reported as Cancel.
                  dlgResult = DialogResult.Cancel;
             }
         }
         finally
         {
            // Filespaces are disposed and cleared before the dialog itself is disposed.
            if (dlg != null)
            {
               foreach (var filespace in dlg.Filespaces)
               {
                  filespace.Dispose();
               }
               dlg.Filespaces.Clear();
             dlg.Dispose();
            }
         }
         return dlgResult;
      }

      /// <summary>
      /// Only FileNotFoundException is caught. It is logged, shown with its message appended, and
      /// turned into an empty string, which ShowAddCodeDialog treats as cancel. Any other
      /// constructor exception reaches the caller.
      /// </summary>
      private static string getCodeFromCodeTask(DNADecoder dec)
      {
         CodeTask t = null;
         try
         {
            t = new CodeTask(dec, string.Empty, null);
         }
         catch (System.IO.FileNotFoundException fnfe)
         {
            _logger.Error("getCodeFromCodeTask() - Error", fnfe);
            // handle the error--and only file not found error
            string msg = SR.GetString("ElementFileMissing");
            msg = msg + "\r\n" + fnfe.Message;
            App.ShowErrorMessage(msg);
            return string.Empty;
         }

         // A constructor either returns an object or throws, so t is set here and its text is
         // returned. An empty task text also reads as cancel to the caller.
         if (t != null)
         {
            return t.Text;
         }
         return string.Empty;
      }

      /// <summary>
      /// Shows the add items dialog box.
      /// </summary>
      /// <param name="owner">The owner.</param>
      /// <param name="publisher">The publisher.</param>
      /// <returns>Dialog Result</returns>
      public static DialogResult ShowAddItemsDialog(IWin32Window owner, Publisher publisher)
      {
         // None is overwritten by the dialog result, or by Cancel when nothing usable was chosen.
         DialogResult dlgResult = DialogResult.None;

         System.String settingsFile = SharedEnvironment.ApplicationDataFolder + '\\' +
            GARRETRA.Shared.FileSelectionDialogs.FileOpenDialog.SettingsFileName;
         GARRETRA.Shared.FileSelectionDialogs.FileOpenDialog dlg = null;
         try
         {
            dlg = new GARRETRA.Shared.FileSelectionDialogs.FileOpenDialog(settingsFile);

            //create and add LocalFilespace
            if (ActionProxy.IsAuthorized(eProgID.Files))
               dlg.Filespaces.Add(new LocalFilespace());

            //create and add ServersFilespace
            ServersFilespace svr = new ServersFilespace();
            // The servers filespace is always added, but filesystem navigation depends on the
            // Servers permission. The local filespace needs the Files permission.
            svr.CanNavigateFilesystem = ActionProxy.IsAuthorized(eProgID.Servers);
            dlg.Filespaces.Add(svr);

            EGProjectFilespace pce = new EGProjectFilespace();
            pce.Project = App.mainform.CurrentProject;
            // Data, data shortcuts and ODS results are the only project element types offered
            // here.
            pce.DataOnly = false;
            System.Collections.Generic.List<ElementType> showtypes = new System.Collections.Generic.List<ElementType>();
            showtypes.Add(ElementType.Data);
            showtypes.Add(ElementType.ShortCutToData);
            showtypes.Add(ElementType.ODSResult);
            pce.TypesShown = showtypes;

            dlg.Filespaces.Add(pce);

            // Multiple selection is allowed, with all file types as filters, and column labels and
            // ordering follow the current options.
            dlg.AllowMultipleSelection = true;
            dlg.Filter = FODFilters.AllFileTypesFilters;
            dlg.FilterIndex = 0;
            dlg.UseLabelsForVariableNames = App.mainform.CurrentOptions.ShowColAsLabels;
            dlg.DisplayVariablesInAlphaOrder = App.mainform.CurrentOptions.DisplayColumnAlphaOrder;
            dlg.Title = SR.GetString("Open");
            dlg.StartPosition = FormStartPosition.CenterParent;
            try
            {
               dlg.GetColumnInformation += new EventHandler<ColumnInformationEventArgs>(FODDataInfoHelper.GetColumnInformationFromFODCache);
               dlgResult = dlg.ShowDialog(owner);
            }
            finally
            {
               dlg.GetColumnInformation -= new EventHandler<ColumnInformationEventArgs>(FODDataInfoHelper.GetColumnInformationFromFODCache);
               FODDataInfoHelper.ClearFODCache();
            }

            if (dlgResult == DialogResult.OK && dlg.SelectedDNADecoder != null)
            {
               // One slot per selected item. A slot left null by a rejected file is later skipped
               // by AddElementsToPackage.
               Element[] elements = new Element[dlg.SelectedDNADecoders.Count];
               for (int i = 0; i < dlg.SelectedDNADecoders.Count; i++)
               {
                  // If we're chosing an item already in our project then we need
                  // to create a shortcut instead of a new DNADecoder
                  //
                  DNADecoder item = dlg.SelectedDNADecoders[i];

                  // Items from the project itself are resolved straight to the existing element by
                  // their unique ID.
                  if (item.Type == DNADecoder.eTypes.StoredProcessComponentOrProgram)
                  {
                     elements[i] = App.mainform.CurrentProject.GetElement(item.GetProperty(DNADecoder.eProperties.ElementUniqueID));
                  }
                  else
                  {
                     // Files that would only open externally are refused with an error message,
                     // and their slot stays null.
                     OpenAs openAs = ExternalFileFilters.DetermineOpenAs(item);
                     if (openAs == OpenAs.External)
                     {
                        EGMessageBox.Show(owner, SR.GetString("Publish.EG Project Error"),
                           SR.GetString("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        continue;
                     }

                     // Every data shortcut in the project is compared with the selection. If
                     // several match, the last match is kept; if none match, the item is added to
                     // the project as a new element.
                     System.Collections.Generic.IList<Element> egprojectitems = App.mainform.CurrentProject.GetAllElementsOfType(ElementType.ShortCutToData);

                     bool bIsProjectItem = false;
                     foreach (ShortCutToElement projectItem in egprojectitems)
                     {
                        ShortCutToData dataShortcut = projectItem as ShortCutToData;
                        if (dataShortcut != null)
                        {
                           if (dataShortcut.Decoder.Equals(item))
                           {
                              bIsProjectItem = true;
                              elements[i] = projectItem;

                           }
                        }
                     }
                     if (!bIsProjectItem)
                     {
                        elements[i] = App.Util.AddExistingItem(item, openAs, false);
                     }
                  }

                  // we have to close all outputdata viewelements so they get recreated
                  if (elements[i] is SubmitableElement)
                  {
                     // Each output reference is looked up as a data shortcut, and only those
                     // outputs with an open view are affected.
                     SubmitableElement se = elements[i] as SubmitableElement;
                     System.Collections.ArrayList outputDataProjectReferences = se.OutputDataList;
                     foreach (string outputQueryRef in outputDataProjectReferences)
                     {
                        ShortCutToData dataElement = App.mainform.CurrentProject.GetElement(outputQueryRef) as ShortCutToData;
                        ContentViewPanel viewElement = App.mainform.FindElementViewEx(dataElement);
                        if (viewElement != null)
                        {
                           viewElement.Close();
                        }
                     }
                  }
               }
               // Passing addingExtraItem true sends every selection through the general path. The
               // package becomes or stays an LDAPPackage, even when a single report is chosen.
               AddElementsToPackage(publisher, elements, App.mainform.CurrentOptions, true);
            }
            else
            {
               dlgResult = DialogResult.Cancel;
            }
         }
         finally
         {
            // Filespaces are disposed and cleared before the dialog, as in ShowAddCodeDialog.
            if (dlg != null)
            {
               foreach (var filespace in dlg.Filespaces)
               {
                  filespace.Dispose();
               }
               dlg.Filespaces.Clear();
             dlg.Dispose();
            }
         }
         return dlgResult;
      }
	}
}
