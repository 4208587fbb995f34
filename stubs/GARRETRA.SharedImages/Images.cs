// Stand-in for the maker's GARRETRA.SharedImages library: Images, the program's icons and bitmaps by id. The art is not
// part of this repository, so every image is a blank (transparent) placeholder of the asked size.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace GARRETRA.SharedImages
{
	/// <summary>
	/// Icons and bitmaps by <see cref="IMAGEID"/> and size; each is a blank placeholder of the asked size.
	/// </summary>
	public static class Images
	{
		/// <summary>The size of small (menu and toolbar) images.</summary>
		public const int SMALLIMAGESIZE = 16;

		private static readonly Dictionary<Size, Icon> s_Icons = new Dictionary<Size, Icon>();

		/// <summary>
		/// The images the program names. <see cref="EGImages.IMAGEID"/> values, cast to this type, name the program's own images.
		/// </summary>
		public enum IMAGEID
		{
			ALLREPORT, AREACHART, BARCHART, BOOKMARK, BUSINESSOBJECTS, CODE,
			CODERUN, CODESTOP, CODE_OPEN, COMMAND_DOCUMENTBUILDER, COMMAND_MACROS, COMMAND_OPTIONS_DIALOG,
			COMMAND_STYLEDLG, CONDITIONALHIGHLIGHTS, COPY, CUT, DATA, DATA_APPEND,
			DATA_FILTER, DATA_OPEN, DATA_QUERY_ADVANCED, E3D_TILING_SIDEBYSIDE, E3D_TILING_SINGLE, E3D_TILING_STACKED,
			EDIT_DELETE, EGEXPLORERDIALOG, EXCHANGE, EmailAsStep, Excel, ExportAsStep,
			FILE_NEW, FILE_OPEN, FILE_PRINT, FILTER, FileServerMDIIcon16, GARRETRADataBase_16,
			GARRETRA_16X16_DATA, GARRETRA_16X16_EXPORT_ALL_CODE, GARRETRA_16X16_EXPORT_AS_STEP, GARRETRA_16X16_IMPORT, GARRETRA_16X16_NEW_FILE, GARRETRA_16X16_NOTE,
			GARRETRA_16X16_OPEN_DATA, GARRETRA_16X16_OPEN_EXCHANGE, GARRETRA_16X16_OPEN_FILE, GARRETRA_16X16_OPEN_INFOMAP, GARRETRA_16X16_OPEN_ODBC, GARRETRA_16X16_OPEN_OLAP,
			GARRETRA_16X16_OPEN_OLEDB, GARRETRA_16X16_OPEN_PROGRAM, GARRETRA_16X16_OPEN_PROJECT, GARRETRA_16X16_OPEN_REPORT, GARRETRA_16X16_OPEN_STORED_PROCESS, GARRETRA_16X16_ORDERED_LIST,
			GARRETRA_16X16_PAGE_SETUP, GARRETRA_16X16_PRINT, GARRETRA_16X16_PROCESS_FLOW, GARRETRA_16X16_PROGRAM, GARRETRA_16X16_PROJECT, GARRETRA_16X16_PROPERTIES,
			GARRETRA_16X16_PUBLISH_TO_WEB, GARRETRA_16X16_REPORT, GARRETRA_16X16_RUN, GARRETRA_16X16_SAVE, GARRETRA_16X16_SAVE_ALL, GARRETRA_16X16_STORED_PROCESS,
			GEOGRAPHICREPORT, GenericDataset_16, IMAGE_EG_NEWDATA, IMAGE_OPEN_16, IMAGE_OPEN_REMOTE_16, IMFOMAP,
			INFORMATION, INTELLIGENTCHART, Jmp, LINECHART, LIST, LISTOFREPORTS,
			MACROS, NAVIGATELEFT, NAVIGATERIGHT, NEWCODE, NOTE, ODBC_OPEN,
			OLAP_CUBE, OLEDB_OPEN, OPENEDREPORT, OPENFOLDER, OPENREPORTSANDVIEWEXPLORER, PASTE,
			PIECHART, PIVOT, PROCESS_FLOW, PROCESS_FLOW_NEW, PROGRAMFILES, PROJECT,
			PROJECTREORDER, PROJECT_16X16, PROJECT_IMAGE_INDEX, PROJECT_OPEN, PROJECT_SAVE, PowerPoint,
			REDO, REPORT, REPORTSNAPSHOT, REPORT_OPEN, Report, ReportSnapshot,
			SBS_H_24PX, SCATTERPLOTCHART, SERVER, SINGLE_H_24PX, STACKED_V_24PX, STATUS_IMAGE_INDEX,
			STOREDPROCESS, STOREDPROCESS_16x16MS, STOREDPROCESS_OPEN, Stop, StoredProcess, TASK,
			TEXT, UNDO, VIEWEDITOR, VIEWEXPLORER, VIEWINSIGHTREPORT, WINDOWTILE,
			WINDOW_TILE_HORZ, WINDOW_TILE_ONE, WINDOW_TILE_VERT, Word
		}

		/// <summary>The icon of that id and size (a blank placeholder; shared, do not dispose).</summary>
		public static Icon GetIcon(IMAGEID id, int width, int height)
		{
			Size size = new Size(Math.Max(1, width), Math.Max(1, height));
			lock (s_Icons)
			{
				Icon icon;
				if (!s_Icons.TryGetValue(size, out icon))
				{
					using (Bitmap bitmap = GetIconAsBitmap(id, size.Width, size.Height))
					{
						icon = Icon.FromHandle(bitmap.GetHicon());
					}
					s_Icons.Add(size, icon);
				}
				return icon;
			}
		}

		/// <summary>The icon of that id and size (a blank placeholder; shared, do not dispose).</summary>
		public static Icon GetIcon(IMAGEID id, Size size)
		{
			return GetIcon(id, size.Width, size.Height);
		}

		/// <summary>A new bitmap of the image of that id and size (a blank, transparent placeholder).</summary>
		public static Bitmap GetIconAsBitmap(IMAGEID id, int width, int height)
		{
			Bitmap bitmap = new Bitmap(Math.Max(1, width), Math.Max(1, height));
			bitmap.MakeTransparent();
			return bitmap;
		}
	}
}
