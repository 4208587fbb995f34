/*
 * Tests of publishing support. A publisher with its report package must come back unchanged from
 * its serialization string. A style finder sorts style references into built-in, own and URL
 * styles, and an HTML parser embeds local style sheets. Each instance makes its own temporary
 * folder, which Dispose deletes with everything in it, and xUnit creates one instance per test, so
 * tests never share files.
 */
using System;
using System.IO;
using GARRETRA.EG.Controls.PubSub;
using GARRETRA.EG.Controls.StyleEditor;
using Xunit;

namespace GARRETRA.EG.JalraLin.Tests.Controls
{
	public class PublishingTests : IDisposable
	{
		private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "controls-publish-" + Guid.NewGuid().ToString("N"));

		public PublishingTests()
		{
			Directory.CreateDirectory(m_Folder);
		}

		public void Dispose()
		{
			Directory.Delete(m_Folder, true);
		}

		[Fact]
		public void PublisherSurvivesItsSerializationStringWithPackageAndCompanions()
		{
			Publisher publisher = new Publisher { Title = "Sales", SDSServer = "Local", ODSStyle = "Plain", AutoEncoding = true };
			ReportPackage package = new ReportPackage(publisher) { SendStyleSheet = true, StyleSheet = "http://x/s.css", IsReportStatic = true };
			// The package gets the publisher in its constructor and is then set as the publisher's
			// package, so each side points at the other; the copy must rebuild that link.
			publisher.PackageToPublish = package;
			package.AddItem("/tmp/a.html", "Page", PackageItem.eItemTypes.HTML_File, PackageItem.eOrigin.Local);
			package.AddItem("WORK.CLASS", "Class", PackageItem.eItemTypes.Dataset, PackageItem.eOrigin.Data);
			// A local file whose path differs only in letter case adds no third item: the returned
			// item sits first and the package still holds two.
			PackageItem page = package.AddItem("/TMP/A.HTML", "Page again", PackageItem.eItemTypes.HTML_File, PackageItem.eOrigin.Local);
			Assert.Equal(2, package.Items.Count);
			Assert.Same(page, package.Items[0]);
			page.ProjectItemReference = "id1";
			page.AddCompanionItem("/tmp/a1.png", PackageItem.eItemTypes.File, PackageItem.eOrigin.Local);

			// Rebuilding from the string and serializing again must give the same string. This
			// round trip covers the package flags, item origins, project references and companion
			// files, whose label is the bare file name.
			Publisher copy = new Publisher(publisher.GetSerializationString());

			Assert.Equal(publisher.GetSerializationString(), copy.GetSerializationString());
			ReportPackage copied = Assert.IsType<ReportPackage>(copy.PackageToPublish);
			Assert.Same(copy, copied.Publisher);
			Assert.True(copied.SendStyleSheet && copied.IsReportStatic && !copied.IsCompositeReport);
			Assert.Equal("a1.png", copied.Items[0].CompanionItems[0].Label);
			Assert.Equal("id1", copied.Items[0].ProjectItemReference);
			Assert.Equal(PackageItem.eOrigin.Data, copied.Items[1].Origin);
			// An empty serialization string gives a publisher with no package.
			Assert.Null(new Publisher(string.Empty).PackageToPublish);
		}

		[Fact]
		public void StylesAreFoundByPathOrFileUrlAndOtherReferencesAreUrlStyles()
		{
			string builtIn = Directory.CreateDirectory(Path.Combine(m_Folder, "builtin")).FullName;
			string mine = Directory.CreateDirectory(Path.Combine(m_Folder, "mine")).FullName;
			File.WriteAllText(Path.Combine(builtIn, "Plain.css"), "body{}");
			File.WriteAllText(Path.Combine(mine, "Corporate.css"), "body{}");
			// BuildStyleList scans both folders before any lookup is made.
			StyleFinder finder = new StyleFinder { BuiltInStylesPath = builtIn, MyStylesPath = mine };
			finder.BuildStyleList();

			// A style is found by plain path or by file URL. A reference outside both folders
			// becomes a URL style named after its file name without the extension, and a blank
			// reference gives null.
			Assert.Equal(StyleFinder.eCategory.BuiltIn, finder.FindStyleByUrl(Path.Combine(builtIn, "Plain.css")).Category);
			MyStyleInfo corporate = Assert.IsType<MyStyleInfo>(finder.FindStyleByUrl(new Uri(Path.Combine(mine, "Corporate.css")).AbsoluteUri));
			Assert.Equal(Path.Combine(mine, "Corporate.css"), corporate.Path);
			URLStyleInfo web = Assert.IsType<URLStyleInfo>(finder.FindStyleByUrl("http://styles.example/dark.css"));
			Assert.Equal("http://styles.example/dark.css", web.Path);
			Assert.Equal("dark", web.Name);
			Assert.Null(finder.FindStyleByUrl("  "));
		}

		[Fact]
		public void OnlyReadableLocalStyleSheetsAreEmbedded()
		{
			File.WriteAllText(Path.Combine(m_Folder, "local.css"), "td { color: red; }");
			string html = Path.Combine(m_Folder, "page.html");
			// The page links four things: a readable local sheet, a remote sheet, a missing local
			// sheet, and an icon pointing at the same local file.
			File.WriteAllText(html, "<html><head><link rel=\"stylesheet\" href=\"local.css\"><link rel='stylesheet' href='http://x/y.css'>"
				+ "<link rel=\"stylesheet\" href=\"missing.css\"><link rel=\"icon\" href=\"local.css\"></head><body/></html>");

			// Only the readable local sheet is embedded, so the count is one and the other three
			// links stay as they were; a second pass finds nothing left to embed.
			Assert.Equal(1, new OdsHtmlParser().EmbedStylesheet(html));

			string result = File.ReadAllText(html);
			Assert.Contains("<style type=\"text/css\">", result);
			Assert.Contains("td { color: red; }", result);
			Assert.DoesNotContain("href=\"local.css\"><link rel='stylesheet'", result);
			Assert.Contains("http://x/y.css", result);
			Assert.Contains("missing.css", result);
			Assert.Contains("rel=\"icon\" href=\"local.css\"", result);
			Assert.Equal(0, new OdsHtmlParser().EmbedStylesheet(html));
		}
	}
}
