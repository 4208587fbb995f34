// Stand-in for the maker's GARRETRA.Shared.AddIns library: TaskIcons, the icons of the installed tasks.
using System;
using System.Drawing;
using GARRETRA.SharedImages;

namespace GARRETRA.Shared.AddIns.Consumers
{
	/// <summary>
	/// The icons of tasks by CLSID; a task without its own icon (here: every task) gets the generic task icon.
	/// </summary>
	public class TaskIcons
	{
		/// <summary>Creates the icon source for the tasks of <paramref name="registry"/>.</summary>
		public TaskIcons(AddInRegistry registry)
		{
		}

		/// <summary>The 16x16 icon of the task of that CLSID.</summary>
		public Icon GetIcon(string clsid)
		{
			return Images.GetIcon(Images.IMAGEID.TASK, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
		}
	}
}
