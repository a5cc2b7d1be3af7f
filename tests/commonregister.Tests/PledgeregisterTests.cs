/*
 * Tests Register.getPledgeregister for the firm and date range, including the country name join.
 * It also covers the null result on a closed connection or a failing call, the tab-separated error
 * log line, and a read of the Conn property.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Ldcommon;
using Xunit;

namespace commonregister.Tests
{
    public class PledgeregisterTests
    {
        [Fact]
        public void ReturnsTheFirmsPledgesInTheDateRangeWithTheirNames()
        {
            Db.Exec("INSERT INTO GENM_COUNTRY_NAME (FIRM_NUMBER, COUNTRY_CODE, COUNTRY_NAME) VALUES ('P8', 'IN', 'India')");
            // Of the four rows, the 1 February midnight one and firm Q8's fall out, while 31
            // January 23:00 is kept, so the whole end day counts.
            foreach ((string lcFirm, string lcDate, string lcCountry) in new[] { ("P8", "2024-01-05 10:30", "IN"), ("P8", "2024-01-31 23:00", "XX"), ("P8", "2024-02-01 00:00", "IN"), ("Q8", "2024-01-10 00:00", "IN") })
                Db.Exec("INSERT INTO IP_ACTIVATION_V (FIRM_NUMBER, PLEDGE_DATE, COUNTRY_OF_INCM) VALUES (:f, :d, :c)", lcFirm, DateTime.Parse(lcDate), lcCountry);
            ldclasslibrary loSession = Db.Session("P8");

            DataTable loRows = new Register().getPledgeregister(1, new DateTime(2024, 1, 1), new DateTime(2024, 1, 31), loSession);

            // Countries are sorted before comparing, so row order is not checked, and XX returns
            // even though it has no country row.
            Assert.Equal(new[] { "IN", "XX" }, loRows.Rows.Cast<DataRow>().Select(r => (string)r["COUNTRY_OF_INCM"]).OrderBy(c => c));
            Assert.Equal("India", loRows.Select("COUNTRY_OF_INCM = 'IN'")[0]["COUNTRY_NAME"]);
            Assert.Equal("Rows returned 2", loSession.gcErrormessage);
            Assert.Null(loSession.gcConn);
        }

        [Fact]
        public void ClosedConnectionReturnsNull()
        {
            ldclasslibrary loSession = Db.Session("P8");
            loSession.gcConn.Close();

            Assert.Null(new Register().getPledgeregister(1, DateTime.Today, DateTime.Today, loSession));
        }

        [Fact]
        public void AFailureIsWrittenToTheErrorLog()
        {
            ldclasslibrary loSession = Db.Session("P8E");
            // A null gcBranchid makes the call fail. The log line then holds the code shown, the
            // firm, the user joined to the address, and the message.
            loSession.gcBranchid = null;

            Assert.Null(new Register().getPledgeregister(1, DateTime.Today, DateTime.Today, loSession));
            Assert.StartsWith("Error : ", loSession.gcErrormessage);
            Assert.Contains(File.ReadAllLines(ldclasslibrary.ErrorLogPath), l => l.Contains("\t100984\tP8E\tTESTER127.0.0.1\tError : "));
        }

        [Fact]
        public void ConnReadsTheLibrarysDatabase()
        {
            DataSet loRead = new Register().Conn;

            Assert.IsType<DateTime>(loRead.Tables[0].Rows[0]["SYSDATE"]);
        }
    }
}
