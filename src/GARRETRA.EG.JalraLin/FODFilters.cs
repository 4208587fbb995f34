/*
 * Builds the filter strings and open-as choice lists for file open and save, all read from the
 * FODStrings resource set in the executing assembly. The constructor fills the builder fields and
 * arrays once, and the public properties then return them. AllFilters stitches several lists into
 * one on each read, and GetSaveAsFilters picks one save list by the kind of project element.
 * GetDataSaveAsFilters works apart from the stored builders and reads the resources again on every
 * call.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;

using GARRETRA.EG.ProjectElements;

namespace GARRETRA.EG.JalraLin
{
   public class FODFilters
   {
      public FODFilters()
      {
         // One manager feeds both initializers. A key absent from the resources yields a null
         // string, which adds nothing to a builder, so only its "|" separator would remain.
         ResourceManager fodStrings = new ResourceManager("FODStrings", Assembly.GetExecutingAssembly());
         InitializeFilters(fodStrings);
         // The two initializers fill disjoint fields, so their order does not matter. Both must
         // run before any property is read, because the arrays and filterAll start out null.
         InitializeOpenAs(fodStrings);
      }

      #region private data
      /// <summary>
      /// Parallel to allOpenAsValues: the display name at index i labels the value at index i, with
      /// 14 entries in each.
      /// </summary>
      private string[] allOpenAsDisplayNames;
      private string[] openAsDataDisplayNames;
      private string[] openAsCodeDisplayNames;
      private string[] openAsProjectDisplayNames;

      private OpenAs[] allOpenAsValues;
      /// <summary>
      /// Each one-entry value array pairs with the same-named one-entry display name array.
      /// </summary>
      private OpenAs[] openAsDataValues;
      private OpenAs[] openAsCodeValues;
      private OpenAs[] openAsProjectValues;

      /// <summary>
      /// Each save-as builder holds one "|"-joined list picked by GetSaveAsFilters. They are filled
      /// once and only read afterwards.
      /// </summary>
      private StringBuilder saveAsDataFilters = new StringBuilder();
      private StringBuilder saveAsNoteFilters = new StringBuilder();
      private StringBuilder saveAsLogFilters = new StringBuilder();
      private StringBuilder saveAsCodeFilters = new StringBuilder();
      private StringBuilder saveAsHtmlResultFilters = new StringBuilder();
      private StringBuilder saveAsRtfResultFilters = new StringBuilder();
      private StringBuilder saveAsPdfResultFilters = new StringBuilder();
      private StringBuilder saveAsReportResultFilters = new StringBuilder();
      private StringBuilder saveAsTextResultFilters = new StringBuilder();
      private StringBuilder saveAsTextFilters = new StringBuilder();

      /// <summary>
      /// Open-side lists. AllFilters joins six of these. miscellaneousFilters is read only through
      /// AllFilters, while the others are also exposed alone.
      /// </summary>
      private StringBuilder openDataFilters = new StringBuilder();
      private StringBuilder codeFilters = new StringBuilder();
      private StringBuilder reportFilters = new StringBuilder();
      private StringBuilder projectOpenFilters = new StringBuilder();
      private StringBuilder projectSaveFilters = new StringBuilder();
      private StringBuilder miscellaneousFilters = new StringBuilder();
      private StringBuilder allFilters = new StringBuilder();
      /// <summary>
      /// Kept as a plain string because GetSaveAsFilters returns it directly when no element type
      /// gives a list.
      /// </summary>
      private string filterAll;

      /// <summary>
      /// The first entry of each list is appended bare and each later one gets a leading "|". A
      /// list of n entries therefore has n-1 separators; for example, the project open list reads
      /// Project|OldProject.
      /// </summary>
      private void InitializeFilters(ResourceManager fodStrings)
      {
         /// used by OpenData
         this.openDataFilters.Append(fodStrings.GetString("Filter.AllOpenData"));
         this.openDataFilters.Append("|" + fodStrings.GetString("Filter.GARRETRAData"));
         this.openDataFilters.Append("|" + fodStrings.GetString("Filter.MSExcel"));
         this.openDataFilters.Append("|" + fodStrings.GetString("Filter.MSAccess"));
         this.openDataFilters.Append("|" + fodStrings.GetString("Filter.dBASE"));
         this.openDataFilters.Append("|" + fodStrings.GetString("Filter.Lotus"));
         this.openDataFilters.Append("|" + fodStrings.GetString("Filter.Paradox"));
         this.openDataFilters.Append("|" + fodStrings.GetString("Filter.AllText"));
         this.openDataFilters.Append("|" + fodStrings.GetString("Filter.HTML"));
         // The All entry closes the open-data list, after the specific formats.
         this.openDataFilters.Append("|" + fodStrings.GetString("Filter.All"));

         /// used by OpenCode
         this.codeFilters.Append(fodStrings.GetString("Filter.GARRETRASource"));

         /// used by openReport
         this.reportFilters.Append(fodStrings.GetString("Filter.Srx"));

         /// used by OpenProject
         this.projectOpenFilters.Append(fodStrings.GetString("Filter.Project"));
         this.projectOpenFilters.Append("|" + fodStrings.GetString("Filter.OldProject"));

         /// used by SaveProjectAs
         this.projectSaveFilters.Append(fodStrings.GetString("Filter.Project"));

         /// used by FileOpenDialog
         this.allFilters.Append(fodStrings.GetString("Filter.All"));

         /// used by auto
         this.miscellaneousFilters.Append(fodStrings.GetString("Filter.Vbs"));		// Visual Basic Scripts have File Type vbs
         this.miscellaneousFilters.Append("|" + fodStrings.GetString("Filter.Log"));
         this.miscellaneousFilters.Append("|" + fodStrings.GetString("Filter.Listing"));

         /// used by save as data

         saveAsDataFilters.Append(fodStrings.GetString("Filter.SASV7L"));
         saveAsDataFilters.Append("|" + fodStrings.GetString("Filter.SASV6"));
         saveAsDataFilters.Append("|" + fodStrings.GetString("Filter.MSExcel"));
         saveAsDataFilters.Append("|" + fodStrings.GetString("Filter.MSAccess"));
         saveAsDataFilters.Append("|" + fodStrings.GetString("Filter.dBASE"));
         saveAsDataFilters.Append("|" + fodStrings.GetString("Filter.Lotus4"));
         saveAsDataFilters.Append("|" + fodStrings.GetString("Filter.Lotus3"));
         saveAsDataFilters.Append("|" + fodStrings.GetString("Filter.Lotus1"));
         saveAsDataFilters.Append("|" + fodStrings.GetString("Filter.Paradox"));
         saveAsDataFilters.Append("|" + fodStrings.GetString("Filter.TextCSV"));
         saveAsDataFilters.Append("|" + fodStrings.GetString("Filter.Text"));
         saveAsDataFilters.Append("|" + fodStrings.GetString("Filter.TextTAB"));
         saveAsDataFilters.Append("|" + fodStrings.GetString("Filter.TextSpace"));
         saveAsDataFilters.Append("|" + fodStrings.GetString("Filter.HTMOnly"));
         saveAsDataFilters.Append("|" + fodStrings.GetString("Filter.HTMLOnly"));

         saveAsTextFilters.Append(fodStrings.GetString("Filter.Text"));

         saveAsNoteFilters.Append(fodStrings.GetString("Filter.Text"));

         // Text comes before Log in the log save list.
         saveAsLogFilters.Append(fodStrings.GetString("Filter.Text"));
         saveAsLogFilters.Append("|" + fodStrings.GetString("Filter.Log"));

         saveAsCodeFilters.Append(fodStrings.GetString("Filter.GARRETRASource"));

         saveAsHtmlResultFilters.Append(fodStrings.GetString("Filter.HTMLOnly"));
         saveAsHtmlResultFilters.Append("|" + fodStrings.GetString("Filter.HTMOnly"));

         saveAsRtfResultFilters.Append(fodStrings.GetString("Filter.RichText"));

         saveAsPdfResultFilters.Append(fodStrings.GetString("Filter.PDF"));

         saveAsReportResultFilters.Append(fodStrings.GetString("Filter.Srx"));

         // Listing first, then Text. GetSaveAsFilters uses this list both for ListingResult and
         // for the Text kind of TableResult.
         saveAsTextResultFilters.Append(fodStrings.GetString("Filter.Listing"));
         saveAsTextResultFilters.Append("|" + fodStrings.GetString("Filter.Text"));

         filterAll = fodStrings.GetString("Filter.All");
      }

      /// <summary>
      /// Lays the open-as names and values out in matching order. Adding an entry to one array
      /// without the other shifts every later pairing by one.
      /// </summary>
      private void InitializeOpenAs(ResourceManager FODStrings)
      {
         this.openAsDataDisplayNames = new string[] {FODStrings.GetString("OpenAs.Data")};
         this.openAsCodeDisplayNames = new string[] {FODStrings.GetString("OpenAs.Code")};
         this.openAsProjectDisplayNames = new string[] {FODStrings.GetString("OpenAs.Project")};

         this.allOpenAsDisplayNames = new string[] { FODStrings.GetString("OpenAs.Auto"),
                                                     FODStrings.GetString("OpenAs.Code"),
                                                     FODStrings.GetString("OpenAs.Data"),
                                                     FODStrings.GetString("OpenAs.Note"),
                                                     FODStrings.GetString("OpenAs.Project"),
                                                     FODStrings.GetString("OpenAs.Query"),
                                                     FODStrings.GetString("OpenAs.Text"),
                                                     FODStrings.GetString("OpenAs.Html"),
                                                     FODStrings.GetString("OpenAs.Pdf"),
                                                     FODStrings.GetString("OpenAs.RichText"),
                                                     FODStrings.GetString("OpenAs.Word"),
                                                     FODStrings.GetString("OpenAs.PowerPoint"),
                                                     FODStrings.GetString("OpenAs.Excel"),
                                                     FODStrings.GetString("OpenAs.Vbs") };

         this.openAsDataValues = new OpenAs[] { OpenAs.Data};
         this.openAsCodeValues = new OpenAs[] { OpenAs.Code};
         this.openAsProjectValues = new OpenAs[] { OpenAs.Project};

         // The Vbs display name pairs with OpenAs.VBScript. Apart from that, both arrays use the
         // same keys in the same order.
         this.allOpenAsValues = new OpenAs[] { OpenAs.Auto,
                                               OpenAs.Code,
                                               OpenAs.Data,
                                               OpenAs.Note,
                                               OpenAs.Project,
                                               OpenAs.Query,
                                               OpenAs.Text,
                                               OpenAs.Html,
                                               OpenAs.Pdf,
                                               OpenAs.RichText,
                                               OpenAs.Word,
                                               OpenAs.PowerPoint,
                                               OpenAs.Excel,
                                               OpenAs.VBScript
         };
      }

      #endregion private data

      #region public data
      /// <summary>
      /// These getters hand out the stored arrays themselves, not copies, so a caller writing into
      /// one changes what every later caller sees.
      /// </summary>
      public string[] AllOpenAsDisplayNames { get { return this.allOpenAsDisplayNames;} }
      public string[] OpenAsDataDisplayNames { get { return this.openAsDataDisplayNames;} }
      public string[] OpenAsProjectDisplayNames { get { return this.openAsProjectDisplayNames;} }
      public string[] OpenAsCodeDisplayNames { get { return this.openAsCodeDisplayNames;} }

      public OpenAs[] AllOpenAsValues { get { return this.allOpenAsValues; } }
      public OpenAs[] OpenAsDataValues { get { return this.openAsDataValues; } }
      public OpenAs[] OpenAsProjectValues { get { return this.openAsProjectValues; } }
      public OpenAs[] OpenAsCodeValues { get { return this.openAsCodeValues; } }

      /// <summary>
      /// Each string property calls ToString on its builder, producing a new string on every read.
      /// </summary>
      public string OpenDataFilters { get { return this.openDataFilters.ToString(); } }
      public string CodeFilters { get { return this.codeFilters.ToString(); } }
      public string ReportFilters { get { return this.reportFilters.ToString(); } }
      public string ProjectOpenFilters { get { return this.projectOpenFilters.ToString(); } }
      public string ProjectSaveFilters { get { return this.projectSaveFilters.ToString(); } }
      /// <summary>
      /// Rebuilt on every read: the All entry first, then the project open, code, report, open-data
      /// and miscellaneous lists, each joined by "|".
      /// </summary>
      public string AllFilters
      {
         get
         {
            StringBuilder filters = new StringBuilder();
            // Both Append of a builder and "|" + builder take the builder's current text.
            filters.Append(this.allFilters);
            filters.Append("|" + this.projectOpenFilters);
            filters.Append("|" + this.codeFilters);
            filters.Append("|" + this.reportFilters);
            filters.Append("|" + this.openDataFilters);
            filters.Append("|" + this.miscellaneousFilters);
            return filters.ToString();
         }
      }

      /// <summary>
      /// Picks the save list from the ElementType of the element, or of its referenced element when
      /// it is a shortcut. For example, a Log element gets Text|Log. A Code element that is a
      /// SubmitableElement with task type Script gets the source list, while any other Code element
      /// gets the All entry.
      /// </summary>
      public string GetSaveAsFilters(Element element)
      {
         if (element == null) throw new ArgumentNullException("element");

         Element actualElem = element;
         // Only one level of shortcut is unwrapped before the switch.
         if (actualElem is ShortCutToElement) actualElem = ((ShortCutToElement)actualElem).ReferenceElement;

         switch (actualElem.Type)
         {
            case ElementType.Code:
               // Code elements that are not SubmitableElement, or whose task type is not Script,
               // leave the switch by break and get filterAll.
               if (actualElem is SubmitableElement)
               {
                  TaskType taskType = ((SubmitableElement)actualElem).TypeOfTask;
                  if (taskType == TaskType.Script) return this.saveAsCodeFilters.ToString();
               }
               break;
            case ElementType.ListingResult:
               return this.saveAsTextResultFilters.ToString();
            case ElementType.Log:
               return this.saveAsLogFilters.ToString();
            case ElementType.Note:
               return this.saveAsNoteFilters.ToString();
            case ElementType.Data:
            // All four table-like types share the save-as data list.
            case ElementType.View:
            case ElementType.Table:
            case ElementType.Facility:
               return this.saveAsDataFilters.ToString();
            case ElementType.TableResult:
               // The result kind decides the list here. Text results reuse the listing list, and
               // any kind not named breaks out to the All fallback.
               ODSResult tableResult = actualElem as ODSResult;
               switch (tableResult.ResultType)
               {
                  case ODSResult.ODSResultTypes.Html:
                     return this.saveAsHtmlResultFilters.ToString();
                  case ODSResult.ODSResultTypes.Text:
                     return this.saveAsTextResultFilters.ToString();
                  case ODSResult.ODSResultTypes.Pdf:
                     return this.saveAsPdfResultFilters.ToString();
                  case ODSResult.ODSResultTypes.Rtf:
                     return this.saveAsRtfResultFilters.ToString();
                  case ODSResult.ODSResultTypes.SrxOutput:
                     return this.saveAsReportResultFilters.ToString();
               }
               break;
            // HtmlResult gets HTML then HTM, the same list as an Html table result.
            case ElementType.HtmlResult:
               return this.saveAsHtmlResultFilters.ToString();
            case ElementType.ReportResult:
            case ElementType.Report:
               return this.saveAsReportResultFilters.ToString();
            case ElementType.StoredProcess:
               return this.saveAsTextFilters.ToString();
         }

         // Also default for DataFileResult.
         return this.filterAll;
      }

      /// <summary>
      /// Builds a fresh data save list on each call with a new ResourceManager, without using
      /// saveAsDataFilters. With true, the two leading entries come first, followed by "|", which
      /// matches the stored save-as data list. With false, the list starts straight at the first
      /// common entry with no leading separator.
      /// </summary>
      public string GetDataSaveAsFilters(bool includeGarretraFormats)
      {
         StringBuilder dataSaveAsFilter = new StringBuilder();

         ResourceManager fodStrings = new ResourceManager("FODStrings", Assembly.GetExecutingAssembly());

         if (includeGarretraFormats)
         {
            dataSaveAsFilter.Append(fodStrings.GetString("Filter.SASV7L"));
            dataSaveAsFilter.Append("|" + fodStrings.GetString("Filter.SASV6"));
            // This separator is added only in the true branch, so the common part below always
            // starts without one.
            dataSaveAsFilter.Append("|");
         }

         dataSaveAsFilter.Append( fodStrings.GetString("Filter.MSExcel"));
         dataSaveAsFilter.Append("|" + fodStrings.GetString("Filter.MSAccess"));
         dataSaveAsFilter.Append("|" + fodStrings.GetString("Filter.dBASE"));
         dataSaveAsFilter.Append("|" + fodStrings.GetString("Filter.Lotus4"));
         dataSaveAsFilter.Append("|" + fodStrings.GetString("Filter.Lotus3"));
         dataSaveAsFilter.Append("|" + fodStrings.GetString("Filter.Lotus1"));
         dataSaveAsFilter.Append("|" + fodStrings.GetString("Filter.Paradox"));
         dataSaveAsFilter.Append("|" + fodStrings.GetString("Filter.TextCSV"));
         dataSaveAsFilter.Append("|" + fodStrings.GetString("Filter.Text"));
         dataSaveAsFilter.Append("|" + fodStrings.GetString("Filter.TextTAB"));
         dataSaveAsFilter.Append("|" + fodStrings.GetString("Filter.TextSpace"));
         dataSaveAsFilter.Append("|" + fodStrings.GetString("Filter.HTMOnly"));
         dataSaveAsFilter.Append("|" + fodStrings.GetString("Filter.HTMLOnly"));

         return dataSaveAsFilter.ToString();
      }
      #endregion public data
   } /// end of class FODFilters
} /// end of namespace GARRETRA.EG.JalraLin
