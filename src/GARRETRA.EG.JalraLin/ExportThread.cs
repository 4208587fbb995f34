using System;
using System.Windows.Forms;
using log4net;
using GARRETRA.EG.ProjectElements;
using GARRETRA.Shared;
using GARRETRA.Shared.FileSelectionDialogs.Utilities;
using GARRETRA.SharedUI;

namespace GARRETRA.EG.JalraLin
{
	/// <summary>
	/// The body of the thread that exports an element (File > Export): writes the content, then, on the
	/// main window's thread, closes the wait box, clears the status message and reports a failure.
	/// </summary>
	internal class ExportThread
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(ExportThread));

		private readonly MainForm m_Form;
		private readonly IExportable m_Exportable;
		private readonly SaveAsPath m_Path;
		private readonly PleaseWait m_Wait;

		/// <summary>Prepares the export of the content to the path, for the main window showing the wait box.</summary>
		public ExportThread(MainForm form, IExportable exportable, SaveAsPath path, PleaseWait wait)
		{
			m_Form = form;
			m_Exportable = exportable;
			m_Path = path;
			m_Wait = wait;
		}

		/// <summary>Runs the export (on the calling thread) and hands its end back to the main window.</summary>
		public void StartExport()
		{
			Exception error = null;
			try
			{
				m_Exportable.Export(m_Path);
			}
			catch (Exception ex)
			{
				_logger.Error("Export failed", ex);
				error = ex;
			}
			if (m_Form.IsDisposed)
				return;
			m_Form.BeginInvoke((MethodInvoker)delegate
			{
				m_Form.MarshaledExportDone(m_Wait);
				if (error != null)
				{
					App.ShowErrorMessage(m_Form, SR.GetString("FileSaveError") + "\r\n" + UtilityFunctions.ExtractGARRETRAMessage(error.Message));
				}
			});
		}
	}
}
