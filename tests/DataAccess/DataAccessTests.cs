/*
 * Tests of the data source manager and its related data helpers, each working on files written
 * into a temporary folder that Dispose deletes. Manager writes a file and wraps its path in a
 * decoder. The tests read the file as CSV, export it, assign library references, validate names
 * for new data, and list the sheets of workbook files.
 */
using System;
using System.Data;
using System.IO;
using GARRETRA.EG.DataAccess;
using GARRETRA.EG.DataAccess.DataModel;
using GARRETRA.EG.DataAccess.OpenDialogs;
using GARRETRAInterop;
using GARRETRA.Shared;
using Xunit;

namespace GARRETRA.EG.JalraLin.Tests.DataAccess
{
	public class DataAccessTests : IDisposable
	{
		private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "data-" + Guid.NewGuid().ToString("N"));

		public DataAccessTests()
		{
			Directory.CreateDirectory(m_Folder);
		}

		public void Dispose()
		{
			Directory.Delete(m_Folder, true);
		}

		/// <summary>
		/// The file is written before the decoder is made, so the returned manager always points at
		/// a file that exists.
		/// </summary>
		private DataSourceManager Manager(string fileName, string content)
		{
			string path = Path.Combine(m_Folder, fileName);
			File.WriteAllText(path, content);
			return new DataSourceManager(new DNADecoder(path));
		}

		[Fact]
		public void CsvIsReadWithQuotesLineBreaksAndRowLimit()
		{
			// The content mixes CRLF and LF endings, a quoted comma, doubled quotes, a line break
			// inside quotes, a blank line and a repeated header.
			DataSourceManager dsm = Manager("2024 sales-data.csv", "Name,Note,Name\r\n\"Smith, J\",\"said \"\"hi\"\"\nthen left\",1\r\n\r\nLee,,2\nKim,x,3\n");
			// The table name comes from the file name: a leading digit gets an underscore in
			// front, and the space and hyphen become underscores.
			Assert.Equal("_2024_sales_data", dsm.TableName);

			DataTable all = dsm.GetData(-1);
			// The repeated header gets the suffix _1 and the blank line is skipped, leaving three
			// rows. An empty field reads as an empty string, a row limit of 2 returns two rows,
			// and -1 reads everything.
			Assert.Equal(new[] { "Name", "Note", "Name_1" }, new[] { all.Columns[0].ColumnName, all.Columns[1].ColumnName, all.Columns[2].ColumnName });
			Assert.Equal(3, all.Rows.Count);
			Assert.Equal("Smith, J", all.Rows[0][0]);
			Assert.Equal("said \"hi\"\nthen left", all.Rows[0][1]);
			Assert.Equal("", all.Rows[1][1]);
			Assert.Equal(2, dsm.GetData(2).Rows.Count);

			// A row with more fields than the header is an error, a file that no longer exists
			// gives a missing member error, and asking a server decoder for its file path fails.
			Assert.Throws<DataModelException>(() => Manager("bad.csv", "a,b\n1,2,3\n").GetData(-1));
			File.Delete(Path.Combine(m_Folder, "bad.csv"));
			Assert.Throws<MemberNotFoundException>(() => new DataSourceManager(new DNADecoder(Path.Combine(m_Folder, "bad.csv"))).GetData(-1));
			Assert.Throws<DataModelException>(() => new DataSourceManager(new DNADecoder(DNADecoder.eTypes.SERVER, "Local", 1)).FilePath);
		}

		[Fact]
		public void OnlyLibraryMembersAndCsvFilesAreData()
		{
			// A library member decoder and a CSV path in any letter case count as data, while a
			// text file, a server and null do not; a member's table name is its member name.
			DNADecoder member = new DNADecoder(DNADecoder.eTypes.GARRETRA_DA_SASDAT, "CLASS", 1);
			Assert.True(DataSourceManager.IsADataFile(member));
			Assert.Equal("CLASS", new DataSourceManager(member).TableName);
			Assert.True(DataSourceManager.IsADataFile(new DNADecoder(Path.Combine(m_Folder, "x.CSV"))));
			Assert.False(DataSourceManager.IsADataFile(new DNADecoder(Path.Combine(m_Folder, "x.txt"))));
			Assert.False(DataSourceManager.IsADataFile(new DNADecoder(DNADecoder.eTypes.SERVER, "Local", 1)));
			Assert.False(DataSourceManager.IsADataFile(null));
		}

