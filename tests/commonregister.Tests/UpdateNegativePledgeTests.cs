/*
 * Tests Register.UpdateNegativePledge, which takes a margin collateral XML file and writes its
 * values into Tradetest.Loanmargingaddressproofmapping rows for firm 6B. CollateralFile builds
 * that file as a one-row table with its schema. The success case seeds two THU rows for one day,
 * one per IP, and expects only the row for the given IP to be filled. The failure cases expect
 * null plus a message, and every case expects the session connection to be null afterwards.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Ldcommon;
using Xunit;

namespace commonregister.Tests
{
    public class UpdateNegativePledgeTests
    {
        /// <summary>A margin collateral file (inline schema) with one row for client <paramref name="tcClient"/>.</summary>
        private static string CollateralFile(string tcClient)
        {
            var loTable = new DataTable("collateral");
            foreach (string lcColumn in new[] { "ClientCode", "ScripType", "ScripCode", "TransStatus", "MarginType", "Pledgedealer", "SecurityStatus" }) loTable.Columns.Add(lcColumn);
            loTable.Columns.Add("Quantity", typeof(double));
            loTable.Columns.Add("SrNo", typeof(long));
            loTable.Columns.Add("Pledgerejectcode", typeof(long));
            loTable.Rows.Add(tcClient, "EQ", "INE001", "P", "M", "D1", "A", 25.5, 7L, 3L);
            // A fresh GUID in each file name keeps files from separate runs and cases apart.
            string lcFile = Path.Combine(Path.GetTempPath(), "cr6b_" + Guid.NewGuid() + ".xml");
            // Writing the schema keeps the column types, so Quantity reads back as double and SrNo
            // and Pledgerejectcode read back as long.
            loTable.WriteXml(lcFile, XmlWriteMode.WriteSchema);
            return lcFile;
        }

        [Fact]
        public void UpdatesTheUsersThuRowsOfTheDayFromTheFile()
        {
            var ldDate = new DateTime(2024, 4, 2);
            foreach (string lcIp in new[] { "10.6.0.2", "10.6.0.9" })
                Db.Exec("INSERT INTO Tradetest.Loanmargingaddressproofmapping (ExecutionDate, AddressProofTypeCode, FirmNumber, USERID, Userip_Address) VALUES (:d, 'THU', '6B', 'TESTER', :i)", ldDate, lcIp);
            ldclasslibrary loSession = Db.Session("6B");

            // An empty string is the success result; the execution time given is 14:00 on the
            // seeded day.
            Assert.Equal("", new Register().UpdateNegativePledge(loSession, CollateralFile("C1"), "10.6.0.2", ldDate.AddHours(14)));

            DataRow[] laRows = Db.Query("SELECT * FROM Tradetest.Loanmargingaddressproofmapping WHERE FirmNumber = '6B' ORDER BY Userip_Address").Rows.Cast<DataRow>().ToArray();
            // The numbers come back from the table as decimals, and the file's SrNo lands in
            // SECURITYSERNO.
            Assert.Equal(new object[] { ldDate.AddHours(14), "C1", "EQ", "INE001", 25.5m, "P", "M", "D1", "A", 7m, 3m },
                new[] { "EXECUTIONDATE", "CLIENTCODE", "SCRIPTTYPE", "SCRIPTCODE", "QUANTITY", "TRANSSTATUS", "MARGINTYPE", "PLEDGEDEALER", "SECURITYSTATUS", "SECURITYSERNO", "PLEDGEREJECTCODE" }.Select(c => laRows[0][c]));
            Assert.IsType<DateTime>(laRows[0]["LASTUPDATEDDATETIME"]);
            Assert.Equal(DBNull.Value, laRows[1]["CLIENTCODE"]);
            Assert.Null(loSession.gcConn);
        }

        [Theory]
        [InlineData("", "Margin Collateral File  Could not be processed as file name not defined.")]
        [InlineData("missing", "Margin Collateral File {0} Could not be processed as file could not be found.")]
        [InlineData("C1-longer-than-twenty-chars", "Error - ")]
        public void AFileItCannotTakeReturnsNullWithItsMessage(string tcCase, string tcMessage)
        {
            // There are three cases: no file name, a path that is never written, and a file whose
            // client code is 27 characters long.
            string lcFile = tcCase == "missing" ? Path.Combine(Path.GetTempPath(), "cr6b_missing.xml") : tcCase.Length > 0 ? CollateralFile(tcCase) : tcCase;
            ldclasslibrary loSession = Db.Session("6B");

            Assert.Null(new Register().UpdateNegativePledge(loSession, lcFile, "10.6.0.2", new DateTime(2024, 4, 3)));
            // StartsWith is used because the exception text follows "Error - ". For the empty
            // name, {0} formats to nothing and leaves a double space.
            Assert.StartsWith(string.Format(tcMessage, lcFile), loSession.gcErrormessage);
            Assert.Null(loSession.gcConn);
        }
    }
}
