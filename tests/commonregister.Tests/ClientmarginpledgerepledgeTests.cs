/*
 * Tests Register.getClientmarginpledgerepledge on pledge and unpledge rows in EOD_MAIN. Each test
 * seeds its own firm code, which is stored in SLCOUNTRY and used in the scrip code, so the rows of
 * different tests stay apart. The five seeded clients each differ in one way: pledgee, pledge or
 * unpledge flag, date, branch or notes. The tests check the angle and pledge flag, branch,
 * sub-head-office and family logins, a badly formed or unmatched pledgee list, and a run under an
 * Indian culture.
 */
using System;
using System.Data;
using System.Linq;
using Ldcommon;
using Xunit;

namespace commonregister.Tests
{
    public class ClientmarginpledgerepledgeTests
    {
        /// <summary>
        /// Client, pledgee, flag and notes are written into the SQL text and only the date is
        /// bound; the generated name is "G" plus the client and the family is "F" plus the branch.
        /// </summary>
        private static void Seed(string f)
        {
            Db.Exec($"INSERT INTO STOCK VALUES ('{f}S', 'Scrip {f}')");
            foreach ((string lcClient, string lcPledgee, int lnQty, string lcDate, string lcBranch, string lcFlag, string lcNotes) in new[] {
                ("C1", "PG1", 100, "2024-01-10", "B1", "P", "Pledge (Online) ok"), ("C2", "PG1", 50, "2024-01-11", "B2", "U", "Unpledge (Conversion)"),
                ("C3", "PG2", 70, "2024-01-12", "B3", "P", "Pledge (Conversion)"), ("C4", "PG1", 80, "2024-02-01", "B1", "P", "Pledge (Online)"),
                ("C5", "PG1", 90, "2024-01-13", "B1", "P", "Pledge (Offline)") })
                Db.Exec($"INSERT INTO EOD_MAIN (CLIENTCODE, PLEDGEEID, BALQTY, DEALINGDATE, SCRIPCODE, BRANCHID, SLCOUNTRY, PLFLAG, SYCHNOTES, GENERATEDNAME, FAMILY_CODE) VALUES ('{lcClient}', '{lcPledgee}', {lnQty}, :d, '{f}S', '{lcBranch}', '{f}', '{lcFlag}', '{lcNotes}', 'G{lcClient}', 'F{lcBranch}')", DateTime.Parse(lcDate));
        }

        private static DataTable Run(ldclasslibrary toSession, int tnAngle, string tcPledgees, int tnPledgeunpledge) =>
            new Register().getClientmarginpledgerepledge(toSession, tnAngle, new DateTime(2024, 1, 1), new DateTime(2024, 1, 31), tcPledgees, tnPledgeunpledge);

        private static string Clients(DataTable toRows) => string.Join(",", toRows.Rows.Cast<DataRow>().Select(r => (string)r["CLIENTCODE"]).OrderBy(c => c));

        [Theory]
        [InlineData("8G", 2, "'PG1', 'PG2'", 2, "C2")]    // unpledges, with the generated name
        [InlineData("8H", 1, "'PG1','PG2'", 1, "C1,C3")]  // pledges through the pledgees, in the date range
        public void ListsThePledgeesPledgesOrUnpledges(string tcFirm, int tnAngle, string tcPledgees, int tnPledgeunpledge, string tcClients)
        {
            Seed(tcFirm);
            ldclasslibrary loSession = Db.Session(tcFirm);

            DataTable loRows = Run(loSession, tnAngle, tcPledgees, tnPledgeunpledge);

            Assert.Equal(tcClients, Clients(loRows));
            Assert.Equal("Scrip " + tcFirm, loRows.Rows[0]["SCRIPNAME"]);
            // Only angle 2 is expected to return the GENERATEDNAME column.
            Assert.Equal(tnAngle == 2, loRows.Columns.Contains("GENERATEDNAME"));
            // The message is the returned row count written as a number.
            Assert.Equal(tcClients.Split(',').Length.ToString(), loSession.gcErrormessage);
            Assert.Null(loSession.gcConn);
        }

        [Theory]
        [InlineData("8I", 0, "B1", null, "C3")]        // a branch login sees its own branch
        [InlineData("8J", 1, "B1,B2", null, "C1")]     // a sub-HO login its listed branches
        [InlineData("8M", 1, "B1,B3", "FB3", "C3")]    // and its families among them
        public void ABranchLoginSeesItsBranches(string tcFirm, int tnSubho, string tcBranches, string tcFamilies, string tcClients)
        {
            Seed(tcFirm);
            ldclasslibrary loSession = Db.Session(tcFirm, "L01");
            loSession.gcBranchcode = "B3";
            loSession.gnSubho = tnSubho;
            loSession.gaSubbranchho = tcBranches.Split(',');
            loSession.gnFamilyfilter = tcFamilies == null ? 0 : 1;
            // When there is no family filter the array still holds one entry, which is null.
            loSession.gaSubbranchcode = new[] { tcFamilies };

            Assert.Equal(tcClients, Clients(Run(loSession, 1, "'PG1','PG2'", 1)));
        }

        [Theory]
        [InlineData("PG1", "ERROR:Invalid pledgee id list.")]
        [InlineData("'PG9'", "No data found!")]
        public void ABadOrEmptyPledgeeListReturnsNullWithItsMessage(string tcPledgees, string tcMessage)
        {
            Seed("8K");
            ldclasslibrary loSession = Db.Session("8K");

            Assert.Null(Run(loSession, 1, tcPledgees, 1));
            Assert.StartsWith(tcMessage, loSession.gcErrormessage);
        }

        [Fact]
        public void AnIndianCultureStillSendsSeptemberAsOracleReadsIt()
        {
            Db.Exec("INSERT INTO STOCK VALUES ('8LS', 'Scrip 8L')");
            Db.Exec("INSERT INTO EOD_MAIN (CLIENTCODE, PLEDGEEID, BALQTY, DEALINGDATE, SCRIPCODE, SLCOUNTRY, PLFLAG, SYCHNOTES) VALUES ('C1', 'PG1', 5, :d, '8LS', '8L', 'P', 'Pledge (Online)')", new DateTime(2024, 9, 10));
            // The range lies in September, and the run under en-IN is still expected to find the
            // September row.
            DataTable loRows = Db.InCulture("en-IN", () => new Register().getClientmarginpledgerepledge(Db.Session("8L"), 1, new DateTime(2024, 9, 1), new DateTime(2024, 9, 30), "'PG1'", 1));

            Assert.Equal("C1", Clients(loRows));
        }
    }
}
