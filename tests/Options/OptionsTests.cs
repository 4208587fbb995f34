/*
 * Tests the options store with xUnit. Each test loads options from a file in its own temporary
 * folder, changes them directly or through the general options panel, and checks what is saved,
 * reloaded, reported through OptionEvent and rejected as out of range. Load also sets the shared
 * Instance, so every test starts with a Load call. That includes the last test, which expects
 * message-box answers to outlive a reload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using GARRETRA.EG.DataAccess.Credentials;
using GARRETRA.EG.Options;
using GARRETRA.EG.Options.Forms;
using GARRETRA.EG.Utilities;
using Xunit;

namespace GARRETRA.EG.JalraLin.Tests.Options
{
	public class OptionsTests : IDisposable
	{
		/// <summary>
		/// Folder named with a new GUID in "N" form (32 hex digits, no dashes). xUnit builds a new
		/// class instance for each test, so each test gets its own folder and never sees another
		/// test's options file.
		/// </summary>
		private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "options-" + Guid.NewGuid().ToString("N"));

		public OptionsTests()
		{
			Directory.CreateDirectory(m_Folder);
		}

		public void Dispose()
		{
			// The recursive delete removes the options file and anything else the test wrote. It
			// runs after each test, because xUnit disposes the test class instance.
			Directory.Delete(m_Folder, true);
		}

		private string OptionsFile
		{
			get { return Path.Combine(m_Folder, EGOptions.OptionsFileName); }
		}

		[Fact]
		public void SavedOptionsLoadBackAndBadEntriesKeepTheirDefaults()
		{
			// No file exists yet, so this first load is expected to give defaults, with
			// MaxMRUItems at 4.
			EGOptions options = EGOptions.Load(OptionsFile);
			Assert.Same(options, EGOptions.Instance);
			Assert.Equal(4, options.MaxMRUItems);

			options.MaxMRUItems = 9;
			options.ReplaceResults = ReplaceMode.Never;
			options.CredentialPersistMode = PersistMode.None;
			// The value holds quotes, a slash, a semicolon and a newline, so the round trip checks
			// that saving escapes the text and loading restores it exactly.
			options.OnServerConnectGARRETRACode = "libname a \"/tmp\";\n%let x=1;";
			options.ShowColAsLabels = true;
			options.Save();

			EGOptions loaded = EGOptions.Load(OptionsFile);
			Assert.Equal(9, loaded.MaxMRUItems);
			Assert.Equal(ReplaceMode.Never, loaded.ReplaceResults);
			Assert.Equal(PersistMode.None, loaded.CredentialPersistMode);
			Assert.Equal(options.OnServerConnectGARRETRACode, loaded.OnServerConnectGARRETRACode);
			Assert.True(loaded.ShowColAsLabels);

			// A hand-written file with an out-of-range count (500), an enum name that does not
			// exist and an option name that is unknown. Each bad entry is expected to keep its
			// default, while the valid ResultsSizeThreshold of 25 still loads.
			File.WriteAllText(OptionsFile, "<EGOptions><Option name=\"MaxMRUItems\">500</Option>"
				+ "<Option name=\"ReplaceResults\">Sometimes</Option><Option name=\"NoSuchOption\">1</Option>"
				+ "<Option name=\"ResultsSizeThreshold\">25</Option></EGOptions>");
			EGOptions damaged = EGOptions.Load(OptionsFile);
			Assert.Equal(4, damaged.MaxMRUItems);
			Assert.Equal(ReplaceMode.Ask, damaged.ReplaceResults);
			Assert.Equal(25, damaged.ResultsSizeThreshold);

			// Text that is not XML at all is expected to load as plain defaults, seen here as a
			// ProjectRecoveryInterval of 10.
			File.WriteAllText(OptionsFile, "not xml");
			Assert.Equal(10, EGOptions.Load(OptionsFile).ProjectRecoveryInterval);
		}

		[Fact]
		public void OnlyRealChangesRaiseTheirEventAndRangesAreEnforced()
		{
			EGOptions options = EGOptions.Load(OptionsFile);
			List<OptionEventType> events = new List<OptionEventType>();
			options.OptionEvent += delegate(object sender, OptionEventArgs e) { events.Add(e.EventType); };

			// Each assignment sets the value already in place (4 from the defaults, the path read
			// and written back, and Clear), so no event may be raised.
			options.MaxMRUItems = 4;
			options.ProjectRecoveryPath = options.ProjectRecoveryPath;
			options.TransferMode = FileTransferModes.Clear;
			Assert.Empty(events);

			options.MaxMRUItems = 5;
			options.TransferMode = FileTransferModes.LowLevelProtocol;
			options.ProjectRecoveryPath = m_Folder;
			options.AutoDisplayData = false;
			// Setting AutoDisplayData adds nothing to the expected list. The list holds three
			// events, in the order the values were assigned.
			Assert.Equal(new[] { OptionEventType.MaxMruItemsChanged, OptionEventType.TransferModeChanged, OptionEventType.ProjectRecoveryPathChanged }, events.ToArray());

			// Zero is rejected for both settings. The next check shows that a rejected set leaves
			// the earlier value 5 in place.
			Assert.Throws<ArgumentOutOfRangeException>(() => options.MaxMRUItems = 0);
			Assert.Throws<ArgumentOutOfRangeException>(() => options.ProjectRecoveryInterval = 0);
			Assert.Equal(5, options.MaxMRUItems);
		}

		[Fact]
		public void GeneralPanelWritesTheEditedValuesBack()
		{
			EGOptions options = EGOptions.Load(OptionsFile);
			List<OptionEventType> events = new List<OptionEventType>();
			options.OptionEvent += delegate(object sender, OptionEventArgs e) { events.Add(e.EventType); };
			// The panel's controls are edited first. The check of 4 shows that options stay
			// untouched until Apply writes the edited values back.
			using (OptionsGeneralPanel panel = new OptionsGeneralPanel(options))
			{
				((NumericUpDown)panel.EditorOf("MaxMRUItems")).Value = 12;
				((CheckBox)panel.EditorOf("ProjectRecoveryEnabled")).Checked = false;
				((ComboBox)panel.EditorOf("ReplaceResults")).SelectedItem = ReplaceMode.Always;
				Assert.Equal(4, options.MaxMRUItems);

				panel.Apply();
			}
			Assert.Equal(12, options.MaxMRUItems);
			Assert.False(options.ProjectRecoveryEnabled);
			Assert.Equal(ReplaceMode.Always, options.ReplaceResults);
			// ReplaceResults becomes Always but raises no event, so only the two other changes
			// appear in the expected list.
			Assert.Equal(new[] { OptionEventType.MaxMruItemsChanged, OptionEventType.ProjectRecoveryEnabledChanged }, events.ToArray());
		}

		[Fact]
		public void DoNotShowAgainRemembersAnswersExceptCancelAcrossLoads()
		{
			// Options are loaded before answers are remembered and again afterwards, to show that
			// a kept answer survives the reload.
			EGOptions.Load(OptionsFile);
			// An answer passed with false, and a Cancel answer even with true, are both expected
			// to be forgotten. Only No passed with true is kept.
			EGMessageBox.Remember("Unchecked", DialogResult.Yes, false);
			EGMessageBox.Remember("Cancelled", DialogResult.Cancel, true);
			EGMessageBox.Remember("Kept", DialogResult.No, true);
			Assert.Null(EGMessageBox.RememberedAnswer("Unchecked"));
			Assert.Null(EGMessageBox.RememberedAnswer("Cancelled"));

			EGOptions.Load(OptionsFile);
			Assert.Equal(DialogResult.No, EGMessageBox.RememberedAnswer("Kept"));
			// With an answer remembered, DoNotShowAgain is expected to return that answer, No, for
			// the given key.
			Assert.Equal(DialogResult.No, EGMessageBox.DoNotShowAgain("Kept", null, "text", "caption", MessageBoxButtons.YesNo, MessageBoxIcon.Question));
		}
	}
}
