/*
 * Tests Register.getCourierregister on courier transactions of firm 5A, which the static
 * constructor seeds once. Run turns four optional filters (client, branch, region, zone) into
 * pairs: a null filter is sent as flag 1 with a null value, and a given filter as flag 0 with that
 * value. The seed has D1 twice in January, D2 in January, D3 in February and D4 in group 80, and
 * only D1 and D2 are expected, grouped by document. Further tests cover each filter, branch and
 * sub-branch logins, a Thai culture and a closed connection.
 */
using System;
using System.Data;
using System.Linq;
using Ldcommon;
using Xunit;

namespace commonregister.Tests
{
    public class CourierregisterTests
    {
        static CourierregisterTests()
        {
            Db.Exec("INSERT INTO SC_CLASS_MASTER VALUES ('K5A')");
            // These rows tie users to branches; one row is for the firm code "5A" itself.
            Db.Exec("INSERT INTO FA_BRANCH (BRANCHCODE, USER_ID) VALUES ('5AB1', 'TESTER')");
            Db.Exec("INSERT INTO FA_BRANCH (BRANCHCODE, USER_ID) VALUES ('5AB2', 'OTHER')");
            Db.Exec("INSERT INTO FA_BRANCH (BRANCHCODE, USER_ID) VALUES ('5A', 'TESTER')");
            foreach ((string lcDoc, string lcGroup, string lcDate, string lcClient, string lcBranch, decimal lnCharge) in new[] {
                ("D1", "90", "2024-01-05 09:00", "C01", "1", 10m), ("D1", "90", "2024-01-31 23:00", "C01", "1", 5m), ("D2", "90", "2024-01-20 00:00", "C02", "2", 7m),
                ("D3", "90", "2024-02-01 00:00", "C01", "1", 1m), ("D4", "80", "2024-01-10 00:00", "C01", "1", 1m) })
                Db.Exec("INSERT INTO FA_TRANS_MASTER (FIRMNUMBER, TRANSDATE, FGROUP, TGROUP, CLASSCODE, ZONESHO, BRANCHSHO, BRANCHCODE, REGIONSHO, SERIALID, DOCUMENTNO, CLENTCODE, CLNTNAME, CHARGEAMT) " +
                    "VALUES ('5A', :d, :g, 'T', 'K5A', :z, :s, :b, :r, 'S', :doc, :c, 'Name' || :c, :a)",
                    DateTime.Parse(lcDate), lcGroup, "ZN" + lcBranch, "S0" + lcBranch, "5AB" + lcBranch, "R" + lcBranch, lcDoc, lcClient, lcClient, lnCharge);
        }

        private static DataTable Run(ldclasslibrary toSession, params string[] taFilters) =>
            new Register().getCourierregister(1, new DateTime(2024, 1, 1), new DateTime(2024, 1, 31), toSession,
                taFilters[0] == null ? 1 : 0, taFilters[0], taFilters[1] == null ? 1 : 0, taFilters[1], taFilters[2] == null ? 1 : 0, taFilters[2], taFilters[3] == null ? 1 : 0, taFilters[3]);

        /// <summary>
        /// Documents are joined with spaces in the order the table returns them, so the tests also
        /// check the order.
        /// </summary>
        private static string Documents(DataTable toRows) => string.Join(" ", toRows.Rows.Cast<DataRow>().Select(r => r["DOCUMENTNO"]));

        [Fact]
        public void GroupsTheFirmsCourierTransactionsOfTheRangeByDocument()
        {
            ldclasslibrary loSession = Db.Session("5A");

            DataTable loRows = Run(loSession, null, null, null, null);

            Assert.Equal("D1 D2", Documents(loRows));
            Assert.Equal(15m, loRows.Rows[0]["CHARGEAMT"]);
            Assert.Equal("NameC01", loRows.Rows[0]["CLNTNAME"]);
            Assert.Equal(new DateTime(2024, 1, 31, 23, 0, 0), loRows.Rows[0]["TRANSDATE"]);
            // The expected dealer total joins the zone and the branch code with slashes.
            Assert.Equal("ZN1/01/5AB1", loRows.Rows[0]["DEALERTOTAL"]);
            Assert.Equal("202401-20", loRows.Rows[0]["PAYMDATE"]);
            // The message begins "Retrieved Successfully" and ends with the row count 2.
            Assert.Equal("Retrieved Successfully [\u0e23\u0e32\u0e22\u0e01\u0e32\u0e23 2", loSession.gcErrormessage);
        }

        [Theory]
        [InlineData("C01*", null, null, null, "D1")]
        [InlineData(null, "S02*", null, null, "D2")]
        [InlineData(null, null, "R1", null, "D1")]
        [InlineData(null, null, null, "ZN2", "D2")]
        public void EachFilterNarrowsTheRows(string tcClient, string tcBranch, string tcRegion, string tcZone, string tcExpected)
        {
            Assert.Equal(tcExpected, Documents(Run(Db.Session("5A"), tcClient, tcBranch, tcRegion, tcZone)));
        }

        [Theory]
        [InlineData("3999999999", 1, "5AB2|", 0, "D1 D2")]
        [InlineData("31", 1, "5AB2|", 0, "D2")]
        [InlineData("31", 1, "5AB1|5AB2|", 1, "D1")]
        [InlineData("31", 1, "5AB2", 0, "D2")]
        [InlineData("31", 0, "", 0, "D1")]
        [InlineData("31", 1, null, 0, "")]
        public void ABranchLoginSeesOnlyItsSubBranches(string tcBranchid, int tnSubho, string tcSubbranches, int tnFamily, string tcExpected)
        {
            ldclasslibrary loSession = Db.Session("5A", tcBranchid);
            loSession.gcBranchcode = "5AB1";
            loSession.gnSubho = tnSubho;
            loSession.gnFamilyfilter = tnFamily;
            // A null list becomes 76 copies of "X", none of which is a branch, so no documents are
            // expected.
            loSession.gaSubbranchho = tcSubbranches?.Split('|') ?? Enumerable.Repeat("X", 76).ToArray();
            loSession.gaSubbranchcode = new[] { "5AB1" };

            Assert.Equal(tcExpected, Documents(Run(loSession, null, null, null, null)));
            // An empty result still reports "Retrieved Successfully".
            Assert.StartsWith("Retrieved Successfully", loSession.gcErrormessage);
        }

        [Fact]
        public void AThaiCultureReadsTheSameRange()
        {
            // th-TH uses the Thai Buddhist calendar by default, and the same two documents must
            // still be found.
            Assert.Equal("D1 D2", Db.InCulture("th-TH", () => Documents(Run(Db.Session("5A"), null, null, null, null))));
        }

        [Fact]
        public void ClosedConnectionReturnsNullWithE179()
        {
            ldclasslibrary loSession = Db.Session("5A");
            loSession.gcConn.Close();

            Assert.Null(Run(loSession, null, null, null, null));
            // A closed connection yields null and exactly "E179: ".
            Assert.Equal("E179: ", loSession.gcErrormessage);
        }
    }
}
