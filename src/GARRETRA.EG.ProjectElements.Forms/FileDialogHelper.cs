using System;

namespace GARRETRA.EG.ProjectElements.Forms
{
	public static class FileDialogHelper
	{
	}
}
