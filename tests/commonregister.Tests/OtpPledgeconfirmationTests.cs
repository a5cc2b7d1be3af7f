/*
 * Tests Register.getOtpPledgeconfirmation over data that Seed writes under a firm code unique to
 * each case, so each case reads only its own rows. Seed stores settings for two financial years,
 * two clients on different branches and four confirmation messages. Each test then sets the
 * sub-branch, dealer or client filters on the returned session and compares the client names, in
 * row order, or the mobile column. A firm with no settings gives the null result and its message.
 */
using System;
using System.Data;
using System.Linq;
using Ldcommon;
using Xunit;

namespace commonregister.Tests
{
    public class OtpPledgeconfirmationTests
    {
        private static readonly DateTime dStart = new DateTime(2024, 1, 1), dEnd = new DateTime(2024, 1, 31);

        /// <summary>For a head-office login, the firm's settings of two years (2024's is 6), and PET messages of clients C1 (Alpha, branch BR1) and C2 (Beta, BR2).</summary>
        private static ldclasslibrary Seed(string tcFirm, string tcBranchid = "H00000")
        {
            Db.InsertRow("SYSTEMSETUP (COMP_CD, FINANCIALYEAR, EFF_TODT, EMAILSMS)", tcFirm, "2024", new DateTime(2025, 3, 31), 6);
            Db.InsertRow("SYSTEMSETUP (COMP_CD, FINANCIALYEAR, EFF_TODT, EMAILSMS)", tcFirm, "2023", new DateTime(2024, 3, 31), 5);
            Db.InsertRow("CLIENT1 (COMP_CD, CLTCODE, CLIENTNAME, BRANCHES)", tcFirm, "C1", "Alpha", "BR1");
            Db.InsertRow("CLIENT1 (COMP_CD, CLTCODE, CLIENTNAME, BRANCHES)", tcFirm, "C2", "Beta", "BR2");
            // The day is counted from 1 January, so 10 is 10 January and 40 falls on 9 February,
            // past dEnd; the XYZ row has a confirmation type other than PET.
            foreach (object[] laRow in new[]
            {   // client, type, day, mobile, entryid
                new object[] { "C1", "PET", 10, "9000", 0 },
                new object[] { "C2", "PET", 11, "9001", 5 },
                new object[] { "C2", "PET", 40, "9002", 5 },
                new object[] { "C1", "XYZ", 12, "9003", 5 },
            })
                Db.InsertRow("CONFIRMATIONMESSAGE (COMP_CD, CLTCODE, CONFIRMATIONTYPE, TRANSDT, ENT_SMSMOBILENO, ENTRYID, STATUS, UPDATEDBY, PRINTED, FLAG)",
                    tcFirm, laRow[0], laRow[1], dStart.AddDays((int)laRow[2] - 1), laRow[3], laRow[4], 1, 1, 0, 0);
            return Db.Session(tcFirm, tcBranchid);
        }

        private static string Clients(DataTable toRows) => string.Join(",", toRows.Rows.Cast<DataRow>().Select(r => r["CLIENTNAME"]));

        [Fact]
        public void PledgeOtpMessagesOfTheDateRangeWithTheirClients()
        {
            ldclasslibrary loSession = Seed("7J");

            // Only the January PET messages of C1 and C2 match, and the expected suffix on 9000
            // goes with C1's entry id of 0.
            DataTable loRows = new Register().getOtpPledgeconfirmation(1, loSession, dStart, dEnd, null, null, false, "NOTARCHIVED");

            Assert.Equal("Alpha,Beta", Clients(loRows));
            Assert.Equal(new object[] { "9000<-Message Ref Not Found", "9001" }, loRows.Rows.Cast<DataRow>().Select(r => r["SMSMOBILENO"]));
            Assert.Equal("Record Count:2", loSession.gcErrormessage);
        }

        [Theory]
        [InlineData(1, "Alpha")]
        [InlineData(2, "Beta")]
        public void TheClientFilterKeepsOrDropsTheClients(int tnAngle, string tcClients)
        {
            ldclasslibrary loSession = Seed("7K" + tnAngle);

            // Angle 1 keeps only the clients in the quoted list, and angle 2 keeps the rest.
            Assert.Equal(tcClients, Clients(new Register().getOtpPledgeconfirmation(tnAngle, loSession, dStart, dEnd, null, "'C1'", false, "")));
        }

        [Fact]
        public void ASubbranchLoginSeesItsSubbranches()
        {
            ldclasslibrary loSession = Seed("7L", "H7");
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "BR2" };

            // With the seventh argument true, both of C2's PET messages come back, the 9 February
            // one included, while C1 on BR1 is left out.
            Assert.Equal("Beta,Beta", Clients(new Register().getOtpPledgeconfirmation(1, loSession, dStart, dEnd, null, null, true, "")));
        }

        [Theory]
        [InlineData("7N", "BR1|BR2", "D2")]
        [InlineData("7O", "BR2", "D2|D1")]
        public void ASubbranchLoginWithADealerFilterSeesItsDealersClients(string tcFirm, string tcBranches, string tcDealers)
        {
            ldclasslibrary loSession = Seed(tcFirm, "H7");
            // Dealer codes become D1 for C1 and D2 for C2. In both cases C1 passes one of the
            // branch and dealer lists but not the other, so only Beta remains.
            Db.Exec("UPDATE CLIENT1 SET DEALERCODE = 'D' || SUBSTR(CLTCODE, 2) WHERE COMP_CD = '" + tcFirm + "'");
            loSession.gnSubho = 1;
            loSession.gnDealerfilter = 1;
            loSession.gaSubbranchho = tcBranches.Split('|');
            loSession.gaSubbranchcode = tcDealers.Split('|');

            Assert.Equal("Beta", Clients(new Register().getOtpPledgeconfirmation(1, loSession, dStart, dEnd, null, null, false, "")));
        }

        [Fact]
        public void TheDefaultSettingShowsTheNumbersAloneAndTakesLargeEntryIds()
        {
            ldclasslibrary loSession = Seed("7P");
            // The update reaches the rows of both financial years, and entry ids raised to 40000
            // still give plain numbers.
            Db.Exec("UPDATE SYSTEMSETUP SET EMAILSMS = 1 WHERE COMP_CD = '7P'");
            Db.Exec("UPDATE CONFIRMATIONMESSAGE SET ENTRYID = 40000 WHERE COMP_CD = '7P' AND ENTRYID = 5");

            DataTable loRows = new Register().getOtpPledgeconfirmation(1, loSession, dStart, dEnd, null, null, false, "");

            Assert.Equal(new object[] { "9000<-Message Ref Not Found", "9001" }, loRows.Rows.Cast<DataRow>().Select(r => r["SMSMOBILENO"]));
        }

        [Fact]
        public void NoSettingOfTheYearReturnsNull()
        {
            // Seed is not called here, so firm 7M has no SYSTEMSETUP row for the period.
            ldclasslibrary loSession = Db.Session("7M");

            Assert.Null(new Register().getOtpPledgeconfirmation(1, loSession, dStart, dEnd, null, null, false, ""));
            Assert.Equal("Right Not Found.", loSession.gcErrormessage);
        }
    }
}
