/*
 * Tests Register.getBrokzeroregister against zero-brokerage data for firm 3B, reporting on January
 * 2024. The static field oSeeded makes Seed run once before any test reads data, and Run returns
 * null unless that field is true. Most tests take the rows whose LCTRNSELECTION is "M" and compare
 * their sorted, distinct client codes with the expected list for each mode and type. Other tests
 * check that the detailed layout adds a cheque row, that branch and family logins narrow the
 * clients, and that a bad mode or a closed connection gives null with a message in the session.
 */
using System;
using System.Data;
using System.Linq;
using Ldcommon;
using Xunit;

namespace commonregister.Tests
{
    public class BrokzeroregisterTests
    {
        // clients 1-3 each hold a MAIN N2Y4 account of 2023-06-01 and a MULTIBILL payment of 2024-01-15 in branch B1-B3;
        // their zero-brokerage schemes run 2023-01-01 on, 2023-09-01 to 2024-06-30 and 2024-02-01 on; client 1 also
        // has a receipt; client 4 qualifies too, but the short layout drops it: its non-MAIN N2Y4 account charges brokerage;
        // client 2's non-MAIN N2Y4 account is of family 3BF
        private static readonly bool oSeeded = Seed();

        /// <summary>
        /// Returns true so that it can initialise oSeeded; a static field initializer runs once for
        /// the class, so the inserts are not repeated for each test.
        /// </summary>
        private static bool Seed()
        {
            Db.Exec("INSERT INTO BANKMST (CODE, BANK_NAME, BRANCH) VALUES ('3BK', 'Bank 3B', 'Fort')");
            // The end date may be null, and a null end is written as a null DTODATE, so clients 1,
            // 3 and 4 have schemes with no end.
            foreach ((string lcClient, string lcFrom, string lcTo) in new[] { ("3BC1", "2023-01-01", null), ("3BC2", "2023-09-01", "2024-06-30"), ("3BC3", "2024-02-01", null), ("3BC4", "2023-01-01", null) })
            {
                Db.Exec("INSERT INTO CUSTMST (SCLICODE, SCLITYPE, SBRANCH, SNAME, SPHYISIND, SPHYISAPP) VALUES (:c, 'IND', 'B', :n, 'Y', 'N')", lcClient, "Name " + lcClient);
                Db.Exec("INSERT INTO ACCOUNT (SCLICODE, DCREATION, SCHEMECODE, SIGHTYPE, SBANKCODE) VALUES (:c, DATE '2023-06-01', 'N2Y4', 'MAIN', '3BK')", lcClient);
                Db.Exec("INSERT INTO ZEROBROKERAGE (SCLICODE, SCHEMECODE, DFROMDATE, DTODATE) VALUES (:c, 'N2Y4', :f, :t)", lcClient, DateTime.Parse(lcFrom), lcTo == null ? null : DateTime.Parse(lcTo));
                // The voucher branch comes from the fourth character of the client code: "3BC1"[3]
                // is '1', which gives "3BB1".
                Db.Exec("INSERT INTO MULTIBILL (STYPE, DENTRY, NRNO, SCLICODE, SFORACC, NVALUE, SVCHOBRANCHCODE, SFIRMNUMBER) VALUES ('P', DATE '2024-01-15', 1, :c, 'A', 100, :b, '3B')", lcClient, "3BB" + lcClient[3]);
            }
            // This receipt (STYPE 'R') is only for 3BC1, so mode 2 with type "R" expects 3BC1
            // alone.
            Db.Exec("INSERT INTO MULTIBILL (STYPE, DENTRY, NRNO, SCLICODE, SFORACC, NVALUE, SFIRMNUMBER) VALUES ('R', DATE '2024-01-16', 2, '3BC1', 'A', 50, '3B')");
            // This second account gives 3BC4 a brokerage rate of 0.5; the short layout leaves the
            // client out, but the detailed layout still lists it.
            Db.Exec("INSERT INTO ACCOUNT (SCLICODE, DCREATION, SCHEMECODE, SIGHTYPE, NBROKRATE) VALUES ('3BC4', DATE '2023-07-01', 'N2Y4', 'SUB', 0.5)");
            Db.Exec("INSERT INTO ACCOUNT (SCLICODE, DCREATION, SCHEMECODE, SIGHTYPE, SFAMILYCODE) VALUES ('3BC2', DATE '2023-07-01', 'N2Y4', 'SUB', '3BF')");
            // This TRANSACT row is the source of the 700 cheque amount that the detailed-layout
            // test expects for 3BC1.
            Db.Exec("INSERT INTO TRANSACT (STYPE, DENTRY, SCLICODE, SFORACC, NVALUE, NTRNID, PAYIN_CHG_FLAG, DDEFAULT) VALUES ('P', DATE '2024-01-15', '3BC1', 'L', 700, 9, 'Y', 'N')");
            return true;
        }

