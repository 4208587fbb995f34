using System;
using System.IO;
using GARRETRA.EG.ProjectElements;

namespace GARRETRA.EG.ProjectElementViews
{
	/// <summary>
	/// Shows an office document (an RTF result or file, a program or tool file): its text when it is
	/// text or RTF, otherwise what the file is, to be opened with its own program (Send To).
	/// </summary>
	public class OfficeDocView : RtfView
	{
		/// <summary>
		/// Creates the view of an office document.
		/// </summary>
		public OfficeDocView(Element element)
			: base(element)
		{
		}

		/// <summary>
		/// Reads the document again.
		/// </summary>
		protected override void UpdateView()
		{
			string path = ElementFilePath;
			if (path == null || !IsBinary(path))
			{
				base.UpdateView();
				return;
			}
			FileInfo file = new FileInfo(path);
			ShowContent(string.Format("{0}\n\nFile: {1}\nSize: {2:N0} bytes\nChanged: {3}\n\nThis document can only be shown by its own program: use Send To > Default Viewer.",
				Element.Label, file.FullName, file.Length, file.LastWriteTime), false);
		}

		/// <summary>
		/// True when the start of the file holds a NUL byte (the file is not text).
		/// </summary>
		internal static bool IsBinary(string path)
		{
			byte[] head = new byte[8192];
			int read;
			using (FileStream stream = File.OpenRead(path))
			{
				read = stream.Read(head, 0, head.Length);
			}
			return Array.IndexOf(head, (byte)0, 0, read) >= 0;
		}
	}
}
