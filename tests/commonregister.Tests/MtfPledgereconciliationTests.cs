/*
 * Builds exchange margin files as XML with an inline schema and runs
 * Register.MtfPledgereconciliation for a date. A good file should give "SUCCESS" and post rows
 * into iNTegro3.liVertrans. A missing or empty file should give null with a message. In every case
 * the session connection should end up cleared. Posted reads back the date's rows flagged 'O',
 * ordered by amount, so seeded rows with other flags stay out. Each test uses its own date.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Ldcommon;
using Xunit;

namespace commonregister.Tests
{
    public class MtfPledgereconciliationTests
    {
        /// <summary>A margin file as the exchange sends it (inline schema): one row per (CMPLUS, premarginamount).</summary>
        private static string MarginFile(params (double Cmplus, double Premargin)[] taRows)
        {
            var loTable = new DataTable("margin");
            foreach (string lcColumn in new[] { "branchcode", "settlementstatus", "type", "cashtype", "reserved", "filler64" }) loTable.Columns.Add(lcColumn);
            loTable.Columns.Add("CMPLUS", typeof(double));
            loTable.Columns.Add("premarginamount", typeof(double));
            loTable.Columns.Add("tradingmemberid", typeof(long));
            // Every row shares the same text columns and member id 90210, so the test can check
            // each one is copied into the posting.
            foreach ((double lnCmplus, double lnPremargin) in taRows) loTable.Rows.Add("B1", "CM", "T1", "C1", "R1", "F1", lnCmplus, lnPremargin, 90210L);
            string lcFile = Path.Combine(Path.GetTempPath(), "cr6a_" + Guid.NewGuid() + ".xml");
            loTable.WriteXml(lcFile, XmlWriteMode.WriteSchema);
            return lcFile;
        }

        private static DataRow[] Posted(DateTime tdDate) =>
            Db.Query("SELECT * FROM iNTegro3.liVertrans WHERE dxdate = :d AND coharead = 'O' ORDER BY amount", tdDate).Rows.Cast<DataRow>().ToArray();

        [Fact]
        public void PostsEachNegativeCmplusAfterTheDatesHighestContract()
        {
            var ldDate = new DateTime(2024, 3, 11);
            // This seeds contract 41 on the date with flag 'Y', which Posted ignores. The posting
            // is expected to take the next number, 42, with serial 43.
            Db.Exec("INSERT INTO iNTegro3.liVertrans (lContractno, dspeed, btTime, LEXCHCODE, LSEGCODE, coharead, dxdate) VALUES (41, 'F', 'N', 'NSE', 'CM', 'Y', :d)", ldDate);
            ldclasslibrary loSession = Db.Session("6A");

            // Only CMPLUS −300 is posted, as a positive 300. The positive CMPLUS and the −50
            // premargin post nothing when the last argument is 0.
            string lcResult = new Register().MtfPledgereconciliation(loSession, MarginFile((-300, 0), (200, -50)), ldDate, "10.6.0.1", "HO", 1, 0);

            Assert.Equal("SUCCESS", lcResult);
            DataRow loRow = Assert.Single(Posted(ldDate));
            Assert.Equal(new object[] { 42m, 43m, "42", "42", 300m, 300m, "90210", "90210", "CM", "T1", "C1", "R1", "F1", 0m, "TESTER", "10.6.0.1", "HO" },
                new[] { "LCONTRACTNO", "LCONTRACTSRNO", "SCRIPCODE", "BLSAVINGSBRANCHCODE", "AMOUNT", "TURNOVERTAXABLEAMOUNT", "LEXCHCODE", "LEXCHCODENUMBER", "LSEGCODE",
                    "BSECASHSEGMENT", "NSECASHSEGMENT", "BLDPCLIENTID", "CLTDPNO", "CONTRACTFLAG", "ENTEREDBYID", "MACHINEIP", "ENTEREDDONEAT" }.Select(c => loRow[c]));
            // Adding 1721426 to the days since 1 January of year 1 gives the Julian day number,
            // 2460381 for 11 March 2024, stored as a string.
            Assert.Equal(((ldDate - DateTime.MinValue).Days + 1721426).ToString(), loRow["JULIANDATE"]);
            // ENTRYTIME is expected as ENTRYDATE's 12-hour "hh:mm" text.
            Assert.Equal(((DateTime)loRow["ENTRYDATE"]).ToString("hh:mm"), loRow["ENTRYTIME"]);
            Assert.Null(loSession.gcConn);
        }

        [Fact]
        public void WithAPositionLimitPremarginPostsBothSignsNumberedFromOneOnAFreshDate()
        {
            var ldDate = new DateTime(2024, 3, 12);

            // With a nonzero last argument each nonzero premargin posts, with its sign flipped:
            // −500 posts 500 and 700 posts −700. The zero premargin posts nothing, and no row is
            // expected for the −1 CMPLUS values.
            Assert.Equal("SUCCESS", new Register().MtfPledgereconciliation(Db.Session("6A"), MarginFile((-1, -500), (-1, 700), (-1, 0)), ldDate, "10.6.0.1", "HO", 1, 5));

            DataRow[] laRows = Posted(ldDate);
            Assert.Equal(new[] { -700m, 500m }, laRows.Select(r => (decimal)r["AMOUNT"]));
            Assert.Equal(new[] { 700m, 500m }, laRows.Select(r => (decimal)r["TURNOVERTAXABLEAMOUNT"]));
            // With no earlier contract on the date, numbering starts at 1 in file order: the −500
            // row gets 1 and the 700 row gets 2. Each serial is its contract number plus one.
            Assert.Equal(new[] { 2m, 1m }, laRows.Select(r => (decimal)r["LCONTRACTNO"]));
            Assert.Equal(new[] { 3m, 2m }, laRows.Select(r => (decimal)r["LCONTRACTSRNO"]));
        }

        [Theory]
        [InlineData(false, "Invalid File Path {0} for Exchange Margin File.\nPl. Contact to IT.")]
        [InlineData(true, "No Records found in the Exchange Margin File")]
        public void AMissingOrEmptyFileEndsWithItsMessage(bool tlExists, string tcMessage)
        {
            string lcFile = tlExists ? MarginFile() : Path.Combine(Path.GetTempPath(), "cr6a_missing.xml");
            ldclasslibrary loSession = Db.Session("6A");

            Assert.Null(new Register().MtfPledgereconciliation(loSession, lcFile, DateTime.Today, "10.6.0.1", "HO", 1, 0));
            // The message embeds the file path for {0}, and its "\n" becomes the platform newline.
            Assert.Equal(string.Format(tcMessage, lcFile).Replace("\n", Environment.NewLine), loSession.gcErrormessage);
            Assert.Null(loSession.gcConn);
        }
    }
}
