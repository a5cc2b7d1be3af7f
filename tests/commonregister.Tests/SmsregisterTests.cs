/*
 * Tests Register.getSmsregister on four outbound SMS rows for firm 4D and their lookup tables,
 * seeded once by the static constructor. Run passes 1 to 5 March 2024, a flag for each lookup with
 * firm 4D, and a firm list, and Clients gives the client codes in row order. The cases check the
 * columns built for a row, which lookup flags and firm list keep C2, and what a login limited by
 * branch, units or families sees.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace commonregister.Tests
{
    public class SmsregisterTests
    {
        static SmsregisterTests()
        {
            // client, sent, format, message, branch, unit, zone, region, reply status, other number
            foreach ((string c, string d, string f, string m, string b, string u, string z, string r, string s, string o) in new[] {
                ("C1", "2024-03-05 23:30", "SMSSTANDARD", "M1", "B1", "U1", "Z1", "R1", "Y", "X"), ("C2", "2024-03-01 08:00", "SMSSPECIAL", "M2", "B2", null, "Z2", "R2", "Y", null),
                ("C1", "2024-03-06 00:00", "SMSSTANDARD", "M1", "B1", "U1", "Z1", "R1", "Y", null), ("C1", "2024-03-02 00:00", "SMSSTANDARD", "M1", "B1", "U1", "Z1", "R1", "N", null) })
                Db.InsertRow("SMS_OUTBOUNDLOG (CLTCODE, FIRMNUMBER, SENDDATE, FORMATCODE, MESSAGECODE, INSBRANCH, INSUNIT, INSZONE, INSREGION, REPLYSTATUS, OTH_CLNTNUM, CLNTNUM, CHDRNUM, SUBROGATENO, BANKCODE)",
                    c, "4D", DateTime.Parse(d), f, m, b, u, z, r, s, o, c, "P" + c, "SG", "BK");
            Db.InsertRow("COMASPSCLTPF", "C1", "4D", "Rao", "Anil", "SAL1");
            // C1's salutation code SAL1 is itself a COMASPSCLTPF row whose last field gives
            // SESALUTATION. CHDRNUM PC1 and SUBROGATENO SG lead through POSPF's R9 to the closing
            // reason.
            Db.InsertRow("COMASPSCLTPF", "SAL1", "4D", null, null, "Mr.");
            Db.InsertRow("COMMSGMAST", "M1", "4D", "ENG", "Detail one", "Message one");
            Db.InsertRow("COMASPSBRANCH", "B1", "Branch one", "4D");
            Db.InsertRow("COMASPSBRANCH", "R1", "Region one", "4D");
            Db.InsertRow("COMASPSOFFICE", "U1", "Unit one", "4D");
            Db.InsertRow("COMASPSZBRANCH", "Z1", "4D");
            Db.InsertRow("COMASPSZBRANCH", "Z2", "4X");
            Db.InsertRow("COMASPSAGENTALL", "C1", "4D", "TESTER");
            Db.InsertRow("POSPF", "PC1", "SG", "R9");
            Db.InsertRow("COMCLSCERTSTAFAS", "4D", "R9", "Lapsed");
            Db.InsertRow("LIFEBANKPF", "BK", "Bank K");
        }

        private static DataTable Run(Ldcommon.ldclasslibrary loSession, int tnClient = 1, int tnBranch = 1, int tnRegion = 1, int tnZone = 1, int tnMessage = 1, string tcFirms = "") =>
            new Register().getSmsregister(1, new DateTime(2024, 3, 1), new DateTime(2024, 3, 5), loSession, tnClient, "4D", tnBranch, "4D", tnRegion, "4D", tnZone, "4D", tnMessage, "4D", tcFirms);

        private static string Clients(DataTable loRows) => string.Join(",", loRows.Rows.Cast<DataRow>().Select(r => (string)r["CLTCODE"]));

        [Fact]
        public void ListsTheRepliedSmsOfTheDaysWithTheirNames()
        {
            var loSession = Db.Session("4D");

            DataTable loRows = Run(loSession);

            // C2, sent on 1 March, comes before C1, sent on 5 March.
            Assert.Equal("C2,C1", Clients(loRows));
            DataRow loC1 = loRows.Rows[1];
            // The send date is text with a lowercase pm. SMSSTANDARD reads as Regular SMS, and the
            // other number X gives YES, where C2's null gives NO.
            Assert.Equal(new object[] { "Rao Anil", "05/03/2024 11:30:00 pm", "Regular SMS", "Detail one", "B1-Branch one", "U1-Unit one", "YES", "Message one", "Lapsed", "Bank K", "Mr.", " " },
                new[] { "CLIENTNAME", "SENDDATE", "SMSTYPE", "MESSAGEDETAIL", "BRANCHNAME", "UNITNAME", "LANDLINEORNOT", "MESSAGE", "CLOSINGREASON", "BANKNAME", "SESALUTATION", "SOFTWARE_VERSION" }.Select(c => loC1[c]));
            Assert.Equal(new object[] { "Special SMS", DBNull.Value, "NO" }, new[] { "SMSTYPE", "UNITNAME", "LANDLINEORNOT" }.Select(c => loRows.Rows[0][c]));
            Assert.Equal("Total Rows : 2", loSession.gcErrormessage);
        }

        [Theory]
        [InlineData(0, 1, 1, 1, 1, "", "C1")]
        [InlineData(1, 0, 1, 1, 1, "", "C1")]
        [InlineData(1, 1, 0, 1, 1, "", "C1")]
        [InlineData(1, 1, 1, 0, 1, "", "C1")]
        [InlineData(1, 1, 1, 1, 0, "", "C1")]
        [InlineData(1, 1, 1, 1, 1, "4X, 4D", "C2,C1")]
        public void TheLookupAndFirmFiltersNarrowTheRows(int tnClient, int tnBranch, int tnRegion, int tnZone, int tnMessage, string tcFirms, string tcClients)
        {
            // C2 has no client, branch, region or message lookup row, and its zone Z2 is listed
            // under 4X only, so setting any of those flags to 0 drops it. The firm list 4X, 4D
            // keeps both clients.
            Assert.Equal(tcClients, Clients(Run(Db.Session("4D"), tnClient, tnBranch, tnRegion, tnZone, tnMessage, tcFirms)));
        }

        [Theory]
        [InlineData(0, 1, "C2")]    // the login's own branch
        [InlineData(1, 2, "C1")]    // its units
        [InlineData(1, 76, "C1")]   // the user's clients
        public void ABranchLoginSeesItsOwnMessages(int tnSubho, int tnUnits, string tcClients)
        {
            var loSession = Db.Session("4D", "S1");
            loSession.gcBranchcode = "B2";
            loSession.gnSubho = tnSubho;
            // Branch code B2 alone gives C2, and the unit list U1 plus a blank gives C1. A
            // 76-entry list that matches nothing still gives C1, the client that COMASPSAGENTALL
            // links to this firm.
            loSession.gaSubbranchho = tnUnits == 2 ? new[] { "U1", "" } : Enumerable.Repeat("X", tnUnits).ToArray();

            Assert.Equal(tcClients, Clients(Run(loSession)));
        }

        [Fact]
        public void FullListsWithNoBlankEntryAreClosedToo()
        {
            var loSession = Db.Session("4D", "S1");
            (loSession.gnSubho, loSession.gnFamilyfilter) = (1, 1);
            // One-entry unit and client lists with no blank still limit the rows to C1.
            loSession.gaSubbranchho = new[] { "U1" };
            loSession.gaSubbranchcode = new[] { "C1" };

            Assert.Equal("C1", Clients(Run(loSession)));
        }
    }
}
