/*
 * Tests Register.getCusaregister on three payouts for firm 3C, seeded once through oSeeded. PO1
 * has a matching holding detail and a holding of family F1, PO2 has a matching pancake detail, and
 * PO3 has neither. Payouts sorts the rows by whether BRANCHCODEBF is null, so one check can look
 * at the matched payouts and another at those added by show-incomplete. The tests cover the
 * returned fields, the scrip and client filters, show-incomplete, branch and family logins, and a
 * closed connection.
 */
using System;
using System.Data;
using System.Linq;
using Ldcommon;
using Xunit;

namespace commonregister.Tests
{
    public class CusaregisterTests
    {
        // payouts PO1 (client CL1, scrip PR1, with a holding detail and a holding of family F1), PO2 (CL2, PR2, with a
        // pancake detail) and PO3 (CL1, PR3, with neither)
        private static readonly bool oSeeded = Seed();

        private static bool Seed()
        {
            // Two clients, each with a basic id that the payout rows repeat.
            foreach ((string lcClient, string lcName, string lcBasic) in new[] { ("CL1", "Client One", "B1"), ("CL2", "Client Two", "B2") })
                Db.Exec("INSERT INTO VMST (FIRMNUMBER, BRANCHCODE, LONGNAME, BASICID, STATUS) VALUES ('3C', :c, :n, :b, 'A')", lcClient, lcName, lcBasic);
            // Only CL1 has a PAN, and the PO1 row is expected to carry it.
            Db.Exec("INSERT INTO VCLIENTMER (FIRMNUMBER, BRANCHCODE, PAN_NUMBER) VALUES ('3C', 'CL1', 'PAN1')");
            // This holding detail matches payout 101 on trade number, client, product, associate,
            // type and reference.
            Db.Exec("INSERT INTO PHOLDINGSDETAIL (FIRMNUMBER, TDATE, TRDNO, BRANCHCODE, PRODUCTCODE, ISINNUMBER, ASSOCIATECODE, TRDTYPE, REFNUM, SLNO) VALUES ('3C', DATE '2024-01-10', 101, 'CL1', 'PR1', 'IS1', 'AS', 'QPO', 'R1', 1)");
            // The holding period covers all of 2024, and its equity code F1 is the family that the
            // family-filter case selects.
            Db.Exec("INSERT INTO PHOLDINGS (FIRMNUMBER, STARTDATE, ENDDATE, BRANCHCODE, PRODUCTCODE, ISINNUMBER, TRDNO, ASSOCIATECODE, TRDTYPE, REFNUM, SLNO, EQUITYCODE) VALUES ('3C', DATE '2024-01-01', DATE '2024-12-31', 'CL1', 'PR1', 'IS1', 101, 'AS', 'QPO', 'R1', 1, 'F1')");
            Db.Exec("INSERT INTO QPANCAKEDETAIL (FIRMNUMBER, TDATE, TRDNO, BRANCHCODE, PRODUCTCODE, ISINNUMBER, ASSOCIATECODE, TRDTYPE, REFNUM, SLNO) VALUES ('3C', DATE '2024-01-12', 102, 'CL2', 'PR2', 'IS2', 'AS', 'QPO', 'R2', 1)");
            // Each payout is derived from its number n: reference "PO" + (n - 100), quantity n -
            // 96 and amount ten times that, so 101 gives PO1, 5 and 50, and 103 gives PO3, 7 and
            // 70.
            foreach ((int lnNo, string lcClient, string lcScrip, string lcBasic, string lcDate) in new[] { (101, "CL1", "PR1", "B1", "2024-01-10"), (102, "CL2", "PR2", "B2", "2024-01-12"), (103, "CL1", "PR3", "B1", "2024-01-15") })
                Db.Exec("INSERT INTO QPAYOUTDETAIL (FIRMNUMBER, VOUCHERNO, BRANCHCODE, PRODUCTCODE, BASICID, TDATE, TRDNO, TRDTYPE, ASSOCIATECODE, PAYOUTREFNO, PAYOUTQUANTITY, PAYOUTAMOUNT) " +
                    "VALUES ('3C', :n, :c, :s, :b, :d, :n2, 'QPO', 'AS', :r, :q, :a)", lnNo, lcClient, lcScrip, lcBasic, DateTime.Parse(lcDate), lnNo, "PO" + (lnNo - 100), lnNo - 96, (lnNo - 96) * 10);
            return true;
        }

