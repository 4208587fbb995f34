using System;
using System.IO;
using System.Threading;
using log4net;
using GARRETRA.EG.DataAccess.DataModel;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.Utilities;
using GARRETRA.Shared;

namespace GARRETRA.EG.JalraLin
{
	/// <summary>
	/// Copies a data set onto a library member (or data file) on a worker thread. When the copy ends, back on
	/// the thread that started it, the project's data elements that show the destination are refreshed, or
	/// the error is shown.
	/// </summary>
	internal class DatasetCopyHelperThreadManager
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(DatasetCopyHelperThreadManager));

		private readonly ProjectCollection m_Project;
		private readonly DataSourceManager m_Source;
		private readonly DNADecoder m_Destination;

		/// <summary>Prepares copying the source data to the destination for the project.</summary>
		public DatasetCopyHelperThreadManager(ProjectCollection project, DataSourceManager source, DNADecoder destination)
		{
			if (source == null)
				throw new ArgumentNullException("source");
			if (destination == null)
				throw new ArgumentNullException("destination");
			m_Project = project;
			m_Source = source;
			m_Destination = destination;
		}

		/// <summary>Starts the copy on a worker thread and returns.</summary>
		public void CopyInBackground()
		{
			SynchronizationContext context = SynchronizationContext.Current;
			Thread worker = new Thread(delegate()
			{
				Exception error = null;
				try
				{
					Copy();
				}
				catch (Exception ex)
				{
					_logger.Error("Copy to " + m_Destination.DisplayName + " failed", ex);
					error = ex;
				}
				if (context != null)
					context.Post(delegate { Finish(error); }, null);
				else
					Finish(error);
			});
			worker.IsBackground = true;
			worker.Name = "Data set copy";
			worker.Start();
		}

		/// <summary>Writes the source data into the destination's data file (creating its folder) and returns that file.</summary>
		internal string Copy()
		{
			string target = new DataSourceManager(m_Destination).FilePath;
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			m_Source.Export(target);
			return target;
		}

		/// <summary>Refreshes the views of the data now at the destination, or shows why the copy failed.</summary>
		internal void Finish(Exception error)
		{
			if (error != null)
			{
				EGMessageBox.Show(string.Format(SR.GetString("CouldNotCopyDataError"), error.Message));
				return;
			}
			if (m_Project == null)
				return;
			string server = m_Destination.GetProperty(DNADecoder.eProperties.server);
			string library = m_Destination.GetProperty(DNADecoder.eProperties.library);
			foreach (Element element in m_Project.GetAllElementsOfType(ElementType.Data))
			{
				Data data = element as Data;
				if (data != null && data.IsAt(server, library, m_Destination.Name))
					m_Project.FireUpdateElementView(data);
			}
		}
	}
}
