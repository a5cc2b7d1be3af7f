/*
 * Seeds one subbroker, one scrip and five pledges per firm, then checks which pledge IDs
 * Register.getMarginPledgeregister returns. Each test varies one thing: the record type, the
 * angle, the scrip and client filters, the ignore-dates flag, or the login's branches and
 * families. Seed returns a head-office or branch session for a firm and year used by no other
 * test. Run fixes the range to 1–31 January of that year, and Ids reduces a result to sorted IDs.
 */
using System;
using System.Data;
using System.Linq;
using Ldcommon;
using Xunit;

namespace commonregister.Tests
{
    public class MarginPledgeregisterTests
    {
        /// <summary>Pledges 1-3 and 5 (February) in PLEDGEREGISTER, 4 in V_PR_DETAILS, of the subbroker "SB" + firm, in January of
        /// <paramref name="tnYear"/>: the statement reads every firm, so each test has a year of its own.</summary>
        private static ldclasslibrary Seed(string tcFirm, int tnYear, string tcBranchid = "HO")
        {
            // Pledge days count from 1 January: day 10 is 10 January and day 40 is 9 February, so
            // pledge 5 lies outside every January range.
            DateTime ldStart = new DateTime(tnYear, 1, 1);
            Db.InsertRow("SUBBROKER (FIRMNUMBER, SUBBROKERCODE)", tcFirm, "SB" + tcFirm);
            // The scrip's SUBBROKER "SUBX" is the client value the angle-2 test filters on, and
            // CURRBAL 9 is the balance it expects.
            Db.InsertRow("SCRIPMASTER (FIRMNUMBER, SCRIPID, ISIN, SUBBROKER, SCRIPNAME, CURRBAL)", tcFirm, 1, "INE" + tcFirm, "SUBX", "Scrip " + tcFirm, 9);
            // The pledges differ in their quantity, knock-off and rate columns, and the record
            // type chooses among them. Pledge 3 alone has scrip "OTHER", and pledge 4 alone lives
            // in V_PR_DETAILS with a null knock-off.
            foreach (object[] laRow in new[]
            {   // table, id, scripcode, branch, day, qty, totqty, totprinqty, knockofqty, unitrate
                new object[] { "PLEDGEREGISTER", 1, "INE" + tcFirm, "BR1", 10, 3, 5, 0, 0, 10 },
                new object[] { "PLEDGEREGISTER", 2, "INE" + tcFirm, "BR2", 11, 0, 0, 4, -6, 0 },
                new object[] { "PLEDGEREGISTER", 3, "OTHER", "BR1", 12, 0, 0, 4, -1, 10 },
                new object[] { "V_PR_DETAILS", 4, "INE" + tcFirm, "BR2", 13, 1, 2, 0, DBNull.Value, 0 },
                new object[] { "PLEDGEREGISTER", 5, "INE" + tcFirm, "BR1", 40, 1, 1, 0, 0, 10 },
            })
                Db.InsertRow((string)laRow[0] + " (FIRMNUMBER, SUBBROKER, ID, SCRIPID, SCRIPCODE, FILLERSCRIPTCODE, BRANCH, RECORDDATE, QTY, TOTQTY, TOTPRINQTY, KNOCKOFQTY, UNITRATE, STATUS)",
                    tcFirm, "SB" + tcFirm, laRow[1], 1, laRow[2], laRow[2], laRow[3], ldStart.AddDays((int)laRow[4] - 1), laRow[5], laRow[6], laRow[7], laRow[8], laRow[9], "A");
            return Db.Session(tcFirm, tcBranchid);
        }