        private static DataTable Run(ldclasslibrary toSession, string tcScrip, string tcClient, int tnShowincomplete) =>
            oSeeded ? new Register().getCusaregister(1, toSession, new DateTime(2024, 1, 1), new DateTime(2024, 1, 31), tcScrip, tcClient, tnShowincomplete) : null;

        /// <summary>
        /// With the default false it keeps rows that have a BRANCHCODEBF; with true it keeps rows
        /// without one.
        /// </summary>
        private static string Payouts(DataTable toRows, bool tlIncomplete = false) =>
            string.Join(",", toRows.Rows.Cast<DataRow>().Where(r => r.IsNull("BRANCHCODEBF") == tlIncomplete).Select(r => (string)r["PAYOUTREFNO"]).OrderBy(c => c));

        [Fact]
        public void ReturnsThePayoutsOfTheHoldingAndPancakeDetails()
        {
            ldclasslibrary loSession = Db.Session("3C");

            DataTable loRows = Run(loSession, null, null, 0);

            Assert.Equal("PO1,PO2", Payouts(loRows));
            DataRow loRow = loRows.Select("PAYOUTREFNO = 'PO1'")[0];
            Assert.Equal(("Client One", "PAN1", 101m, 5m, 50m), ((string)loRow["LONGNAME"], (string)loRow["PAN_NUMBER"], (decimal)loRow["VOUCHERNO"], (decimal)loRow["QUANTITYBF"], (decimal)loRow["AMOUNTBF"]));
            // PO3 has no detail and is left out when show-incomplete is 0, so the count is 2.
            Assert.Equal("Rows Affected : 2", loSession.gcErrormessage);
        }

        [Theory]
        [InlineData("PR1", "", "PO1")]
        [InlineData("", "CL2", "PO2")]
        public void TheScripAndClientFiltersNarrowThePayouts(string tcScrip, string tcClient, string tcPayouts)
        {
            Assert.Equal(tcPayouts, Payouts(Run(Db.Session("3C"), tcScrip, tcClient, 0)));
        }

        [Theory]
        [InlineData(null, "PO1,PO2", "PO3")]
        [InlineData("PR1", "PO1", "")]
        public void ShowIncompleteAddsThePayoutsWithoutADetail(string tcScrip, string tcPayouts, string tcIncomplete)
        {
            DataTable loRows = Run(Db.Session("3C"), tcScrip, null, 1);

            Assert.Equal((tcPayouts, tcIncomplete), (Payouts(loRows), Payouts(loRows, true)));
        }

        [Theory]
        [InlineData(0, "CL2", "PO2")]
        [InlineData(1, "CL1,", "PO1")]
        [InlineData(1, "CL1", "PO1")]
        [InlineData(1, "CL1,CL2", "PO1", "F1")]
        public void ABranchLoginSeesItsClients(int tnSubho, string tcBranches, string tcPayouts, string tcFamily = null)
        {
            ldclasslibrary loSession = Db.Session("3C", "AB");
            loSession.gnSubho = tnSubho;
            loSession.gcBranchcode = tcBranches;
            loSession.gaSubbranchho = tcBranches.Split(',');
            loSession.gnFamilyfilter = tcFamily == null ? 0 : 1;
            loSession.gaSubbranchcode = new[] { tcFamily };

            Assert.Equal(tcPayouts, Payouts(Run(loSession, null, null, 0)));
        }

        [Fact]
        public void AClosedConnectionReturnsNull()
        {
            ldclasslibrary loSession = Db.Session("3C");
            loSession.gcConn.Close();

            Assert.Null(Run(loSession, null, null, 0));
            // The closed-connection message is exactly "PS-3: Connection Not Open".
            Assert.Equal("PS-3: Connection Not Open", loSession.gcErrormessage);
        }
    }
}
