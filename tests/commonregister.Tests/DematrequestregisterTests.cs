/*
 * Seeds five demat account requests for firm 4B, then checks what Register.getDematrequestregister
 * returns for 1–31 March 2024 under different logins. The static constructor writes each request
 * into both request views along with lookup rows: the DP header, the DP type mapping, maker and
 * checker names, a DCLIENT row for K5 and the tester's branches BR1 and BR2. Run fixes the range
 * and Clients reduces a result to sorted, comma-joined client codes, so each test compares one
 * string. The tests differ only in the session fields they set: branch, sub-branch list and the
 * cross-dealer or sub-family filter.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace commonregister.Tests
{
    public class DematrequestregisterTests
    {
        /// <summary>
        /// Runs once, before the first test of the class, so every test reads the same rows.
        /// Effective dates count from 29 February 2024. K1 (5) falls on 5 March, K5 (8) on 8 March
        /// and K4 (40) on 9 April, which is outside the range. K5 is in range but no test expects
        /// it; it is the only client with a DCLIENT row.
        /// </summary>
        static DematrequestregisterTests()
        {
            // client, branch, effective date, access, lodged, approval, dealer, current dealer, sub-family
            foreach ((string c, string b, int d, int? a, int? l, int? p, string dl, string cd, string sf) in new[] {
                ("K1", "BR1", 5, (int?)1, (int?)null, (int?)1, "D1", "D9", "SF1"), ("K2", "BR2", 6, null, 1, null, "D8", "D1", "SF2"), ("K3", "BR3", 7, null, null, null, "D7", "D7", "SF3"),
                ("K4", "BR1", 40, 1, 1, 1, "D1", "D1", "SF1"), ("K5", "BR1", 8, 1, 1, 1, "D1", "D1", "SF1") })
            {
                // The account type " IND " is padded, yet K1 expects DPTYPE1 "CD" from the IND
                // mapping row, so the padding is expected not to stop the match.
                Db.InsertRow("VW_DEMATACCOUNTREQUEST_FT2 (FIRMNUMBER, CLIENTCODE, DPTYPE, SUBBROKER_CODE, BRANCHCODE, EFFECTIVEDATE, MAKERID, CHECKERID, ENTRYDATE, BLOGGEDRDEALERACCESS, BLODGEDBYCLIENTORTO, BLCUSTOMERAPPROVAL, ACCOUNTTYPECODE, DEALERCODE, CUR_DEALER_CODE, SUBFAMILY_CODE)",
                    "4B", c, "CDSL", "SB", b, new DateTime(2024, 2, 29).AddDays(d), "MK", "CK", new DateTime(2024, 3, 4), a, l, p, " IND ", dl, cd, sf);
                Db.InsertRow("VW_DEMATACCOUNTREQUEST (FIRMNUMBER, CLIENTCODE, USERNAME)", "4B", c, "User " + c);
            }
            Db.InsertRow("VW_DPHEADERDETAILS", "4B", "CDSL", "SB", "4S", "Ship firm", 1, new DateTime(2024, 12, 31));
            Db.InsertRow("ACCOUNTSLOCALCODEMAPPING", "CD", 1, "DP TYPE", "IND", "4B");
            // The checker's row is filed under firm "0", not 4B, yet K1 still expects CHECKERNAME
            // "Checker".
            Db.InsertRow("SYSCMUSERNEW_VW", "Maker", "4B", "MK");
            Db.InsertRow("SYSCMUSERNEW_VW", "Checker", "0", "CK");
            Db.InsertRow("DCLIENT", "K5", "4B", "5");
            // These two rows are the only source of BR1 and BR2 in the 76-entry case, where every
            // sub-branch entry is "X".
            Db.InsertRow("VW_USERBRANCHES", "BR1", "4B", "TESTER");
            Db.InsertRow("VW_USERBRANCHES", "BR2", "4B", "TESTER");
        }

        private static DataTable Run(Ldcommon.ldclasslibrary loSession, int tnAngle = 1, string tcClient = "") =>
            new Register().getDematrequestregister(tnAngle, new DateTime(2024, 3, 1), new DateTime(2024, 3, 31), loSession, tcClient);

        private static string Clients(DataTable loRows) => string.Join(",", loRows.Rows.Cast<DataRow>().Select(r => (string)r["CLIENTCODE"]).OrderBy(c => c));

        [Fact]
        public void ListsTheRequestsInTheRangeWithStatusNamesAndDpHeader()
        {
            var loSession = Db.Session("4B");

            DataTable loRows = Run(loSession);

            Assert.Equal("K1,K2,K3", Clients(loRows));
            // K1, K2 and K3 differ only in their access, lodged and approval flags, and are
            // expected to come back with statuses 1, 2 and 4.
            Assert.Equal(new[] { 1m, 2m, 4m }, loRows.Rows.Cast<DataRow>().OrderBy(r => r["CLIENTCODE"]).Select(r => (decimal)r["DEALER_INSTA_STATUS"]));
            DataRow loK1 = loRows.Select("CLIENTCODE = 'K1'")[0];
            // MAKERDATE1 is expected to be the entry date, 4 March, not the effective date.
            Assert.Equal(("User K1", "Maker", "Checker", "CD", "Ship firm", new DateTime(2024, 3, 4)),
                ((string)loK1["USERNAME"], (string)loK1["MAKERNAME"], (string)loK1["CHECKERNAME"], (string)loK1["DPTYPE1"], (string)loK1["SHIP_INSTA_FIRM_NAME"], (DateTime)loK1["MAKERDATE1"]));
            Assert.Equal("Data fetched:3", loSession.gcErrormessage);
        }

        [Fact]
        public void AnotherSelectionTakesOnlyTheClient()
        {
            // With angle 2 and client K2, only that client is expected, out of the three in range.
            Assert.Equal("K2", Clients(Run(Db.Session("4B"), 2, "K2")));
        }

        [Theory]
        [InlineData(0, 3, "", "K3")]           // the login's own branch
        [InlineData(1, 3, "", "K1,K2,K3")]     // its sub-branches, one bind each
        [InlineData(1, 3, "cross", "K1,K2")]   // one dealer bind used twice
        [InlineData(1, 3, "subfamily", "K1")]
        [InlineData(1, 76, "", "K1,K2")]       // the user's branches, :pFirmnumber twice
        public void ABranchLoginSeesItsBranchesAndCodes(int tnSubho, int tnBranches, string tcFilter, string tcClients)
        {
            var loSession = Db.Session("4B", "H1");
            loSession.gcBranchcode = "BR3";
            loSession.gnSubho = tnSubho;
            // The three-branch list ends in a blank entry. The other list repeats "X", so no
            // client branch is in it.
            loSession.gaSubbranchho = tnBranches == 3 ? new[] { "BR1", "BR2", "BR3", "" } : Enumerable.Repeat("X", tnBranches).ToArray();
            (loSession.gnCrossdealerfilter, loSession.gnSubFamilyfilter) = (tcFilter == "cross" ? 1 : 0, tcFilter == "subfamily" ? 1 : 0);
            // Cross-dealer case: K1 has dealer D1 and K2 has current dealer D1, while K3 has
            // neither, so "K1,K2" means a match on either dealer field. Sub-family SF1 also covers
            // K4 and K5, but those two are already out.
            loSession.gaSubbranchcode = new[] { tcFilter == "cross" ? "D1" : "SF1", "" };

            Assert.Equal(tcClients, Clients(Run(loSession)));
        }

        [Fact]
        public void FullListsWithNoBlankEntryAreClosedToo()
        {
            var loSession = Db.Session("4B", "H1");
            (loSession.gnSubho, loSession.gnSubFamilyfilter) = (1, 1);
            // Neither list ends in a blank entry. Sub-family SF1 still narrows the result to K1.
            loSession.gaSubbranchho = new[] { "BR1", "BR2", "BR3" };
            loSession.gaSubbranchcode = new[] { "SF1" };

            Assert.Equal("K1", Clients(Run(loSession)));
        }
    }
}
