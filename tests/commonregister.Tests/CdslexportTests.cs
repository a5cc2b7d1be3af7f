/*
 * Tests Register.cdslexport. The method reads a DataSet XML transfer file, writes the eligible
 * transfers to a dated text file in the given folder, records that file in USERIMPORTFILESSTAT,
 * and returns it in a one-row table. TransferFile writes each input file under a new GUID name in
 * the temp folder, so tests cannot see each other's files. The tests check which rows are
 * exported, the exact line layout, the statistics row, the padding of a short FROMREGCODE and the
 * messages for a missing or empty file. In every case the session's connection is expected to be
 * null afterwards.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Ldcommon;
using Xunit;

namespace commonregister.Tests
{
    public class CdslexportTests
    {
        /// <summary>A transfer file (inline schema) holding <paramref name="taRows"/>: MILETYPE, DELITAG, FROMREGCODE, CDSLVALUE, ISIN.</summary>
        private static string TransferFile(params (string Miletype, string Delitag, string Fromregcode, double Value, string Isin)[] taRows)
        {
            var loTable = new DataTable("transfer");
            foreach (string lcColumn in new[] { "MILETYPE", "DELITAG", "FROMREGCODE", "ISIN", "FROMACCTNO", "FROMSUBACCTNO", "REASONCODE", "TOREGCODE", "TOACCTNO", "DPREF" }) loTable.Columns.Add(lcColumn);
            loTable.Columns.Add("CDSLVALUE", typeof(double));
            foreach (var loRow in taRows) loTable.Rows.Add(loRow.Miletype, loRow.Delitag, loRow.Fromregcode, loRow.Isin, "1001", "01", "R1", "T0", "2002", "DP1", loRow.Value);
            string lcFile = Path.Combine(Path.GetTempPath(), "cr6c_" + Guid.NewGuid() + ".xml");
            // WriteSchema puts the schema inline, so when the file is read back CDSLVALUE keeps
            // its double type.
            loTable.WriteXml(lcFile, XmlWriteMode.WriteSchema);
            return lcFile;
        }

        [Fact]
        public void WritesTheEligibleTransfersIntoTheCallersFolderAndRecordsTheFile()
        {
            // The folder does not exist yet; the export is expected to create the file inside it.
            string lcFolder = Path.Combine(Path.GetTempPath(), "cr6c_" + Guid.NewGuid());
            // Only the first and last rows have MILETYPE 1220, DELITAG 0 and FROMREGCODE 12034567;
            // each of the other three differs in one of those fields.
            string lcXml = TransferFile(("1220", "0", "12034567", 75, "INE111"), ("1221", "0", "12034567", 1, "INE999"), ("1220", "0", "50034567", 1, "INE999"),
                ("1220", "1", "12034567", 1, "INE999"), ("1220", "0", "12034567", 8, "INE222"));
            ldclasslibrary loSession = Db.Session("6C");

            DataTable loResult = new Register().cdslexport(loSession, lcXml, lcFolder, new DateTime(2024, 3, 25));

            // The name takes the last six characters of "12034567" ("034567") and the run date as
            // dd-MM-yyyy.
            string lcFile = Path.Combine(lcFolder, "034567_CDSL_25-03-2024.txt");
            Assert.Equal(lcFile, Assert.Single(loResult.Rows.Cast<DataRow>())["SHORTNAME"]);
            Assert.Equal("File Exported Successfully", loSession.gcErrormessage);
            string[] laLines = File.ReadAllLines(lcFile);
            // The first eight characters of the first detail line are the bulk number, which
            // changes between runs, so only its pattern is checked.
            string lcBulk = laLines[1].Substring(0, 8);
            Assert.Matches("^0000[0-9]{4}$", lcBulk);
            // The quantities are padded to four digits (75 gives "0075", 8 gives "0008"), the
            // sequence counts 000001 and 000002, and both dates are written as ddMMyyyy.
            Assert.Equal(new[] { "01,0000,01",
                lcBulk + ",TESTER,01,000001,INE111,34567,100101,R1,0075,,T0200210101,0000000000,25032024,25032024,,CS,10000,01,1,,,,1,DP1,,,,,,,,,,,,,33)",
                lcBulk + ",TESTER,01,000002,INE222,34567,100101,R1,0008,,T0200210101,0000000000,25032024,25032024,,CS,10000,01,1,,,,1,DP1,,,,,,,,,,,,,33)" }, laLines);
            DataRow loStat = Assert.Single(Db.Query("SELECT * FROM USERIMPORTFILESSTAT WHERE SFIRMNUMBER = '6C'").Rows.Cast<DataRow>());
            // The statistics record all five input rows as the record count and the two exported
            // rows as the corrected count; the file size must equal the length of the written
            // file.
            Assert.Equal(new object[] { "TESTER", new DateTime(2024, 3, 25), "CDSLEXPORT", lcFile, 0m, 5m, 2m, (decimal)new FileInfo(lcFile).Length },
                new[] { "SUSERID", "DEXECUTIONDATE", "SFILETYPE", "SFILENAME", "NSTATUS", "NRECORDCOUNT", "NCORRECTEDCOUNT", "NFILESIZE" }.Select(c => loStat[c]));
            Assert.Null(loSession.gcConn);
        }

        [Fact]
        public void AShortFromregcodeIsPaddedAsInTheFileName()
        {
            string lcFolder = Path.Combine(Path.GetTempPath(), "cr6c_" + Guid.NewGuid());
            ldclasslibrary loSession = Db.Session("6E");

            new Register().cdslexport(loSession, TransferFile(("1220", "0", "120345", 5, "INE111")), lcFolder, new DateTime(2024, 3, 25));

            Assert.Equal("File Exported Successfully", loSession.gcErrormessage);
            // The six-character code "120345" gives "0345  " in the file name and "345  " in the
            // line, both padded with trailing spaces.
            Assert.Contains(",INE111,345  ,", File.ReadAllLines(Path.Combine(lcFolder, "0345  _CDSL_25-03-2024.txt"))[1]);
        }

        [Theory]
        [InlineData(false, "File : {0} not found Exiting the Process")]
        [InlineData(true, "File : {0} Does Not Contains any Data, Please Contact Support Team")]
        public void AMissingOrEmptyFileEndsWithItsMessage(bool tlExists, string tcMessage)
        {
            // With no rows, TransferFile writes a file that holds only the schema; the missing
            // case uses a fixed name that is never created.
            string lcXml = tlExists ? TransferFile() : Path.Combine(Path.GetTempPath(), "cr6c_missing.xml");
            ldclasslibrary loSession = Db.Session("6C");

            Assert.Null(new Register().cdslexport(loSession, lcXml, Path.GetTempPath(), DateTime.Today));
            // Both messages include the input path through the {0} placeholder.
            Assert.Equal(string.Format(tcMessage, lcXml), loSession.gcErrormessage);
            Assert.Null(loSession.gcConn);
        }
    }
}
