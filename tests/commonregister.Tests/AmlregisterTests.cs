/*
 * Tests Register.getAmlregister against rows that the static constructor inserts once. Run calls
 * it for the fixed day 2024-03-05 with optional branch, region and zone filters. Firms reduces the
 * resulting table to its SK1 values in row order. Between them, the tests check the listed firms
 * and their columns, each filter, what a branch login sees, a Thai culture, and the error message
 * for a badly quoted filter.
 */
using System;
using System.Data;
using System.Linq;
using Ldcommon;
using Xunit;

namespace commonregister.Tests
{
    public class AmlregisterTests
    {
        /// <summary>
        /// A static constructor runs once, before the class is first used, so every test reads the
        /// same seeded rows. Firms 5BF2, 5BF3 and 5BF5 are seeded too, but no expected result lists
        /// them.
        /// </summary>
        static AmlregisterTests()
        {
            // Each tuple holds firm, branch, plan, status and package expiry. Plan goes into
            // FIRMMP.STATUSACT and status into FIRMD.STATUSACT. The arguments fill the :name
            // placeholders in the order they appear.
            foreach ((string lcFirm, string lcBranch, int lnPlan, int lnStatus, string lcExpiry) in new[] { ("5BF1", "5BB1", 3, 2, "2030-01-01"), ("5BF3", "5BB3", 3, 2, "2030-01-01"), ("5BF4", "5BB2", 41, 2, "2020-01-01"), ("5BF5", "5BB1", 3, 3, "2020-01-01") })
            {
                Db.Exec("INSERT INTO AMS (PRIVATENO, AMSDESC, SEQNUM, CLEARATOB, CR_MODE) VALUES (:f, 0, 100, DATE '2024-01-02', '1')", lcFirm);
                Db.Exec("INSERT INTO FIRMD (FIRMNUMBER, BRANCH, STATUSACT, PACKAGEEXPIRYDATE) VALUES (:f, :b, :s, :e)", lcFirm, lcBranch, lnStatus, DateTime.Parse(lcExpiry));
                Db.Exec("INSERT INTO FIRMMP (FIRMNUMBER, STATUSACT) VALUES (:f, :s)", lcFirm, lnPlan);
            }
            Db.Exec("INSERT INTO AMS (PRIVATENO, AMSDESC, SEQNUM) VALUES ('5BF2', 0, 300)");
            Db.Exec("INSERT INTO FIRMOTHER (FIRMNUMBER, ASSETTYPE, ORDERACCDATE, CANCEL, MASTER, FIRMNAME) VALUES ('5BF1', 'A', DATE '2024-01-01', DATE '2020-01-01', '5BM', 'Firm One')");
            Db.Exec("INSERT INTO FIRMD (FIRMNUMBER, NEWIC) VALUES ('5BM', 'IC9')");
            foreach ((string lcBranch, string lcRegion, string lcZone) in new[] { ("5BB1", "R1", "Z1"), ("5BB2", "R2", "Z2"), ("5BB3", "020", "Z1") })
                Db.Exec("INSERT INTO BRANCH (BRANCHCODE, REGCODE, ZONECODE, BMID) VALUES (:b, :r, :z, 'BM1')", lcBranch, lcRegion, lcZone);
            Db.Exec("INSERT INTO BMGROUP (BMID, BMGROUP) VALUES ('BM1', 'G1')");
            Db.Exec("INSERT INTO SUBBRANCH VALUES ('5BB2', '5B', 'TESTER')");
            Db.Exec("INSERT INTO GTEE_CHEQUE (FIRMNUMBER, CHEQNO, DESCRIPTION) VALUES ('5BF1', 'DCG-003/2', 'DCG-003 a')");
            Db.Exec("INSERT INTO GTEE_CHEQUE (FIRMNUMBER, CHEQNO, DESCRIPTION) VALUES ('5BF1', 'DCG-003/1', 'DCG-003 b')");
            Db.Exec("INSERT INTO FINPROD VALUES ('0', 'U', 'T9')");
            Db.Exec("INSERT INTO ODSENT (CODE, DESCRIP, DECISION) VALUES ('0', 'EVALSCORE', 'A')");
            Db.Exec("INSERT INTO ODSENT (CODE, DESCRIP, UNDERBR, WHENINSERTED) VALUES ('0', 'ACTIVATION', '96X', DATE '2024-02-01')");
        }

