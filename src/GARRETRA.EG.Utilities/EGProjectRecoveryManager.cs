using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using log4net;
using GARRETRA.Shared;

namespace GARRETRA.EG.Utilities
{
	/// <summary>
	/// Keeps the index of the projects' recovery copies in the recovery folder. A copy is
	/// saved periodically while a project is open and deleted when the project is closed
	/// normally, so the copies found at the next start are offered for recovery.
	/// </summary>
	public class EGProjectRecoveryManager
	{
		/// <summary>Name of the index file in the recovery folder.</summary>
		public const string IndexFileName = "ProjectRecovery.xml";

		private const string DefaultProjectExtension = ".egp";
		private static readonly ILog _logger = LogManager.GetLogger(typeof(EGProjectRecoveryManager));
		private readonly List<EGProjectRecoveryInfo> m_Infos = new List<EGProjectRecoveryInfo>();
		private string m_RecoveryPath;

		/// <summary>
		/// Creates the manager of the recovery copies in the folder.
		/// </summary>
		public EGProjectRecoveryManager(string recoveryPath)
		{
			RecoveryPath = recoveryPath;
		}

		/// <summary>
		/// The recovery folder; setting it reads that folder's index.
		/// </summary>
		public string RecoveryPath
		{
			get { return m_RecoveryPath; }
			set
			{
				if (string.IsNullOrEmpty(value))
				{
					throw new ArgumentNullException("value");
				}
				m_RecoveryPath = value;
				LoadIndex();
			}
		}

		/// <summary>
		/// The recovery copies that were written and not deleted (of projects not closed normally).
		/// </summary>
		public IList<EGProjectRecoveryInfo> RecoverableProjects
		{
			get { return m_Infos.FindAll(delegate(EGProjectRecoveryInfo info) { return info.Exists; }); }
		}

		/// <summary>
		/// The recovery copy of the project (created when there is none yet), marked as saved now.
		/// </summary>
		/// <param name="decoder">where the project lives; null for a project never saved</param>
		/// <param name="applicationExiting">true when the copy is saved while the program ends</param>
		public EGProjectRecoveryInfo InfoForProject(DNADecoder decoder, bool applicationExiting)
		{
			string location = decoder == null ? string.Empty : decoder.ToString();
			EGProjectRecoveryInfo info = Find(location);
			if (info == null)
			{
				string extension = decoder == null ? string.Empty : Path.GetExtension(decoder.Name);
				string file = Path.Combine(m_RecoveryPath, Guid.NewGuid().ToString("N") + (extension.Length > 0 ? extension : DefaultProjectExtension));
				info = new EGProjectRecoveryInfo(location, NameOf(decoder), file);
				m_Infos.Add(info);
			}
			info.LastSaved = DateTime.Now;
			info.ApplicationExiting = applicationExiting;
			SaveIndex();
			return info;
		}

		/// <summary>
		/// Deletes the recovery copy and forgets it (the project was closed normally).
		/// </summary>
		public void DeleteInfo(EGProjectRecoveryInfo info)
		{
			if (info == null || !m_Infos.Remove(info))
			{
				return;
			}
			try
			{
				File.Delete(info.RecoveryFilePath);
			}
			catch (IOException ex)
			{
				_logger.Warn("Could not delete the recovery copy " + info.RecoveryFilePath, ex);
			}
			SaveIndex();
		}

		/// <summary>
		/// Moves the recovery copy of a project over to its new location (after Save As).
		/// </summary>
		public void ProjectRenamed(DNADecoder oldDecoder, DNADecoder newDecoder)
		{
			EGProjectRecoveryInfo info = Find(oldDecoder == null ? string.Empty : oldDecoder.ToString());
			if (info == null)
			{
				return;
			}
			EGProjectRecoveryInfo existing = Find(newDecoder == null ? string.Empty : newDecoder.ToString());
			if (existing != null && existing != info)
			{
				DeleteInfo(existing);
			}
			info.ProjectLocation = newDecoder == null ? string.Empty : newDecoder.ToString();
			info.ProjectName = NameOf(newDecoder);
			SaveIndex();
		}

		/// <summary>
		/// Offers each recovery copy left by an earlier run: Yes moves it to a file
		/// "&lt;project&gt; (recovered)" in the temporary folder, to be opened; No deletes it.
		/// </summary>
		/// <returns>the recovered project files to open</returns>
		public IList<DNADecoder> OfferRecovery(IWin32Window owner)
		{
			List<DNADecoder> recovered = new List<DNADecoder>();
			foreach (EGProjectRecoveryInfo info in RecoverableProjects)
			{
				string message = string.Format(CultureInfo.CurrentCulture,
					"The project {0} was not closed normally. A recovery copy saved on {1} exists.\n\nOpen the recovery copy? (No deletes it.)",
					info.ProjectName, info.LastSaved);
				if (EGMessageBox.Show(owner, message, "Project Recovery", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					string target = Path.Combine(SharedEnvironment.ApplicationTempFolder,
						Path.GetFileNameWithoutExtension(info.ProjectName) + " (recovered)" + Path.GetExtension(info.RecoveryFilePath));
					File.Copy(info.RecoveryFilePath, target, true);
					recovered.Add(new DNADecoder(target));
				}
				DeleteInfo(info);
			}
			return recovered;
		}

		private EGProjectRecoveryInfo Find(string location)
		{
			return m_Infos.Find(delegate(EGProjectRecoveryInfo info) { return info.ProjectLocation == location; });
		}

		private static string NameOf(DNADecoder decoder)
		{
			return decoder == null || string.IsNullOrEmpty(decoder.Name) ? "(new project)" : decoder.Name;
		}

		private string IndexPath
		{
			get { return Path.Combine(m_RecoveryPath, IndexFileName); }
		}

		private void LoadIndex()
		{
			m_Infos.Clear();
			if (!File.Exists(IndexPath))
			{
				return;
			}
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(IndexPath);
				foreach (XmlElement node in doc.DocumentElement.SelectNodes("Project"))
				{
					EGProjectRecoveryInfo info = new EGProjectRecoveryInfo(node.GetAttribute("location"), node.GetAttribute("name"), node.GetAttribute("file"));
					info.LastSaved = DateTime.Parse(node.GetAttribute("saved"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
					info.ApplicationExiting = node.GetAttribute("exiting") == "true";
					m_Infos.Add(info);
				}
			}
			catch (Exception ex)
			{
				_logger.Warn("Could not read the recovery index " + IndexPath, ex);
			}
		}

		private void SaveIndex()
		{
			try
			{
				Directory.CreateDirectory(m_RecoveryPath);
				XmlWriterSettings settings = new XmlWriterSettings();
				settings.Indent = true;
				using (XmlWriter writer = XmlWriter.Create(IndexPath, settings))
				{
					writer.WriteStartElement("ProjectRecovery");
					foreach (EGProjectRecoveryInfo info in m_Infos)
					{
						writer.WriteStartElement("Project");
						writer.WriteAttributeString("location", info.ProjectLocation);
						writer.WriteAttributeString("name", info.ProjectName);
						writer.WriteAttributeString("file", info.RecoveryFilePath);
						writer.WriteAttributeString("saved", info.LastSaved.ToString("o", CultureInfo.InvariantCulture));
						writer.WriteAttributeString("exiting", info.ApplicationExiting ? "true" : "false");
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
				}
			}
			catch (Exception ex)
			{
				_logger.Warn("Could not write the recovery index " + IndexPath, ex);
			}
		}
	}
}
