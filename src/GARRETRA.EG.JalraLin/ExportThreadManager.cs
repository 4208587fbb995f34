using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using log4net;
using GARRETRA.EG.ProjectElements;
using GARRETRA.Shared.FileSelectionDialogs.Utilities;

namespace GARRETRA.EG.JalraLin
{
	/// <summary>
	/// Exports an element's content to a file on a worker thread while the window keeps painting, and
	/// returns once the file is written (the caller then attaches it to a mail). A failure of the
	/// export is thrown again on the calling thread.
	/// </summary>
	internal class ExportThreadManager
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(ExportThreadManager));

		private readonly string m_Label;
		private readonly IExportable m_Exportable;
		private readonly SaveAsPath m_Path;

		/// <summary>Prepares exporting the content (of the element labelled label) to the path.</summary>
		public ExportThreadManager(string label, IExportable exportable, SaveAsPath path)
		{
			if (exportable == null)
				throw new ArgumentNullException("exportable");
			m_Label = label;
			m_Exportable = exportable;
			m_Path = path;
		}

		/// <summary>Runs the export on a worker thread, processing window messages until it ends.</summary>
		public void ExportInBackground()
		{
			Exception error = null;
			Thread worker = new Thread(delegate()
			{
				try
				{
					m_Exportable.Export(m_Path);
				}
				catch (Exception ex)
				{
					error = ex;
				}
			});
			worker.IsBackground = true;
			worker.Name = "Export " + m_Label;
			worker.Start();
			while (!worker.Join(50))
			{
				Application.DoEvents();
			}
			if (error != null)
			{
				_logger.Error("Export of " + m_Label + " failed", error);
				ExceptionDispatchInfo.Capture(error).Throw();
			}
		}
	}
}