        /// <summary>
        /// Each filter flag is 1 when its value is null and 0 otherwise. For example, Run(s, null,
        /// "'R1'") passes 1, null, 0, "'R1'", 1, null after the session.
        /// </summary>
        private static DataTable Run(ldclasslibrary toSession, string tcBranch = null, string tcRegion = null, string tcZone = null) =>
            new Register().getAmlregister(1, new DateTime(2024, 3, 5), toSession, tcBranch == null ? 1 : 0, tcBranch, tcRegion == null ? 1 : 0, tcRegion, tcZone == null ? 1 : 0, tcZone);

        /// <summary>
        /// The SK1 values are joined with single spaces, so an expected "5BF1 5BF4" fixes both the
        /// row count and the order.
        /// </summary>
        private static string Firms(DataTable toRows) => string.Join(" ", toRows.Rows.Cast<DataRow>().Select(r => r["SK1"]));

        [Fact]
        public void ListsTheActivatedFirmsWithTheirDetails()
        {
            ldclasslibrary loSession = Db.Session("5B");

            DataTable loRows = Run(loSession);

            Assert.Equal("5BF1 5BF4", Firms(loRows));
            DataRow loFirst = loRows.Rows[0];
            // The listed columns of the first row are compared in order. Numeric columns are
            // expected as decimals, such as 26m, and an empty GROUPCODE2 as DBNull.
            Assert.Equal(new object[] { 26m, "Firm One", "IC9", "A", "G1", "Check", "Y", "Amsline", "T9", "96X", "PROBA-FA", DBNull.Value },
                new[] { "STATUSACT", "FIRMNAME", "NEWIC", "ASSETTYPE", "GROUPCODE", "CHEQUE2", "ATOB1", "CR_MODE", "FIRMTEAM", "INTRODUCER", "INTRODUCINGSOURCE", "GROUPCODE2" }.Select(c => loFirst[c]));
            Assert.Equal(41m, loRows.Rows[1]["STATUSACT"]);
            Assert.Equal("OTHERS", loRows.Rows[1]["GROUPCODE2"]);
            Assert.Equal("Total rows loaded: 2", loSession.gcErrormessage);
        }

        [Theory]
        [InlineData("'5BB1'|'5BB2'", null, null, "5BF1 5BF4")]
        [InlineData(null, "'R1'", null, "5BF1")]
        [InlineData(null, null, "'Z2'", "5BF4")]
        public void TheBranchRegionAndZoneFiltersNarrowTheRows(string tcBranch, string tcRegion, string tcZone, string tcExpected)
        {
            Assert.Equal(tcExpected, Firms(Run(Db.Session("5B"), tcBranch, tcRegion, tcZone)));
        }

        [Theory]
        [InlineData("200900999", 0, "", "5BF1 5BF4")]
        [InlineData("21", 0, "", "5BF1")]
        [InlineData("21", 1, "5BB1|5BB2|", "5BF1 5BF4")]
        [InlineData("21", 1, "5BB2", "5BF4")]
        [InlineData("21", 1, null, "5BF4")]
        public void ABranchLoginSeesOnlyItsBranches(string tcBranchid, int tnSubho, string tcSubbranches, string tcExpected)
        {
            ldclasslibrary loSession = Db.Session("5B", tcBranchid);
            (loSession.gcBranchcode, loSession.gnSubho) = ("5BB1", tnSubho);
            // A null case passes 76 entries of "X" instead of a split list.
            loSession.gaSubbranchho = tcSubbranches?.Split('|') ?? Enumerable.Repeat("X", 76).ToArray();

            Assert.Equal(tcExpected, Firms(Run(loSession)));
        }

        [Fact]
        public void AThaiCultureReadsTheSameDay()
        {
            // The same query run under the th-TH culture must give the same firms as the default
            // culture.
            Assert.Equal("5BF1 5BF4", Db.InCulture("th-TH", () => Firms(Run(Db.Session("5B")))));
        }

        [Fact]
        public void AnUnquotedTextFilterEndsInTheErrorMessage()
        {
            ldclasslibrary loSession = Db.Session("5B");

            // An unquoted branch value gives no table at all; the session's error message then
            // starts with "Internal Server Error:".
            Assert.Null(Run(loSession, "5BB1"));
            Assert.StartsWith("Internal Server Error:", loSession.gcErrormessage);
        }
    }
}
