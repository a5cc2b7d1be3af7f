using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Ldcommon;
using Xunit;

namespace commonregister.Tests
{
    /// <summary>getPayoutregister can't return rows: its outer select reads columns (SRET, SOLD_STOCK, GROSS_WEIGHT,
    /// CGSTAMOUNT, ...) that its only FROM item, the inner select, does not have, and the inner one reads the outer
    /// alias purewt and the table alias sll that no FROM item defines. What it does rests on is the branch filter that
    /// it builds from the login, seen here in the statement that it logs.</summary>
    public class PayoutregisterTests
    {
        [Theory]
        [InlineData("8P", "ALL", 1, 2, "")]                                          // head office: every branch
        [InlineData("8Q", "A01", 1, 2, " and trnh_A.branch_code in ('B1','B2')")]   // its sub-branches
        [InlineData("8R", "A01", 0, 2, " and trnh_A.branch_code in ('B9')")]        // a branch login: its own
        [InlineData("8S", "A01", 1, 80, " and trnh_A.branch_code in (SELECT branch_code FROM user_branch_mapping WHERE firm_code =(select firm_code from firm_master where firm_id='8S') and User_id='TESTER')")]
        public void TheLoginsBranchesFilterTheStatement(string tcFirm, string tcBranchid, int tnSubho, int tnBranches, string tcFilter)
        {
            ldclasslibrary loSession = Db.Session(tcFirm, tcBranchid);
            loSession.gcBranchcode = "B9";
            loSession.gnSubho = tnSubho;
            loSession.gaSubbranchho = Enumerable.Range(1, tnBranches).Select(i => "B" + i).ToArray();

            Assert.Null(new Register().getPayoutregister(1, loSession, new DateTime(2024, 1, 5)));

            string lcStatement = File.ReadAllLines(ldclasslibrary.ErrorLogPath).Last(l => l.Split('\t')[2] == tcFirm).Split('\t')[5];
            Assert.Contains("= TO_DATE('2024/01/05', 'yyyy/MM/dd') and trnh_A.firm_id = '" + tcFirm + "'" + tcFilter + " GROUP BY", Regex.Replace(lcStatement, @"\s+", " "));
        }

        [Fact]
        public void ClosedConnectionReturnsNull()
        {
            ldclasslibrary loSession = Db.Session("8T");
            loSession.gcConn.Close();

            Assert.Null(new Register().getPayoutregister(1, loSession, DateTime.Today));
            Assert.Equal("Database Connection Null or not open.", loSession.gcErrormessage);
        }
    }
}
