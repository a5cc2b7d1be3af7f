/*
 * Writes a listing DataTable with its inline schema to a temporary XML file and runs
 * Register.Malphodoexport on it with a new target folder. The test then checks the four dated
 * files, the paths reported back, the message and that the session connection is cleared
 * afterwards. A second test checks that a missing input file gives null with a message.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Ldcommon;
using Xunit;

namespace commonregister.Tests
{
    public class MalphodoexportTests
    {
        [Fact]
        public void WritesTheListingsAndTheTieupListingsIntoTheCallersFolder()
        {
            var loTable = new DataTable("listing");
            loTable.Columns.Add("ttype", typeof(int));
            loTable.Columns.Add("ctype");
            loTable.Columns.Add("chktieup", typeof(short));
            loTable.Columns.Add("theamount", typeof(double));
            foreach (string lcColumn in new[] { "th_buycode", "th_sellcode", "serial", "fullname" }) loTable.Columns.Add(lcColumn);
            // Eve (ttype 3), Fay (ctype 16) and Gus (amount 0) land in no file. Bob's padded " 15
            // " still counts. chktieup 1 sends a row to the tieup files, and a null buy code sends
            // it to the cn file with a warning line instead of the en line.
            loTable.Rows.Add(2, "15", 0, 150, null, "S1", "SR1 ", "Ann");
            loTable.Rows.Add(2, " 15 ", 0, 200, "B2", "S2", "SR2", "Bob");
            loTable.Rows.Add(2, "15", 1, 300, "B3", "S3", "SR3", "Cid");
            loTable.Rows.Add(2, "15", 1, 400, null, "S4", "SR4", "Dan");
            loTable.Rows.Add(3, "15", 0, 500, "B5", "S5", "SR5", "Eve");
            loTable.Rows.Add(2, "16", 1, 600, "B6", "S6", "SR6", "Fay");
            loTable.Rows.Add(2, "15", 0, 0, "B7", "S7", "SR7", "Gus");
            // GUID names keep runs from reusing an old file or folder. The folder is not created
            // beforehand.
            string lcXml = Path.Combine(Path.GetTempPath(), "cr6d_" + Guid.NewGuid() + ".xml");
            loTable.WriteXml(lcXml, XmlWriteMode.WriteSchema);
            string lcFolder = Path.Combine(Path.GetTempPath(), "cr6d_" + Guid.NewGuid());
            ldclasslibrary loSession = Db.Session("6D");

            DataTable loResult = new Register().Malphodoexport(loSession, lcXml, lcFolder);

            // File names carry the current date and the user id TESTER, so the test rebuilds them
            // the same way.
            string lcDay = DateTime.Now.ToString("yyyyMMdd");
            string[] laFiles = { "malphad_" + lcDay + "TESTERcn.dat", "malphad_" + lcDay + "TESTERen.dat", "malphod_tieup_" + lcDay + "TESTERcn.dat", "malphod_tieup_" + lcDay + "TESTERen.dat" };
            // CABOUSENAME holds each written file's full path, in the order listed.
            Assert.Equal(laFiles.Select(f => Path.Combine(lcFolder, f)), loResult.Rows.Cast<DataRow>().Select(r => r["CABOUSENAME"]));
            Assert.Equal("send finish total:4", loSession.gcErrormessage);
            // Each file is expected to hold one line. Line endings are normalised to "\n" before
            // comparing.
            Assert.Equal(new[] {
                "金额为：150\t150\tSR1\t买受人/卖出人经纪人:\tAnn\t请填写完整买受人经纪号！！！\n",
                "No:1       B2       S2     200     Bob\t\n",
                "金额为：400\t400\tSR4\t买受人/卖出人经纪人:\tDan\t请填写完整买受人经纪号！！！\n",
                "No:1       B3       S3     300     Cid\t\n" }, laFiles.Select(f => File.ReadAllText(Path.Combine(lcFolder, f)).Replace(Environment.NewLine, "\n")));
            // The export is expected to clear gcConn whether it succeeds or not.
            Assert.Null(loSession.gcConn);
        }

        [Fact]
        public void AMissingFileReturnsNullWithItsMessage()
        {
            string lcXml = Path.Combine(Path.GetTempPath(), "cr6d_missing.xml");
            ldclasslibrary loSession = Db.Session("6D");

            Assert.Null(new Register().Malphodoexport(loSession, lcXml, Path.GetTempPath()));
            Assert.Equal("filename:" + lcXml + " not exist", loSession.gcErrormessage);
            Assert.Null(loSession.gcConn);
        }
    }
}
