/*
 * Checks Register.DpTransaction for one ISIN, DP id and date. DP id IN300007 reads client rows
 * from TDSCLIENT7. DP id "12000007 " reads the CDSL holdings view, with the product description
 * taken from the ISIN master. A DP id that is too short gives null and a message. Each case seeds
 * its own firm and DP code, so no test sees another's rows.
 */
using System;
using System.Data;
using System.Linq;
using Ldcommon;
using Xunit;

namespace commonregister.Tests
{
    public class DpTransactionTests
    {
        private static readonly DateTime dDay = new DateTime(2024, 1, 15);

        [Theory]
        [InlineData(null, 2)]
        [InlineData("PSN1", 1)]
        public void DepositoryRecordsOfTheIsinAccountAndDate(string tcPsn, int tnRows)
        {
            const string lcInto = "TDSCLIENT7 (SCRIPCODE, DPCODE, PROCDAT, CLINO, DPTYPE, CRENTAMT, CREDAMT, DEBRENTAMT, DEBAMT)";
            // Puts the row count in the DP code, so each theory case reads only its own three
            // rows.
            string lcDpcode = "C7A" + tnRows;
            Db.InsertRow(lcInto, "INE7A01", lcDpcode, dDay, "PSN1", "D", 100, 50, 30, 20);
            // The PSN2 row counts only when no PSN is given. The next-day PSN1 row never counts,
            // so the cases expect 2 rows and 1 row.
            Db.InsertRow(lcInto, "INE7A01", lcDpcode, dDay, "PSN2", "E", 10, 0, 0, 0);
            Db.InsertRow(lcInto, "INE7A01", lcDpcode, dDay.AddDays(1), "PSN1", "D", 1, 0, 0, 0);
            ldclasslibrary loSession = Db.Session("7A");

            DataTable loRows = new Register().DpTransaction(1, dDay, loSession, "INE7A01", "IN300007", lcDpcode, tcPsn);

            Assert.Equal(tnRows, loRows.Rows.Count);
            // The first row's 100 matches 100 + 50 − 30 − 20 from the PSN1 row's credit and debit
            // amounts.
            Assert.Equal(100m, loRows.Rows[0]["BALANCEAMT"]);
            Assert.Equal("NA", loRows.Rows[0]["TRADINGSYMBOL"]);
            Assert.Equal("DP Transactions Generated Successfully ! No of Records Found " + tnRows, loSession.gcErrormessage);
        }

        [Fact]
        public void OtherDpidsReadTheCdslHoldings()
        {
            const string lcInto = "VWDEMATHOLDINGSCDSL (DPID, ISINCODE, TDSDATE, TOTALCQTY, REMATQTY, TOTALDQTY, INITDEMATQTY, TDSRECTYPE)";
            // Only the first of these three rows is expected back. The second has record type T,
            // and the third has zero credit quantities.
            Db.InsertRow(lcInto, "1200000700001234", "INE7B01", dDay, 80, 20, 30, 10, "R");
            Db.InsertRow(lcInto, "1200000700001234", "INE7B01", dDay, 80, 20, 30, 10, "T");
            Db.InsertRow(lcInto, "1200000700001234", "INE7B01", dDay, 0, 0, 30, 10, "R");
            Db.InsertRow("VWTDSISINMASTER (ISINCODE, PRODUCTDESC)", "INE7B01", "Bond 7B");
            ldclasslibrary loSession = Db.Session("7B");

            // The padded DP id and the client id together spell the seeded DPID 1200000700001234.
            DataRow loRow = new Register().DpTransaction(1, dDay, loSession, "INE7B01", "12000007 ", "00001234", null).Rows.Cast<DataRow>().Single();

            Assert.Equal("Bond 7B", loRow["PRODUCTDESC"]);
            // The derived figures match: CRENTAMT 100 = 80 + 20, DEBRENTQTY 20 = 30 − 10, and
            // BALANCEAMT 70 = 100 − 30.
            Assert.Equal(new object[] { 80m, 20m, 20m, 100m, 20m, 10m, 10m, 70m }, new[] { "CRENTQTY", "CREDQTY", "CREDAMT", "CRENTAMT", "DEBRENTQTY", "DEBQTY", "DEBAMT", "BALANCEAMT" }.Select(c => loRow[c]));
        }

        [Fact]
        public void AShortDpidReturnsNull()
        {
            ldclasslibrary loSession = Db.Session("7A");

            // "IN3000" is shorter than the ids above and gives null rather than an empty table.
            Assert.Null(new Register().DpTransaction(1, dDay, loSession, "INE7A01", "IN3000", "C7A", null));
            Assert.Equal("Please Specify Valid Demat DPID", loSession.gcErrormessage);
        }
    }
}