        /// <summary>
        /// Convert.ToInt32 copes with the ID column coming back as a decimal.
        /// </summary>
        private static string Ids(DataTable toRows) => string.Join(",", toRows.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["ID"])).OrderBy(i => i));

        private static DataTable Run(ldclasslibrary toSession, int tnAngle, int tnYear, string tcScrips, string tcClients, bool tlIgnoredate, string tcRecordtype) =>
            new Register().getMarginPledgeregister(tnAngle, toSession, new DateTime(tnYear, 1, 1), new DateTime(tnYear, 1, 31), tcScrips, tcClients, tlIgnoredate, tcRecordtype);

        [Theory]
        [InlineData("BOTH", 2001, "1,3,4")]
        [InlineData("PLEDGE", 2002, "1,4")]
        [InlineData("MARGIN", 2003, "3")]
        [InlineData("NET-OFF", 2004, "2,4")]
        [InlineData("ALL", 2005, "1,2,3,4")]
        public void TheRecordtypePicksThePledgesOfTheDateRange(string tcRecordtype, int tnYear, string tcIds)
        {
            // Appending the record type gives each theory case its own firm.
            ldclasslibrary loSession = Seed("7D" + tcRecordtype, tnYear);

            DataTable loRows = Run(loSession, 1, tnYear, null, null, false, tcRecordtype);

            Assert.Equal(tcIds, Ids(loRows));
            // The message counts the rows: "1,3,4" gives "Total No of Records Fetch 3".
            Assert.Equal("Total No of Records Fetch " + tcIds.Split(',').Length, loSession.gcErrormessage);
            // PREVSTATUS is expected to be "->" followed by the seeded status A.
            Assert.Equal("->A", loRows.Rows[0]["PREVSTATUS"]);
        }

        [Fact]
        public void OtherAnglesJoinTheScripmaster()
        {
            ldclasslibrary loSession = Seed("7E", 2006);

            DataTable loRows = Run(loSession, 2, 2006, null, "SUBX", false, "PLEDGE");

            Assert.Equal("1,4", Ids(loRows));
            DataRow loRow = loRows.Select("ID = 1")[0];
            // TOTQTY is expected as the string "5" here, while SECURITYNAME and CURRBAL come from
            // SCRIPMASTER.
            Assert.Equal(("Scrip 7E", 9m, "5"), (loRow["SECURITYNAME"], loRow["CURRBAL"], loRow["TOTQTY"]));
        }

        [Fact]
        public void ScripAndClientFiltersWithoutDates()
        {
            ldclasslibrary loSession = Seed("7F", 2000);

            // The pledges are seeded in 2000 but the range is 2024. With ignore-dates set, pledge
            // 5 counts, and the INE7F filter drops pledge 3. The client list is comma-separated
            // and includes the firm's subbroker.
            DataTable loRows = Run(loSession, 1, 2024, "INE7F", "SB7F,SBX", true, "ALL");

            Assert.Equal("1,2,4,5", Ids(loRows));
        }

        [Theory]
        [InlineData(1, 2007, "1,3")]
        [InlineData(0, 2008, "2,4")]
        public void BranchLoginsSeeTheirBranches(int tnSubho, int tnYear, string tcIds)
        {
            ldclasslibrary loSession = Seed("7G" + tnSubho, tnYear, "B7");
            loSession.gnSubho = tnSubho;
            loSession.gaSubbranchho = new[] { "BR1", "" };
            loSession.gcBranchcode = "BR2";

            // With gnSubho 1 the sub-branch list BR1 gives pledges 1 and 3. With gnSubho 0 the
            // login's own branch, BR2, gives 2 and 4.
            Assert.Equal(tcIds, Ids(Run(loSession, 1, tnYear, null, null, false, "ALL")));
        }

        [Fact]
        public void AFamilyLoginSeesItsFamiliesInItsBranches()
        {
            ldclasslibrary loSession = Seed("7H", 2009, "B7");
            Db.Exec("UPDATE PLEDGEREGISTER SET FAMILYCODE = 'FA' WHERE FIRMNUMBER = '7H' AND ID IN (1, 2)");
            Db.Exec("UPDATE V_PR_DETAILS SET FAMILYCODE = 'FB' WHERE FIRMNUMBER = '7H'");
            (loSession.gnSubho, loSession.gnFamilyfilter) = (1, 1);
            (loSession.gaSubbranchho, loSession.gaSubbranchcode) = (new[] { "BR1", "BR2" }, new[] { "FA", "FB" });

            // Families FA (pledges 1 and 2) and FB (pledge 4) are both listed. Pledge 3 has no
            // family code and drops out.
            Assert.Equal("1,2,4", Ids(Run(loSession, 1, 2009, null, null, false, "ALL")));
        }

        [Fact]
        public void ANullRecordtypeReturnsNull()
        {
            ldclasslibrary loSession = Db.Session("7D");

            // A null record type is expected to give null and an "Error System: " message rather
            // than an exception.
            Assert.Null(Run(loSession, 1, 2024, null, null, false, null));
            Assert.StartsWith("Error System: ", loSession.gcErrormessage);
        }
    }
}
