/*
 * Each test gets its own temporary folder, which the constructor creates and Dispose deletes with
 * its contents. FakeExport stands in for an exportable item: it writes a marker text to the chosen
 * path or throws the Failure it was given. That lets the export test see both the written file and
 * the exception passed back to the caller. The other tests copy a CSV data set, round-trip
 * Settings through a SOAP formatter and check how a file-dialog filter string is parsed.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;
using GARRETRA.EG.DataAccess.DataModel;
using GARRETRA.EG.JalraLin.Forms;
using GARRETRA.EG.ProjectElements;
using GARRETRA.Shared;
using GARRETRA.Shared.FileSelectionDialogs.Utilities;
using Xunit;

namespace GARRETRA.EG.JalraLin.Tests.JalraLin
{
	/// <summary>
	/// The shell's helpers behind File > Export, Send To mail, copying a data set and the saved window settings.
	/// </summary>
	public class ShellJobsTests : IDisposable
	{
		private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "shell-" + Guid.NewGuid().ToString("N"));

		public ShellJobsTests()
		{
			Directory.CreateDirectory(m_Folder);
		}

		public void Dispose()
		{
			Directory.Delete(m_Folder, true);
		}

		private class FakeExport : IExportable
		{
			public Exception Failure;
			public string DefaultExtension { get { return "txt"; } }
			public string DefaultFileName { get { return "x.txt"; } }

			/// <summary>
			/// Throws before writing when Failure is set, so a failing export writes nothing.
			/// </summary>
			public void Export(SaveAsPath path)
			{
				if (Failure != null)
					throw Failure;
				File.WriteAllText(path.fileInfo.FullName, "done");
			}
		}

		[Fact]
		public void BackgroundExportWritesBeforeReturningAndRethrowsItsFailure()
		{
			string file = Path.Combine(m_Folder, "x.txt");
			// ExportInBackground returns only after the export has run, so the file can be read at
			// once. A failure inside the export reaches the caller with the same exception type
			// and message.
			new ExportThreadManager("x", new FakeExport(), new SaveAsPath(new FileInfo(file))).ExportInBackground();
			Assert.Equal("done", File.ReadAllText(file));

			FakeExport failing = new FakeExport { Failure = new InvalidOperationException("busy") };
			InvalidOperationException ex = Assert.Throws<InvalidOperationException>(
				() => new ExportThreadManager("x", failing, new SaveAsPath(new FileInfo(file))).ExportInBackground());
			Assert.Equal("busy", ex.Message);
		}

		[Fact]
		public void DataSetCopyWritesTheSourceDataAtTheDestination()
		{
			string source = Path.Combine(m_Folder, "class.csv");
			File.WriteAllText(source, "Name,Age\nAl,14\n");
			string target = Path.Combine(m_Folder, "copies", "class2.csv");
			// The first argument is null. The target lies in a copies folder that does not exist
			// yet, so the copy must create it; Copy returns the target path.
			DatasetCopyHelperThreadManager copy = new DatasetCopyHelperThreadManager(null,
				new DataSourceManager(new DNADecoder(source)), new DNADecoder(target));

			Assert.Equal(target, copy.Copy());
			Assert.Equal(new[] { "Name,Age", "Al,14" }, File.ReadAllLines(target));
		}

		[Fact]
		public void WindowSettingsSurviveTheSoapFileTheyAreKeptIn()
		{
			Settings settings = new Settings();
			settings.MainFormWindowState = FormWindowState.Maximized;
			settings.WindowTileOrientation = WindowTileOrientation.Stacked;
			settings.InitialExportAllCodeFolderDna = new DNADecoder(m_Folder).ToString();
			settings.DockedViewsShown = new[] { true, false, true };
			// The SOAP formatter is loaded by its type name and built with Activator; the true
			// argument makes Type.GetType throw when the type cannot be found.
			IFormatter soap = (IFormatter)Activator.CreateInstance(Type.GetType(
				"System.Runtime.Serialization.Formatters.Soap.SoapFormatter, System.Runtime.Serialization.Formatters.Soap, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", true));
			MemoryStream stream = new MemoryStream();
			soap.Serialize(stream, settings);
			stream.Position = 0;

			Settings read = (Settings)soap.Deserialize(stream);
			Assert.Equal(FormWindowState.Maximized, read.MainFormWindowState);
			Assert.Equal(WindowTileOrientation.Stacked, read.WindowTileOrientation);
			Assert.Equal(settings.InitialExportAllCodeFolderDna, read.InitialExportAllCodeFolderDna);
			Assert.Equal(new[] { true, false, true }, read.DockedViewsShown);
			// A fresh Settings defaults to the Single tile orientation.
			Assert.Equal(WindowTileOrientation.Single, new Settings().WindowTileOrientation);
		}

		[Fact]
		public void FormatChoiceGivesTheFilterPositionAndExtension()
		{
			using (SelectFormatDialog dialog = new SelectFormatDialog())
			{
				dialog.Filter = "Data (*.csv)|*.csv|Text (*.txt;*.dat)|*.txt;*.dat|All files|*.*";
				// The index is zero-based: the first label and pattern pair is selected, and its
				// first pattern gives the extension. A filter with an odd number of parts leaves
				// its last label without a pattern and is rejected.
				Assert.Equal(0, dialog.SelectedFilterIndex);
				Assert.Equal(".csv", dialog.SelectedExtension);
				Assert.Throws<ArgumentException>(() => dialog.Filter = "Data|*.csv|Text");
			}
		}
	}
}
