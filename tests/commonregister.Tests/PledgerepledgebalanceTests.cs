/*
 * Tests Register.getPledgerepledgebalance on five customers of combination code 5E, seeded once by
 * the static constructor. Each has a pledge-balance summary row and a 100-unit holding on 10
 * January, and 5EC5 has a second 50-unit holding on 20 January. The selection number picks the
 * remark, the statuses and the holding date, while login fields narrow the rows by branch, family
 * or cross dealer. Rows writes each customer's LOBALA as code=value in code order.
 */
using System;
using System.Data;
using System.Linq;
using Ldcommon;
using Xunit;

namespace commonregister.Tests
{
    public class PledgerepledgebalanceTests
    {
        static PledgerepledgebalanceTests()
        {
            Db.Exec("INSERT INTO L3COMRM (C_COMBCODE) VALUES ('5E')");
            // The two L3LIEDETAIL dates, 14 and 25 January, lie on either side of 5EC5's 20
            // January holding.
            Db.Exec("INSERT INTO mumbai_tempdb.L3LIEDETAIL VALUES (2, DATE '2024-01-25')");
            Db.Exec("INSERT INTO mumbai_tempdb.L3LIEDETAIL VALUES (1, DATE '2024-01-14')");
            Db.Exec("INSERT INTO VWFAMILYMEMBERSSELECTION VALUES ('5EC1', 'FAM')");
            // 5EC1 to 5EC3 carry remark PLEDGE and 5EC4 and 5EC5 carry PLEDGOR, with status null,
            // T or NL; 5EC2 is the only one on B2.
            foreach ((string lcCust, string lcRemark, string lcStatus, string lcComb) in new[] { ("5EC1", "PLEDGE", null, "B1"), ("5EC2", "PLEDGE", "T", "B2"), ("5EC3", "PLEDGE", "NL", "B1"), ("5EC4", "PLEDGOR", "T", "B1"), ("5EC5", "PLEDGOR", null, "B1") })
            {
                Db.Exec("INSERT INTO L3CUSTRMAND (C_CUSTCODE, C_PRODUCT_TYPE) VALUES (:c, 'EQ')", lcCust);
                Db.Exec("INSERT INTO mumbai_tempdb.L3PLEDGEBALANCESUMMARY (C_CUSTCODE, N_PLEDGEBAL, C_STATUS, ADDR2, C_COMBCODE, C_USERCHECKED, C_CHECKED, REMARK) VALUES (:c, 7, :s, 'Street', '5E', 'Y', 'Y', :r)", lcCust, lcStatus, lcRemark);
                Db.Exec("INSERT INTO VW_CUSTOMERHOLDING VALUES (:c, :b, DATE '2024-01-10', 100)", lcCust, lcComb);
            }
            Db.Exec("INSERT INTO VW_CUSTOMERHOLDING VALUES ('5EC5', 'B1', DATE '2024-01-20', 50)");
            Db.Exec("UPDATE L3CUSTRMAND SET C_DEALER = 'D1', C_CROSSDEALER = 'XD' WHERE C_CUSTCODE = '5EC1'");
        }

        private static string Rows(DataTable toRows) =>
            string.Join(" ", toRows.Rows.Cast<DataRow>().OrderBy(r => (string)r["C_CUSTCODE"]).Select(r => r["C_CUSTCODE"] + "=" + Convert.ToInt32(r["LOBALA"])));

        [Theory]
        [InlineData(1, "5EC1=100 5EC2=100")]
        [InlineData(2, "5EC1=100")]
        [InlineData(202, "5EC4=100 5EC5=150")]
        [InlineData(203, "5EC5=150")]
        [InlineData(205, "5EC4=100 5EC5=100")]
        public void EachSelectionPicksItsRemarkStatusesAndHoldingDate(int tnSelection, string tcExpected)
        {
            ldclasslibrary loSession = Db.Session("5E");

            DataTable loRows = new Register().getPledgerepledgebalance(tnSelection, new DateTime(2024, 1, 31), loSession);

            Assert.Equal(tcExpected, Rows(loRows));
            Assert.Equal("Street", loRows.Rows[0]["ADDR2"]);
            Assert.Equal("Total Recods : " + loRows.Rows.Count, loSession.gcErrormessage);
        }

        [Theory]
        [InlineData(1, "B1|B3|", "", 0, 0, "5EC1=100")]
        [InlineData(1, "B1|B3", "", 0, 0, "5EC1=100")]
        [InlineData(1, "B1|B2|", "FAM|", 1, 0, "5EC1=100")]
        [InlineData(1, "B1|B2|", "FAM", 1, 0, "5EC1=100")]
        [InlineData(1, "B1|B2|", "XD|", 0, 1, "5EC1=100")]
        [InlineData(0, "", "", 0, 0, "5EC2=100")]
        public void ASubBranchLoginSeesOnlyItsBranchesHoldings(int tnSubho, string tcSubbranches, string tcFamilies, int tnFamily, int tnCrossdealer, string tcExpected)
        {
            // Branch code B2 with no sub-branch login returns 5EC2. With sub-branches the B1
            // customer 5EC1 returns, and the lists give the same rows with or without a trailing
            // blank. Family FAM and cross dealer XD both match 5EC1 and drop 5EC2.
            ldclasslibrary loSession = Db.Session("5E", "61");
            loSession.gcBranchcode = "B2";
            loSession.gnSubho = tnSubho;
            loSession.gnFamilyfilter = tnFamily;
            loSession.gnCrossdealerfilter = tnCrossdealer;
            loSession.gaSubbranchho = tcSubbranches.Split('|');
            loSession.gaSubbranchcode = tcFamilies.Split('|');

            Assert.Equal(tcExpected, Rows(new Register().getPledgerepledgebalance(1, new DateTime(2024, 1, 31), loSession)));
        }

        [Fact]
        public void ClosedConnectionReturnsNull()
        {
            ldclasslibrary loSession = Db.Session("5E");
            loSession.gcConn.Close();

            Assert.Null(new Register().getPledgerepledgebalance(1, DateTime.Today, loSession));
            Assert.Equal("Database Connection Creation Failed - 1", loSession.gcErrormessage);
        }
    }
}
