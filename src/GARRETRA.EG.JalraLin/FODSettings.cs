/*
 * Holds the choices for one file open operation: the filter string, open-as display names and
 * values, a filter index, flags for registered projects and multi-select, and the way of opening.
 * All properties are plain read-write wrappers over these fields.
 */
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.JalraLin.Forms;

namespace GARRETRA.EG.JalraLin
{
   public class FODSettings
   {
      public FODSettings(string filter, string[] openAsNames, OpenAs[] openAsValues, int filterIndex, bool showRegisteredProjects, bool multiSelect, GARRETRA.EG.JalraLin.Forms.OpenOrImportDataDialog.WayOfOpening wayOfOpening)
      {
         this.filter = filter;
         // Both arrays are stored by reference, not copied, so later changes to the caller's
         // arrays show through the properties.
         this.openAsDisplayNames = openAsNames;
         this.openAsValues = openAsValues;
         this.filterIndex = filterIndex;
         this.showRegisteredProjects = showRegisteredProjects;
         this.multiSelect = multiSelect;
         this.wayOfOpening = wayOfOpening;
      }

      private string filter;
      private string[] openAsDisplayNames;
      private OpenAs[] openAsValues;
      private int filterIndex;
      private bool showRegisteredProjects;
      private bool multiSelect;
      /// <summary>
      /// Open is the initial value, but the constructor, the only one shown, always replaces it
      /// with its argument.
      /// </summary>
      private GARRETRA.EG.JalraLin.Forms.OpenOrImportDataDialog.WayOfOpening wayOfOpening = GARRETRA.EG.JalraLin.Forms.OpenOrImportDataDialog.WayOfOpening.Open;

      public string Filter { get { return filter; } set { this.filter = value; } }
      public string[] OpenAsDisplayNames { get { return openAsDisplayNames; } set { this.openAsDisplayNames = value; } }
      public OpenAs[] OpenAsValues { get { return openAsValues; } set { this.openAsValues = value; } }
      public int FilterIndex { get { return filterIndex; } set { this.filterIndex = value; } }
      public bool ShowRegisteredProjects { get { return showRegisteredProjects; } set { this.showRegisteredProjects = value; } }
      public bool MultiSelect { get { return multiSelect; } set { this.multiSelect = value; } }
      public GARRETRA.EG.JalraLin.Forms.OpenOrImportDataDialog.WayOfOpening WayOfOpening { get { return wayOfOpening; } set { this.wayOfOpening = value; } }
   }
}
