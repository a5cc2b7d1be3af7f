/*
 * Tests Register.OurTransaction on three UFEMATTMP rows for one client and ISIN. Only the firm-7C
 * row traded on 15 January should come back, with its state name looked up and its entry stamp
 * split into a date and a 12-hour time.
 */
using System;
using System.Data;
using System.Linq;
using Ldcommon;
using Xunit;

namespace commonregister.Tests
{
    public class OurTransactionTests
    {
        [Fact]
        public void TheFirmsEntriesOfTheClientIsinAndTradeDate()
        {
            const string lcInto = "UFEMATTMP (SPCODE, CLIENT, ISIN_CODE, QTY, STATE, DIST, ENTDT, TRADEDT)";
            Db.InsertRow(lcInto, "7C", "CL7C", "INE7C01", 25, "S7C", "D7C", new DateTime(2024, 1, 15, 14, 5, 9), new DateTime(2024, 1, 15, 10, 0, 0));
            Db.InsertRow(lcInto, "7X", "CL7C", "INE7C01", 40, "S7C", "D7C", new DateTime(2024, 1, 15), new DateTime(2024, 1, 15));
            Db.InsertRow(lcInto, "7C", "CL7C", "INE7C01", 50, "S7C", "D7C", new DateTime(2024, 1, 16), new DateTime(2024, 1, 16));
            Db.InsertRow("UDORGCODE (ORGCODE, ORGNAME)", "S7C", "State 7C");
            ldclasslibrary loSession = Db.Session("7C");

            // A trade time of 10:00 still matches the midnight date passed in, while the 7X row
            // and the 16 January row drop out.
            DataRow loRow = new Register().OurTransaction(1, new DateTime(2024, 1, 15), loSession, "INE7C01", "CL7C", null).Rows.Cast<DataRow>().Single();

            Assert.Equal(25m, loRow["CRENTQTY"]);
            Assert.Equal("State 7C", loRow["STATENAME"]);
            // District D7C has no UDORGCODE row, so its name comes back as a single space.
            Assert.Equal(" ", loRow["DISTRICTNAME"]);
            Assert.Equal(new DateTime(2024, 1, 15), loRow["ENTRYDATE"]);
            Assert.Equal("02:05:09 PM", loRow["ENTRYTIME"]);
            Assert.Equal("Client Transactions Generated Successfully ! No of Records Found 1", loSession.gcErrormessage);
        }
    }
}
