// Stand-in for the maker's GARRETRA.SharedImages library: EGImages, the ids of the program's own images
// (cast to Images.IMAGEID to get them from Images).
using System;

namespace GARRETRA.SharedImages
{
	/// <summary>
	/// The ids of the program's own images; <c>(Images.IMAGEID)EGImages.IMAGEID.X</c> gets them from <see cref="Images"/>.
	/// </summary>
	public static class EGImages
	{
		/// <summary>
		/// The program's own image ids; they start at 10000 so that they never equal an <see cref="Images.IMAGEID"/> value.
		/// </summary>
		public enum IMAGEID
		{
			FILECOPY = 10000,
			FILECUT, FILEDELETE, FILEFIND, FILEPASTE, FILEREDO, FILEREPLACE,
			FILEUNDO, NODEFIELDS, NODEFIELDSFROZEN, NODEFIELDSHIDE, NODEFIELDSINSERT, NODEFIELDSSHOW,
			NODEFIELDSWIDTH, NODELOG, NODEMACROVARIABLE, NODEOFFICEDOCUMENTSTEP, NODEPROCESSTREE, NODEPROJECTTASKSTATUS,
			NODERECORDS, NODERECORDSADD, NODERECORDSFROZEN, NODERECORDSHEIGHT, NODERECORDSHIDE, NODERECORDSINSERT,
			NODERECORDSSHOW, NODETASKS, PROCESSPROCESSFLOW, SEROVERLAY, TASKJMPSCRIPT, TASKMICROSOFTEXCEL,
			TASKMICROSOFTPOWERPOINT, TASKMICROSOFTWORD, VIEWPROJECT
		}
	}
}
