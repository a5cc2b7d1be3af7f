/*
 * Tests Register.CuspaSmsemail, which builds one SMS text for each member's pending order. Seed
 * runs once through oSeeded and sets up two firms: 3S has no header or text template and gets the
 * plain wording, and 3T has a template with placeholders. Each firm has members M1, M2 and M3, and
 * M3 has no mobile number and is expected to get a DBNull text. The tests check both wordings
 * under two cultures, which members branch and dealer logins see, and that a bad filter or unknown
 * firm gives null with the connection cleared.
 */
using System;
using System.Data;
using System.Linq;
using Ldcommon;
using Xunit;

namespace commonregister.Tests
{
    public class CuspaSmsemailTests
    {
        // firm 3S has no order template (plain SMS lines), firm 3T has one; each has members M1 and M2 with one
        // pending order, and firm 3S a member M3 without a mobile number
        private static readonly bool oSeeded = Seed();

        private static bool Seed()
        {
            foreach ((string lcFirm, string lcHeader, string lcText) in new[] { ("3S", null, null), ("3T", "Dear #CLIENTNAME#,", "Order #ORDERNO# #SCRIP# #QTY#;") })
            {
                // Both firms share the footer " From #ORGID#" and the organisation "A&B", which
                // the expected texts show as "A&amp;B".
                Db.Exec("INSERT INTO mom.tm_sms (msi_fi_code, msi_financialyear, msi_cp_orgidentity, msi_cp_exchangetype, msi_cp_smsheader, msi_cp_smstext, msi_cp_smsfooter) VALUES (:f, '2024', 'A&B', 5, :h, :t, ' From #ORGID#')", lcFirm, lcHeader, lcText);
                foreach ((string lcMember, string lcName, string lcMobile, string lcBranch, string lcDealer, string lcScrip, int lnQty, string lcType, decimal lnAmount) in new[] {
                    ("M1", "Ann", "900", "B1", "D1", "INFY", 10, "BUY", 500m), ("M2", "Bob", "901", "B2", "D2", "TCS", 5, "CREDIT", 900.5m), ("M3", "Cy", null, "B1", "D1", "WIPRO", 1, "BUY", 50m) })
                {
                    // Member ids are prefixed with the firm code (for example "3SM1"), and branch
                    // codes are prefixed the same way below.
                    Db.Exec("INSERT INTO mom.tm_members (mpi_memberid, mpi_fi_code, mpi_cp_membername, mpi_smsmobileno) VALUES (:m, :f, :n, :p)", lcFirm + lcMember, lcFirm, lcName, lcMobile);
                    Db.Exec("INSERT INTO Orderstatement (memberid, branchcode, commonsmscheck, ordernumber, dealercode, scripname, series, quantity, settlementdate, transactiontype, amount) " +
                        "VALUES (:m, :b, 'Y', :o, :d, :s, 'EQ', :q, DATE '2024-01-15', :t, :a)", lcFirm + lcMember, lcFirm + lcBranch, "O" + lcMember, lcDealer, lcScrip, lnQty, lcType, lnAmount);
                }
            }
            // Only branch 3SB2 is registered, as active, with TESTER as its marketing value.
            Db.Exec("INSERT INTO mom.tm_branch (mbr_agn_code, mbr_agn_status, mbr_jc_entc, mbr_fi_code, mbr_marketingsubvalue) VALUES ('3SB2', 'A', '02', '3S', 'TESTER')");
            return true;
        }

        /// <summary>
        /// The default filter is passed through as an extra condition; an empty or invalid one
        /// makes the call fail.
        /// </summary>
        private static DataTable Run(ldclasslibrary toSession, string tcFilter = "AND b.lddelete IS NULL") =>
            oSeeded ? new Register().CuspaSmsemail(1, tcFilter, toSession, DateTime.Today) : null;

        [Fact]
        public void WritesOneSmsPerMemberWithAMobile()
        {
            ldclasslibrary loSession = Db.Session("3S");

            DataTable loRows = Run(loSession);

            // In the plain wording, the BUY amount follows the type with no space ("BUY500"),
            // while the CREDIT amount has spaces around it.
            Assert.Equal(new object[] { "Member : 3SM1Pending settlementsScrip : INFY EQ 10Order : OM1 Dealer : D1 BUY500 From A&amp;B",
                "Member : 3SM2Pending settlementsScrip : TCS EQ 5Order : OM2 Dealer : D2 CREDIT 900.5 From A&amp;B", DBNull.Value }, loRows.Rows.Cast<DataRow>().Select(r => r["smstext"]));
            // The row count includes M3, although M3's text is null.
            Assert.Equal("Rows count is - 3", loSession.gcErrormessage);
        }

        [Theory]
        [InlineData("en-US")]
        [InlineData("fr-FR")]
        public void FillsTheFirmsTemplates(string tcCulture)
        {
            DataTable loRows = Db.InCulture(tcCulture, () => Run(Db.Session("3T")));

            // The texts must come out the same under en-US and fr-FR.
            Assert.Equal(new object[] { "Dear Ann,Scrip : INFY  Order OM1 INFY 10; From A&amp;B", "Dear Bob,Order OM2 TCS 5; From A&amp;B", DBNull.Value }, loRows.Rows.Cast<DataRow>().Select(r => r["smstext"]));
        }

        [Theory]
        [InlineData(0, "", 0, "3SM2")]
        [InlineData(1, "D1,", 0, "3SM1,3SM3")]
        [InlineData(1, "D1,D2,", 1, "3SM1,3SM3")]
        [InlineData(1, "D1,D2", 1, "3SM1,3SM3")]
        [InlineData(1, "*", 0, "3SM2")]
        public void ABranchLoginSeesItsMembers(int tnSubho, string tcDealers, int tnDealerfilter, string tcMembers)
        {
            ldclasslibrary loSession = Db.Session("3S", "F1");
            loSession.gcBranchcode = "3SB2";
            loSession.gnSubho = tnSubho;
            loSession.gaSubbranchho = tcDealers == "*" ? Enumerable.Repeat("D2", 76).ToArray() : tcDealers.Split(',');
            loSession.gnDealerfilter = tnDealerfilter;
            // A trailing comma also adds a blank entry to the branch codes, and the expected
            // members are the same either way.
            loSession.gaSubbranchcode = tcDealers.EndsWith(",") ? new[] { "3SB1", "" } : new[] { "3SB1" };

            Assert.Equal(tcMembers, string.Join(",", Run(loSession).Rows.Cast<DataRow>().Select(r => (string)r["memberid"])));
        }

        [Theory]
        [InlineData("3S", "")]
        [InlineData("3X", "AND b.lddelete IS NULL")]
        [InlineData("3S", "AND b.nosuchcolumn IS NULL")]
        public void AMistakeReturnsNull(string tcFirm, string tcFilter)
        {
            ldclasslibrary loSession = Db.Session(tcFirm);

            Assert.Null(Run(loSession, tcFilter));
            // In every failing case the connection is expected to be cleared as well.
            Assert.Null(loSession.gcConn);
        }
    }
}
