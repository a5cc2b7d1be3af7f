/*
 * Tests Register.getStockregister against rows that the static constructor seeds once. The seed
 * has a head office with two branches, one scrip, two DPs, three clients spread over branches,
 * sub-branches and families, and five settlement rows split between two tables. Run fixes the
 * range to March 2024 and turns a blank client or DP filter into a flag of 1. Clients reduces the
 * result to a sorted, comma-joined list of client codes, so each case compares one string. Session
 * fields set before Run decide which clients a branch login sees.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace commonregister.Tests
{
    public class StockregisterTests
    {
        /// <summary>
        /// The runtime runs a static constructor once, before the type is first used, so every test
        /// shares this seed and none of them inserts rows of its own.
        /// </summary>
        static StockregisterTests()
        {
            Db.InsertRow("TBBBRANCH_PK", "4A", "B99999", null, "ADMIN", "Head office", null);
            Db.InsertRow("TBBBRANCH_PK", "4A", "B00001", "B99999", "ADMIN", "Branch one", null);
            Db.InsertRow("TBBBRANCH_PK", "4A", "B00002", "B99999", "ADMIN", "Branch two", null);
            Db.InsertRow("TBBFIRM_MAST", "4A", "N");
            Db.InsertRow("TBBSTATUSNAME_MAST", "A4", "Y");
            Db.InsertRow("TBBSCRIPCAT_MAST", "CAT4", "Four Ltd", "Equity", 10);
            Db.InsertRow("TBBSCRIP_MAST", "S4", "A4", "CAT4", "FOUR");
            Db.InsertRow("TBBTRASFRAGENT_MAST", "TF4", "4A", "Registrar four");
            Db.InsertRow("TBBISIN_MAST", "IS4", "4A", "A4", "INE004A01", "BRX");
            foreach (string lcDp in new[] { "IN300214", "IN300999" }) Db.InsertRow("TBBDP_MAST", lcDp, new DateTime(2024, 1, 1), "Pune", "411001");
            // client, branch, sub-branch, family
            foreach ((string c, string b, string s, string f) in new[] { ("C1", "B00001", "SB1", "F1"), ("C2", "B00002", "SB2", "F2"), ("C3", "B00001", "SB1", "F3") })
                Db.InsertRow("TBWCLIENT_DETAILS (WM_CCLIENTCODE_CA, WM_CNAME_CA, WM_SBRIID_CA, WM_CFIRMNO_CA, WM_CSTATCDE_CA, WM_CBRANCHCD_CA, WM_WSUBB_CA, WM_FMLY_CA)", c, "Name " + c, "SB", "4A", "A4", b, s, f);
            // The actual date is 29 Feb 2024 plus d days, which leap-year arithmetic puts on 5, 6,
            // 1 and 31 March and 9 April. So the last C1 row falls outside the March range and
            // should not be returned.
            foreach ((string t, string c, string dp, int d, decimal begin, decimal end) in new[] { ("TBSBO_SETTOCCUR_TRN", "C1", "IN300214", 5, 10.1234m, -2m),
                ("TBSBO_SETTOCCUR_TRN", "C2", "IN300999", 6, 4m, 4m), ("TBHBOFMSETTOCCUR_TRN", "C2", "IN300999", 1, 7m, 7m), ("TBSBO_SETTOCCUR_TRN", "C3", "IN300214", 31, 1m, 1m),
                ("TBSBO_SETTOCCUR_TRN", "C1", "IN300214", 40, 9m, 9m) })
                Db.InsertRow(t + " (WM_CFIRMNO_CA, WM_CCD_CA, WM_CSCRIPID_CA, WM_CSTATCDE_CA, WM_CTFCODE_CA, WM_SISINID_CA, WM_CDPID_CA, WM_SBRIID_CA, WM_DUSRTRCKDT_DT, WM_DACTUSDT_DT, WM_DCLOSED_DT, WM_NBEGBAL_NU, WM_NENDBAL_NU)",
                    "4A", c, "S4", "A4", "TF4", "IS4", dp, "SB", new DateTime(2024, 1, 1), new DateTime(2024, 2, 29).AddDays(d), new DateTime(2024, 3, 20), begin, end);
        }

        /// <summary>
        /// A flag is 1 only when its matching filter string is empty. An empty filter therefore
        /// means all clients or all DPs.
        /// </summary>
        private static DataTable Run(Ldcommon.ldclasslibrary loSession, string tcClient = "", string tcDpid = "", int tnCorpreason = 0) =>
            new Register().getStockregister("", tcClient == "" ? 1 : 0, 1, tcDpid == "" ? 1 : 0, tcClient, "", "", tcDpid, "", new DateTime(2024, 3, 1), new DateTime(2024, 3, 31), loSession, tnCorpreason, 1, "");

        /// <summary>
        /// Duplicates are kept, so a client with two rows appears twice in the joined string.
        /// </summary>
        private static string Clients(DataTable loRows) => string.Join(",", loRows.Rows.Cast<DataRow>().Select(r => (string)r["WM_CCD_CA"]).OrderBy(c => c));

        [Fact]
        public void HeadOfficeGetsTheBalancesOfBothSettlementTablesInTheRange()
        {
            var loSession = Db.Session("4A", "B99999");

            DataTable loRows = Run(loSession);

            // C2 appears twice because it has one row in each settlement table; C1 appears once
            // because its April row is out of range.
            Assert.Equal("C1,C2,C2,C3", Clients(loRows));
            DataRow loC1 = loRows.Select("WM_CCD_CA = 'C1'")[0];
            // The seeded begin balance of 10.1234 is expected back as 10.123, which means the
            // result is held to three decimal places.
            Assert.Equal((10.123m, "CLOSE", new DateTime(2024, 3, 20), "Name C1", "Registrar four", "B00001"),
                ((decimal)loC1["WM_NBEGBAL_NU"], (string)loC1["WM_CCLOSEDSTATUS_CA"], (DateTime)loC1["WM_DCLOSED_DT"], (string)loC1["WM_CNAME_CA"], (string)loC1["WM_CSREGMST_CA"], (string)loC1["WM_CBRNCHCD_CA"]));
            Assert.Equal(new[] { "PENDING" }, loRows.Select("WM_CCD_CA = 'C2'").Select(r => (string)r["WM_CCLOSEDSTATUS_CA"]).Distinct());
            // The session message reports the four rows that were filled.
            Assert.Equal("FillRecords() : End filling DataRecord(s) into moDatatable.Rows.Count = 4", loSession.gcErrormessage);
        }

        [Theory]
        [InlineData(0, 0, "C1,C3")]   // the login's own sub-branch
        [InlineData(1, 0, "C1,C3")]   // its list of sub-branches
        [InlineData(1, 1, "C3")]      // and of families
        public void ABranchLoginSeesItsSubtreeAndSubBranches(int tnSubho, int tnFamily, string tcClients)
        {
            // A login at branch B00001 under sub-branch SB1 covers C1 and C3 but not C2, which is
            // in B00002.
            var loSession = Db.Session("4A", "B00001");
            loSession.gcBranchcode = "SB1";
            (loSession.gnSubho, loSession.gnFamilyfilter) = (tnSubho, tnFamily);
            // The lists hold one matching code, one unmatched code and a blank entry. Only SB1 and
            // F3 can select seeded clients.
            loSession.gaSubbranchho = new[] { "SB1", "SB9", "" };
            loSession.gaSubbranchcode = new[] { "F3", "F9", "" };

            Assert.Equal(tcClients, Clients(Run(loSession)));
        }

        [Fact]
        public void FullListsWithNoBlankEntryAreClosedToo()
        {
            var loSession = Db.Session("4A", "B00001");
            (loSession.gnSubho, loSession.gnFamilyfilter) = (1, 1);
            // These are the same lists as in the last theory case without the blank entry, and
            // they are expected to give the same single client.
            loSession.gaSubbranchho = new[] { "SB1", "SB9" };
            loSession.gaSubbranchcode = new[] { "F3", "F9" };

            Assert.Equal("C3", Clients(Run(loSession)));
        }

        [Theory]
        [InlineData("IN ('C3')", "", "C3")]
        [InlineData("", "IN ('IN300214')", "C1,C3")]
        public void TheClientAndDpFiltersNarrowTheRows(string tcClient, string tcDpid, string tcClients)
        {
            // The client and DP filters are passed as SQL IN fragments rather than bare codes.
            Assert.Equal(tcClients, Clients(Run(Db.Session("4A", "B99999"), tcClient, tcDpid)));
        }

        [Fact]
        public void AnEndBeforeTheStartReturnsNull()
        {
            var loSession = Db.Session("4A", "B99999");

            // The end date here is one day before the start, so no table comes back and the reason
            // is left on the session.
            Assert.Null(new Register().getStockregister("", 1, 1, 1, "", "", "", "", "", new DateTime(2024, 3, 2), new DateTime(2024, 3, 1), loSession, 0, 1, ""));
            Assert.Equal("End date shouldn't be less than start date", loSession.gcErrormessage);
        }
    }
}
