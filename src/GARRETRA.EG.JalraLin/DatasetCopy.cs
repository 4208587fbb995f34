/*
 * Copies a data set from a source location to a destination, both given as encoded path strings.
 * Project, SourceDNA and DestDNA must all be set before Copy runs, because Copy reads all three;
 * SourceDNA also builds the DataSourceManager that TableName and Copy rely on. Copy rejects local
 * file sources, works out the destination library and member, and asks the project to close output
 * data at that location. It then assigns the source library if needed and hands the work to a
 * background thread manager. Failures are logged and shown to the user rather than rethrown.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.IO;
using log4net;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.Utilities;
using GARRETRA.EG.SDS.Model;
using GARRETRA.Shared.FileSelectionDialogs.Utilities;
using GARRETRA.EG.DataAccess.DataModel;
using GARRETRA.Shared;

namespace GARRETRA.EG.JalraLin
{
    public class DatasetCopy : IDatasetCopy
    {
        #region variable declarations
        /// <summary>
        /// Returns the project from the UI
        /// </summary>
        private ProjectCollection _project;
        private static readonly ILog _logger = LogManager.GetLogger(typeof(DatasetCopy));
        /// <summary>
        /// Built only by the SourceDNA setter; TableName and Copy dereference it.
        /// </summary>
        private DataSourceManager m_DM;
        private GARRETRA.Shared.DNADecoder m_srcDecoder;
        private GARRETRA.Shared.DNADecoder m_DestDecoder;
        #endregion variable declarations

        #region public properties
        /// <summary>
        /// ProjectCollection property
        /// </summary>
        public ProjectCollection Project
        {
            set { _project = value; }
        }

        /// <summary>
        /// SourceDna - in C# client uses the DndDecoder to parse it into parts
        /// </summary>
        public string SourceDNA
        {
            set
            { 
                try
                {
                    // A value that cannot be parsed is logged and rethrown as ArgumentException,
                    // with the original error kept as the inner exception.
                    m_srcDecoder = new DNADecoder(value);
                    m_DM = new DataSourceManager(m_srcDecoder);
                }
                catch (Exception e)
                {
                    _logger.Error("Invalid DNA", e);
                    throw new ArgumentException("Invalid DNA", e);
                }
            }
        }

        /// <summary>
        /// DestDNA - used by the client to build a table name path
        /// </summary>
        public string DestDNA
        {
            set
            {
                // Unlike SourceDNA, a parse error here is neither logged nor wrapped.
                m_DestDecoder = new DNADecoder(value);
            }
        }

        public string TableName
        {
            get { return m_DM.TableName; }
        }

        public bool IsData
        {
            get 
            {
                return DataSourceManager.IsADataFile(m_srcDecoder);
            }
        }
        #endregion public properties

        #region public methods
        public void Copy()
        {
            try
            {
                // Copying from the local file system is refused with a warning, and nothing else
                // happens.
                if (m_srcDecoder.Type == DNADecoder.eTypes.filename)
                {
                    _logger.Error("Copy from local file system to server is not allowed.");
                    EGMessageBox.Show(
                        SR.GetString("CouldNotCopyDataError_FromLocal"),
                        SR.GetString("AppName"),
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    // A table destination keeps the source name as the member and uses the
                    // destination name as the library. Example: source SALES onto table
                    // destination WORK gives WORK.SALES. Any other destination supplies both:
                    // destination SALES2 with library property WORK gives WORK.SALES2.
                    string member = m_DestDecoder.Type == DNADecoder.eTypes.table ? m_srcDecoder.Name : m_DestDecoder.Name;
                    string library = m_DestDecoder.Type == DNADecoder.eTypes.table ? m_DestDecoder.Name : m_DestDecoder.GetProperty(DNADecoder.eProperties.library);
                    
                    // The member is passed as both the name and the label argument.
                    GARRETRA.Shared.AddIns.ISASTaskDataDescriptor dataDescriptor =
                        GARRETRA.Shared.AddIns.GARRETRATaskDataDescriptor
                        .CreateLibraryNameDataDescriptor(
                        m_DestDecoder.GetProperty(DNADecoder.eProperties.server),
                        library,
                        member,
                        member);

                    // The copy runs only when this call returns true; otherwise Copy ends
                    // silently.
                    if (_project.CloseOutputDataAtThisLocation(dataDescriptor))
                    {
                        Library sourceLibrary = m_srcDecoder.CreateParentObject() as Library;
                        if (sourceLibrary != null)
                        {
                            // The source's parent library is assigned first if it is not already.
                            if (!sourceLibrary.IsAssigned)
                            {
                                sourceLibrary.Assign();
                            }
                        }
                        Base destination = m_DestDecoder.CreateObject() as Base;

                        // The final target combines the destination object with the source table
                        // name and is then re-encoded through DecoderFactory.
                        SaveAsPath saveAsPath = new SaveAsPath(destination, m_DM.TableName);

                        DNADecoder actualDestination = GARRETRA.EG.ProjectElements.Services.DecoderFactory.Create(saveAsPath);

                        DatasetCopyHelperThreadManager helper = new DatasetCopyHelperThreadManager(_project, m_DM, actualDestination);
                        // The copy itself is started here on a background thread manager.
                        helper.CopyInBackground();
                    }
                }
            }
            catch (DataExportWarningException wex)
            {
                // Warnings are shown with their own message; other errors are reported with the
                // source and destination names.
                _logger.Warn("Warning from copy dataset", wex);
                EGMessageBox.Show(wex.Message);
            }
            catch (Exception e)
            {
                _logger.Error(string.Format("Could not copy {0} to {1}", m_srcDecoder.Name, m_DestDecoder.Name), e);
                EGMessageBox.Show(string.Format(SR.GetString("CouldNotCopyDataError"), e.Message));
            }
        }
        #endregion public methods
    }
}