		[Fact]
		public void ExportWritesTheDelimiterTheFormatAsks()
		{
			DataSourceManager dsm = Manager("in.csv", "City,Count\nNew York,3\n");
			string txt = Path.Combine(m_Folder, "out.txt");
			dsm.Export(txt);
			// By default a .txt export uses tabs and leaves values unquoted; with the space
			// delimiter, a value that holds a space, such as New York, is quoted.
			Assert.Equal("City\tCount" + Environment.NewLine + "New York\t3" + Environment.NewLine, File.ReadAllText(txt));

			dsm.UseSpaceDelimiterOnTxtFileSaves = true;
			dsm.Export(txt);
			Assert.Equal("City Count" + Environment.NewLine + "\"New York\" 3" + Environment.NewLine, File.ReadAllText(txt));

			// Exporting to .csv gives a file that reads back with both columns, while an
			// unsupported extension throws.
			dsm.Export(Path.Combine(m_Folder, "copy.csv"));
			Assert.Equal(2, new DataSourceManager(new DNADecoder(Path.Combine(m_Folder, "copy.csv"))).GetData(-1).Columns.Count);
			Assert.Throws<DataModelException>(() => dsm.Export(Path.Combine(m_Folder, "out.xlsx")));
		}

		[Fact]
		public void UniqueLibrefIsReusedForTheSameFolderAndNewOtherwise()
		{
			// Two files in the test folder share the first libref, EGLIB1, which maps to that
			// folder, and the data set name is the file name without its extension. A file in
			// another folder gets EGLIB2, and a non-data file cannot be assigned at all.
			Workspace workspace = new Workspace(m_Folder, null, null);
			string libref, dataset;
			Manager("cars.csv", "a\n1\n").AssignUniqueLibref(workspace, out libref, out dataset);
			Assert.Equal("EGLIB1", libref);
			Assert.Equal("cars", dataset);
			Assert.Equal(Path.GetFullPath(m_Folder), workspace.GetLibraryPath("EGLIB1"));

			Manager("trucks.csv", "a\n1\n").AssignUniqueLibref(workspace, out libref, out dataset);
			Assert.Equal("EGLIB1", libref);

			string other = Path.Combine(m_Folder, "other");
			Directory.CreateDirectory(other);
			File.WriteAllText(Path.Combine(other, "boats.csv"), "a\n");
			new DataSourceManager(new DNADecoder(Path.Combine(other, "boats.csv"))).AssignUniqueLibref(workspace, out libref, out dataset);
			Assert.Equal("EGLIB2", libref);
			Assert.Throws<DataModelException>(() => Manager("notes.txt", "x").AssignUniqueLibref(workspace, out libref, out dataset));
		}

		[Fact]
		public void NewDataNeedsValidUniqueNames()
		{
			// Validate returns null when the name and column names pass. It rejects a leading
			// digit, a space in the name, an empty column list, column names that match apart from
			// letter case, and a column name with a space.
			Assert.Null(NewDataWizard.Validate("Sales_2024", new[] { "A", "b_1" }));
			Assert.NotNull(NewDataWizard.Validate("2024sales", new[] { "A" }));
			Assert.NotNull(NewDataWizard.Validate("my data", new[] { "A" }));
			Assert.NotNull(NewDataWizard.Validate("Sales", new string[0]));
			Assert.NotNull(NewDataWizard.Validate("Sales", new[] { "A", "a" }));
			Assert.NotNull(NewDataWizard.Validate("Sales", new[] { "first name" }));
		}

		[Fact]
		public void SheetSelectorListsOneTableFilesAndNamesSheetDescriptors()
		{
			string error;
			// An empty .dbf file lists itself as its single table with no error, while an empty
			// .xls file gives no tables and an error message.
			string dbf = Path.Combine(m_Folder, "cust.dbf");
			File.WriteAllText(dbf, "");
			Assert.Equal(new[] { "cust.dbf" }, SheetSelector.TablesOf(dbf, out error));
			Assert.Null(error);
			File.WriteAllText(Path.Combine(m_Folder, "old.xls"), "");
			Assert.Empty(SheetSelector.TablesOf(Path.Combine(m_Folder, "old.xls"), out error));
			Assert.NotNull(error);

			// DecoderOf names the sheet, keeps the workbook's full path and shows the sheet in
			// brackets after the file name; passing the file's own name returns the workbook
			// decoder itself.
			DNADecoder book = new DNADecoder(Path.Combine(m_Folder, "book.xlsx"));
			DNADecoder sheet = SheetSelector.DecoderOf(book, "Q1");
			Assert.Equal("Q1", sheet.Name);
			Assert.Equal(book.GetProperty(DNADecoder.eProperties.FULLNAME_PC), sheet.GetProperty(DNADecoder.eProperties.FULLNAME_PC));
			Assert.Equal("book.xlsx[Q1]", sheet.DisplayName);
			Assert.Same(book, SheetSelector.DecoderOf(book, "book.xlsx"));
		}
	}
}
