/*
 * Scans the program's source tree for string literals passed to resource readers and checks each
 * key against the resource set its reader uses. FindSrc walks up from the test output folder,
 * KeysReadBy collects the literal first arguments of matching calls, and AssertAllKeysPresent
 * looks each key up in the invariant culture. A second test formats some texts with the arguments
 * their callers pass.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Text.RegularExpressions;
using Xunit;

namespace GARRETRA.EG.JalraLin.Tests.JalraLin
{
	/// <summary>
	/// Every text the code reads by key (SR.GetString, _MenuText, resMessages) is in its embedded resource,
	/// under the name its reader asks for; format texts take the arguments their callers pass.
	/// </summary>
	public class ResourceTests
	{
		private static readonly string s_Src = FindSrc();

		private static string FindSrc()
		{
			DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
			// Stops at the first ancestor that holds src/JalraLin.csproj. If there is none, dir
			// ends up null and dir.FullName throws while the static field initializes.
			while (dir != null && !File.Exists(Path.Combine(dir.FullName, "src", "JalraLin.csproj")))
				dir = dir.Parent;
			return Path.Combine(dir.FullName, "src");
		}

		private static SortedSet<string> KeysReadBy(string pattern)
		{
			SortedSet<string> keys = new SortedSet<string>(StringComparer.Ordinal);
			// The pattern must be followed by an opening parenthesis and a double-quoted literal,
			// and group 1 is the key, so keys passed in variables or built by concatenation are
			// not seen. Example: with SR\.GetString, the call SR.GetString("EditorCaretLocation")
			// yields EditorCaretLocation.
			Regex call = new Regex(pattern + @"\(\s*""([^""]+)""");
			foreach (string file in Directory.GetFiles(s_Src, "*.cs", SearchOption.AllDirectories))
			{
				// Build output under obj and the file FODFilters.cs are skipped, so keys read
				// there are not checked.
				if (file.Contains(Path.DirectorySeparatorChar + "obj" + Path.DirectorySeparatorChar) || file.EndsWith("FODFilters.cs"))
					continue;
				foreach (Match m in call.Matches(File.ReadAllText(file)))
					keys.Add(m.Groups[1].Value);
			}
			return keys;
		}

		private static void AssertAllKeysPresent(ResourceManager resources, SortedSet<string> keys, int atLeast)
		{
			// The floor fails the test when the scan finds too few keys, so a broken pattern or
			// source path cannot pass with a near-empty set.
			Assert.True(keys.Count >= atLeast, "too few keys found: " + keys.Count);
			List<string> missing = new List<string>();
			foreach (string key in keys)
			{
				// A key counts as missing when its text is null or empty in the invariant culture;
				// all missing keys are gathered so one failure lists them all.
				if (string.IsNullOrEmpty(resources.GetString(key, CultureInfo.InvariantCulture)))
					missing.Add(key);
			}
			Assert.Empty(missing);
		}

		[Fact]
		public void EveryKeyTheCodeReadsHasItsText()
		{
			AssertAllKeysPresent(new ResourceManager("GARRETRA.EG.JalraLin.SR", typeof(SR).Assembly), KeysReadBy(@"SR\.GetString"), 130);
			AssertAllKeysPresent(MenuStrings.ResourceManager, KeysReadBy(@"_MenuText"), 280);
			AssertAllKeysPresent(new ResourceManager("GARRETRA.EG.Utilities.Messages", typeof(SR).Assembly), KeysReadBy(@"resMessages\.GetString"), 8);
			Assert.NotNull(typeof(SR).Assembly.GetManifestResourceInfo("GARRETRA.EG.JalraLin.MainForm.resources"));
			Assert.Equal("Program*", MenuStrings.TabView_ProgramModified);
		}

		[Fact]
		public void FormatTextsTakeTheArgumentsTheirCallersPass()
		{
			Assert.Equal("Ln 3, Col 7", string.Format(SR.GetString("EditorCaretLocation"), 3, 7));
			Assert.Equal("2 items running; last started: Sort", string.Format(SR.GetString("StatusBar.ManyItemsRunning.Format.Text"), 2, "Sort"));
			Assert.Contains("Flow 1", string.Format(MenuStrings.ResourceManager.GetString("Contextual.Export.ExportAllCodeInFlow"), "Flow 1"));
			foreach (string key in KeysReadBy(@"SR\.GetString"))
			{
				// Keys whose names end in Formatted, Format.Text or Fmt must contain the {0}
				// placeholder.
				if (key.EndsWith("Formatted") || key.EndsWith("Format.Text") || key.EndsWith("Fmt"))
					Assert.Contains("{0}", SR.GetString(key));
			}
		}

		[Fact]
		public void UnknownKeyComesBackAsItself()
		{
			// For a key with no text, SR.GetString gives back the key itself instead of null.
			Assert.Equal("No.Such.Key", SR.GetString("No.Such.Key"));
		}
	}
}
