/*
 * Seeds a dealer, its product group, the tester's division and three registrations per firm, then
 * checks Register.NegativePledgePoarecobreakup as of today. One test checks the due list: dates,
 * due days and status. Others check which registrations head and family logins see, and that a
 * closed connection gives null. Registration dates are relative to today, so the expected values
 * are recomputed the same way on every run.
 */
using System;
using System.Data;
using System.Linq;
using Ldcommon;
using Xunit;

namespace commonregister.Tests
{
    public class NegativePledgePoarecobreakupTests
    {
        /// <summary>
        /// The registration date lies two months and three days before today, so the expected
        /// respond date and status shift with the run day.
        /// </summary>
        private static readonly DateTime dRegistered = DateTime.Today.AddMonths(-2).AddDays(-3);

        /// <summary>Registrations L1 (branch BR1 of head HB1, sub-branch SB1) and L2 (BR2, HB2, SB2) of a dealer of the firm, and
        /// L3, whose status leaves it out; the user's division is BR1/SB1 under H7.</summary>
        private static ldclasslibrary Seed(string tcFirm, string tcBranchid = "HO")
        {
            Db.InsertRow("DA_DEALERMASTER (FIRMNUMBER, DEALER, FAMILYNAME)", tcFirm, "DL" + tcFirm, "FAM" + tcFirm);
            // The product group equals the dealer's family name, linking the dealer to a product.
            Db.InsertRow("PRODUCTMASTER (PRODUCTGROUP)", "FAM" + tcFirm);
            Db.InsertRow("DIVMASTER (FIRMNUMBER, BRANCH, BRANCHHO, SUBBRANCH, STATUS, USERNAME)", tcFirm, "BR1", "H7", "SB1", 1, "TESTER");
            // L3's status 3 leaves it out, while L1 (status 1) and L2 (status 6) are listed.
            foreach ((string lcLoan, string lcBranch, int lnStatus) in new[] { ("L1", "1", 1), ("L2", "2", 6), ("L3", "1", 3) })
                Db.InsertRow("HOMSWEB.DA_VW_REGISTRATION (FIRMNUMBER, LOANNO, BRANCH, BRANCHHO, SUBBRANCH, DEALER, REGN_DATE, HP_TERMINATION, AGREEMENTDATE, STATUS, RCPTSTATUS, BFWFLAG, MODEOFENTRY)",
                    tcFirm, lcLoan, "BR" + lcBranch, "HB" + lcBranch, "SB" + lcBranch, "DL" + tcFirm, dRegistered, dRegistered.AddDays(40), DateTime.Today.AddMonths(-3), lnStatus, 1, 0, 0);
            return Db.Session(tcFirm, tcBranchid);
        }

        [Fact]
        public void DueListOfTheFirmsRegistrations()
        {
            ldclasslibrary loSession = Seed("7N");

            DataTable loRows = new Register().NegativePledgePoarecobreakup(1, DateTime.Today, loSession);

            Assert.Equal(new[] { "L1", "L2" }, loRows.Rows.Cast<DataRow>().Select(r => (string)r["LOANNO"]).OrderBy(l => l));
            DataRow loRow = loRows.Select("LOANNO = 'L1'")[0];
            DateTime ldMonth = new DateTime(dRegistered.Year, dRegistered.Month, 1);
            // The respond date is the fifth of the registration month, or of the next month when
            // today's day is past the registration day. For example, registered 17 March and run
            // on 20 May, it is 5 April.
            DateTime ldRespond = ldMonth.AddDays(4).AddMonths(DateTime.Today.Day > dRegistered.Day ? 1 : 0);
            Assert.Equal(dRegistered.ToString("dd/MM/yyyy"), loRow["REGN_DATE"]);
            Assert.Equal(ldRespond, loRow["POARERESPOND"]);
            // DUEINDAYS counts from today to the day before the respond date, so it is negative
            // once that day has passed.
            Assert.Equal((decimal)(ldRespond.AddDays(-1) - DateTime.Today).TotalDays, loRow["DUEINDAYS"]);
            // The status becomes "OverDue" once two months have passed since the start of the
            // registration month.
            Assert.Equal(DateTime.Now > ldMonth.AddMonths(2) ? "OverDue" : "Due", loRow["POASTATUS"]);
            // The message is expected with a leading space and the row count.
            Assert.Equal(" Total number of records loaded 2", loSession.gcErrormessage);
        }

        [Theory]
        [InlineData(1, 2)]
        [InlineData(1, 80)]
        [InlineData(0, 0)]
        public void HeadLoginsSeeTheirBranches(int tnSubho, int tnSubbranches)
        {
            ldclasslibrary loSession = Seed("7P" + tnSubho + tnSubbranches, "H7");
            loSession.gnSubho = tnSubho;
            // Pads the list with blank entries to 2 or 80 in all. Math.Max keeps the gnSubho 0
            // case at a single entry, HB1.
            loSession.gaSubbranchho = new[] { "HB1" }.Concat(Enumerable.Repeat(string.Empty, Math.Max(tnSubbranches - 1, 0))).ToArray();

            // Every case expects only L1. L1 is under HB1, and it is also in the user's DIVMASTER
            // branch BR1 and sub-branch SB1.
            Assert.Equal("L1", new Register().NegativePledgePoarecobreakup(1, DateTime.Today, loSession).Rows.Cast<DataRow>().Single()["LOANNO"]);
        }

        [Fact]
        public void AFamilyLoginSeesItsFamiliesUnderAllItsHeads()
        {
            ldclasslibrary loSession = Seed("7Q", "H7");
            Db.Exec("UPDATE HOMSWEB.DA_VW_REGISTRATION SET FAMILYNAME = 'FA' WHERE FIRMNUMBER = '7Q' AND LOANNO = 'L2'");
            (loSession.gnSubho, loSession.gnFamilyfilter) = (1, 1);
            (loSession.gaSubbranchho, loSession.gaSubbranchcode) = (new[] { "HB1", "HB2" }, new[] { "FA", "FZ" });

            // Both heads are allowed, but only L2 carries a listed family (FA). L1 has no family
            // name and drops out.
            Assert.Equal("L2", new Register().NegativePledgePoarecobreakup(1, DateTime.Today, loSession).Rows.Cast<DataRow>().Single()["LOANNO"]);
        }

        [Fact]
        public void AClosedConnectionReturnsNull()
        {
            ldclasslibrary loSession = Db.Session("7N");
            loSession.gcConn.Close();

            Assert.Null(new Register().NegativePledgePoarecobreakup(1, DateTime.Today, loSession));
            // A closed connection is expected to give null with this message rather than
            // reopening.
            Assert.Equal("Database conection is closed.", loSession.gcErrormessage);
        }
    }
}