        /// <summary>
        /// Reading oSeeded first makes sure the data exists before the report runs; the argument
        /// order is layout, from-date, session, mode, to-date, type.
        /// </summary>
        private static DataTable Run(ldclasslibrary toSession, int tnLayout, int tnMode, string tcType) =>
            oSeeded ? new Register().getBrokzeroregister(tnLayout, new DateTime(2024, 1, 1), toSession, tnMode, new DateTime(2024, 1, 31), tcType) : null;

        /// <summary>
        /// Rows whose LCTRNSELECTION is not "M" are skipped here, and no matches give an empty
        /// string.
        /// </summary>
        private static string Clients(DataTable toRows, string tcColumn) =>
            string.Join(",", toRows.Rows.Cast<DataRow>().Where(r => (string)r["LCTRNSELECTION"] == "M").Select(r => (string)r[tcColumn]).Distinct().OrderBy(c => c));

        [Theory]
        [InlineData(1, "", "3BC1,3BC3")]
        [InlineData(2, "P", "3BC1,3BC2")]
        [InlineData(2, "R", "3BC1")]
        [InlineData(3, "", "3BC1")]
        [InlineData(4, "", "3BC2")]
        public void EachZeroBrokerageRulePicksItsClients(int tnMode, string tcType, string tcClients)
        {
            ldclasslibrary loSession = Db.Session("3B");

            DataTable loRows = Run(loSession, 1, tnMode, tcType);

            Assert.Equal(tcClients, Clients(loRows, "Client_Code"));
            // The message counts every returned row, including rows that are not "M", so it is
            // built from loRows.Rows.Count rather than from the client list.
            Assert.Equal("Transaction records Count is : " + loRows.Rows.Count, loSession.gcErrormessage);
        }

        [Fact]
        public void TheDetailedLayoutAddsTheBankedChequePayments()
        {
            ldclasslibrary loSession = Db.Session("3B");

            DataTable loRows = Run(loSession, 2, 2, "");

            // The detailed layout names the client column Party_Code, and 3BC4, which the short
            // layout drops, appears here.
            Assert.Equal("3BC1,3BC2,3BC4", Clients(loRows, "Party_Code"));
            // Single throws unless exactly one "E" row exists for 3BC1.
            DataRow loCheque = loRows.Select("LCTRNSELECTION = 'E' AND Party_Code = '3BC1'").Single();
            // All five cheque fields are compared at once as one tuple.
            Assert.Equal(("Bank 3B", 700m, "CHEQUE", "CHQB", "YN"), ((string)loCheque["BankName"], (decimal)loCheque["Cheque_Amount"], (string)loCheque["Mode_of_Pay"], (string)loCheque["TranType"], (string)loCheque["isselected"]));
        }

        [Theory]
        [InlineData(1, "3BB1,3BB2,", "3BC1")]
        [InlineData(1, "3BB1,3BB2", "3BC1")]
        [InlineData(0, "3BB3", "3BC3")]
        public void ABranchLoginSeesItsBranches(int tnSubho, string tcBranches, string tcClients)
        {
            ldclasslibrary loSession = Db.Session("3B", "1B");
            loSession.gnSubho = tnSubho;
            loSession.gcBranchcode = tcBranches;
            // With "3BB1,3BB2," the split leaves an empty last entry, and the first two cases
            // expect the same clients with or without it.
            loSession.gaSubbranchho = tcBranches.Split(',');

            Assert.Equal(tcClients, Clients(Run(loSession, 1, 1, ""), "Client_Code"));
        }

        [Fact]
        public void AFamilyLoginSeesItsFamiliesWithNoBlankSlotAfterTheCodes()
        {
            ldclasslibrary loSession = Db.Session("3B", "1B");
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "3BB1", "3BB2" };
            loSession.gnFamilyfilter = 1;
            loSession.gaSubbranchcode = new[] { "3BF", "3BG" };

            // Only 3BC2 has an account of family 3BF, so "3BG" adds nobody.
            Assert.Equal("3BC2", Clients(Run(loSession, 1, 2, ""), "Client_Code"));
        }

        [Theory]
        [InlineData(5, false, "Zero brokerage Current Date, Transaction date Or Account opening date Between selection not proper...!")]
        [InlineData(1, true, "Database Connection is not Open..!")]
        public void AMistakeReturnsNullWithItsMessage(int tnMode, bool tlClosed, string tcMessage)
        {
            ldclasslibrary loSession = Db.Session("3B");
            // The connection is closed before the call so that the report takes its not-open path.
            if (tlClosed) loSession.gcConn.Close();

            Assert.Null(Run(loSession, 1, tnMode, ""));
            Assert.Equal(tcMessage, loSession.gcErrormessage);
        }
    }
}
