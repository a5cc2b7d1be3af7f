/*
 * Tests Register.getPhysicalregister on policy rows that the static constructor writes once for
 * the class. Firm 5C rows serve the status, date and branch checks, and firm 5CF rows the
 * cross-dealer, team-leader and introducer filters. Each case sets login fields on a fresh session
 * and compares the policy keys in row order, also under the th-TH culture and on a closed
 * connection.
 */
using System;
using System.Data;
using System.Linq;
using Ldcommon;
using Xunit;

namespace commonregister.Tests
{
    public class PhysicalregisterTests
    {
        static PhysicalregisterTests()
        {
            Db.Exec("INSERT INTO ORW_USER_REVIEW_SUBS VALUES ('K1', 'RGMRPOT')");
            Db.Exec("INSERT INTO AHS_FIRM VALUES ('5C', 'U1')");
            // Dates are dd-MM-yyyy text. P3 has status 2, P4 is dated February and P5 December
            // 2023, so only P1 and P2 fall within a January run.
            foreach ((string lcPolicy, int lnStatus, string lcDate, string lcSub) in new[] { ("P2", 3, "20-01-2024", "K2"), ("P1", 1, "05-01-2024", "K1"), ("P3", 2, "10-01-2024", "K1"), ("P4", 5, "05-02-2024", "K1"), ("P5", 1, "15-12-2023", "K2") })
                Db.Exec("INSERT INTO ARF_POLICY_OVERVIEW (FIRM_NO, PLCY_KEY_NO, POL_STATUS, POL_STATUS_CHANGE_DATE, SUB_KEY, UP_WRIT_ARTF, TM_LDR_CODE_NO) VALUES ('5C', :p, :s, :d, :k, 'U1', '1')", lcPolicy, lnStatus, lcDate, lcSub);
            foreach ((string lcPolicy, string lcSub, string lcFo, string lcDate) in new[] { ("Q1", "K1", null, "11-01-2024"), ("Q2", "K2", "K2", "12-01-2024"), ("Q3", "00000", null, "13-01-2024"), ("Q4", "000000000000", null, "14-01-2024") })
                Db.Exec("INSERT INTO ARF_POLICY_OVERVIEW (FIRM_NO, PLCY_KEY_NO, POL_STATUS, POL_STATUS_CHANGE_DATE, SUB_KEY, SUB_CODE_FO, SUB_KEY_RSK_ADDR, SUB_CODE_RSK_ADDR_FO, DIST_CODE, TM_LDR_CODE_NO, ISSUE_AGNCY_CODE) " +
                    "VALUES ('5CF', :p, 1, :d, :k, :f, 'A', 'A', 'K1', 'K1', 'K1')", lcPolicy, lcDate, lcSub, lcFo);
        }

        private static string Policies(DataTable toRows) => string.Join(" ", toRows.Rows.Cast<DataRow>().Select(r => r["PLCY_KEY_NO"]));

        [Fact]
        public void ReturnsPoliciesOfStatus135ChangedInTheRangeInDateOrder()
        {
            ldclasslibrary loSession = Db.Session("5C");

            DataTable loRows = new Register().getPhysicalregister(1, new DateTime(2024, 1, 1), new DateTime(2024, 1, 31), loSession);

            // P1 (5 January) comes before P2 (20 January), and the status comes back as a decimal.
            Assert.Equal("P1 P2", Policies(loRows));
            Assert.Equal(3m, loRows.Rows[1]["POL_STATUS"]);
            Assert.Equal("Poliçe Sayisi-->2", loSession.gcErrormessage);
        }

        [Theory]
        [InlineData("Y01", 1, "K2|", 0, "P1 P2")]
        [InlineData("Y02", 1, "K2|", 0, "P2")]
        [InlineData("Y02", 1, "K1|K2|", 1, "P1")]
        [InlineData("Y02", 1, "K2", 0, "P2")]
        [InlineData("Y02", 0, "", 0, "P1")]
        [InlineData("Y02", 1, null, 0, "P1")]
        public void ABranchLoginSeesOnlyItsSubBranches(string tcBranchid, int tnSubho, string tcSubbranches, int tnFamily, string tcExpected)
        {
            // Branch code K1 and family code K1 meet the seeded sub keys K1 and K2. Y02 with list
            // K2 gets P2 whether or not the list ends in a blank entry, and the family filter
            // narrows K1|K2| to P1. With no sub-branch login it falls back to its own K1, a
            // 76-entry list matching nothing still gives P1, and Y01 gets both, as an unfiltered
            // run does.
            ldclasslibrary loSession = Db.Session("5C", tcBranchid);
            loSession.gcBranchcode = "K1";
            loSession.gnSubho = tnSubho;
            loSession.gnFamilyfilter = tnFamily;
            loSession.gaSubbranchho = tcSubbranches?.Split('|') ?? Enumerable.Repeat("K9", 76).ToArray();
            loSession.gaSubbranchcode = new[] { "K1" };

            Assert.Equal(tcExpected, Policies(new Register().getPhysicalregister(1, new DateTime(2024, 1, 1), new DateTime(2024, 1, 31), loSession)));
        }

        [Theory]
        [InlineData(1, 0, 0, "Q1 Q2")]
        [InlineData(0, 1, 0, "Q3")]
        [InlineData(0, 0, 1, "Q4")]
        public void TheCrossDealerTeamLeaderAndIntroducerFiltersNarrowTheRows(int tnCross, int tnTeam, int tnIntroducer, string tcExpected)
        {
            ldclasslibrary loSession = Db.Session("5CF", "Y02");
            (loSession.gnSubho, loSession.gnCrossdealerfilter, loSession.gnTeamleaderfilter, loSession.gnIntroducerfilter) = (1, tnCross, tnTeam, tnIntroducer);
            // With the same four-entry sub-branch list and dealer codes K9 and K1, each filter
            // keeps a different subset: cross-dealer keeps Q1 and Q2, team leader keeps Q3, and
            // introducer keeps Q4.
            loSession.gaSubbranchho = new[] { "K1", "K2", "00000", "000000000000" };
            loSession.gaSubbranchcode = new[] { "K9", "K1" };

            Assert.Equal(tcExpected, Policies(new Register().getPhysicalregister(1, new DateTime(2024, 1, 1), new DateTime(2024, 1, 31), loSession)));
        }

        [Fact]
        public void AThaiCultureReadsTheSameRange()
        {
            // th-TH formats dates in the Thai Buddhist calendar by default, so getting the same
            // rows shows that the range does not shift with the thread culture.
            Assert.Equal("P1 P2", Db.InCulture("th-TH", () => Policies(new Register().getPhysicalregister(1, new DateTime(2024, 1, 1), new DateTime(2024, 1, 31), Db.Session("5C")))));
        }

        [Fact]
        public void ClosedConnectionReturnsNull()
        {
            ldclasslibrary loSession = Db.Session("5C");
            loSession.gcConn.Close();

            Assert.Null(new Register().getPhysicalregister(1, DateTime.Today, DateTime.Today, loSession));
            Assert.Equal("Database Connection Not Found", loSession.gcErrormessage);
        }
    }
}
