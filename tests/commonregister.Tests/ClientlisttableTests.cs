/*
 * Tests Register.getClientlisttable on enquiry rows for firm 4C, which the static constructor
 * seeds once with Db.InsertRow. The tests check the order of the rows and the derived mobile,
 * source, status and dealer columns. They also check that a family-filtered login only sees its
 * head office's families, with or without blank list entries. A last test checks that a table
 * prefix with no matching tables gives null and an error naming the prefixed table.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace commonregister.Tests
{
    public class ClientlisttableTests
    {
        static ClientlisttableTests()
        {
            // branch, mobile, phone, registered from, id, company, coho, family
            foreach ((string b, string m, string p, int r, int id, string c, string h, string f) in new[] {
                ("BR", "999", "020", 1, 101, "beta", "HO1", "F1"), ("BR", null, "021", 3, 102, "Alpha", "HO1", "F2"), ("BR", null, null, 5, 103, "gamma", "HO2", "F1"),
                ("BR", "998", null, 2, 104, "delta", "HO1", "F9"), (null, "997", null, 1, 105, "nobranch", "HO1", "F1") })
                Db.InsertRow("TMP_MST_FIRMANGLES_ENQUIRY (BRANCHCODE, CONFIRMNUMBER, CLMOBILENO, CLPHONENO, CLREGFROM, RSTRID, CLCOMPANY, CLASSIGNEDPROJECTS, COHO, MFAMILYCODE)", b, "4C", m, p, r, id, c, "P" + id, h, f);
            // Only enquiry 101 (beta) is entered here, and beta is the only row expected to carry
            // an ENQUIRYSTATUS.
            Db.InsertRow("MST_TTRN_FIRMANGLES_ENQUIRY", 101);
            // User 7's values "D7" and "alice" make up the "D7-alice" dealer expected when access
            // control is 1.
            Db.InsertRow("MST_TTRN_USERCREATION", 7, "D7", "alice");
        }

        private static DataTable Run(Ldcommon.ldclasslibrary loSession) => new Register().getClientlisttable(1, 0, "", "", "", "", "", loSession);

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void ListsTheFirmsEnquiriesWithTheirDerivedColumns(int tnAccessControl)
        {
            var loSession = Db.Session("4C");
            loSession.gcUserid = "7";
            loSession.gnAccessControl = tnAccessControl;

            DataTable loRows = Run(loSession);

            // The expected order runs from CLREGFROM 5 down to 1, and the enquiry without a branch
            // is not listed.
            Assert.Equal(new[] { "gamma", "Alpha", "delta", "beta" }, loRows.Rows.Cast<DataRow>().Select(r => (string)r["CLCOMPANY"]));
            // Mobile and phone are joined with "# " when both are present ("999# 020"); otherwise
            // the one present is shown, and null when neither is.
            Assert.Equal(new object[] { null, "021", "998", "999# 020" }, loRows.Rows.Cast<DataRow>().Select(r => r["VIEWMOBILENO"] as string));
            Assert.Equal(new object[] { null, "Showroom", "Customer Portal", "Company" }, loRows.Rows.Cast<DataRow>().Select(r => r["CLREGFROMNAME"] as string));
            Assert.Equal(new object[] { null, null, null, "Regisgtered" }, loRows.Rows.Cast<DataRow>().Select(r => r["ENQUIRYSTATUS"] as string));
            Assert.Equal(0m, loRows.Rows[0]["REJECTSTATUS"]);
            // The dealer column may be absent, so the check reads it only if the table contains
            // it.
            Assert.Equal(tnAccessControl == 1 ? "D7-alice" : null, loRows.Columns.Contains("CLASSIGNDEALER") ? loRows.Rows[0]["CLASSIGNDEALER"] : null);
            Assert.Equal("NO OF ROWS::4", loSession.gcErrormessage);
        }

        [Fact]
        public void AFamilyFilterLoginSeesItsHeadOfficesFamilies()
        {
            var loSession = Db.Session("4C", "D1");
            (loSession.gnSubho, loSession.gnFamilyfilter) = (1, 1);
            // HO1 holds beta (F1), Alpha (F2) and delta (F9); delta is expected to drop out
            // because F9 is not among the families, and the blank entries add nothing.
            loSession.gaSubbranchho = new[] { "HO1", "" };
            loSession.gaSubbranchcode = new[] { "F1", "F2", "" };

            Assert.Equal(new[] { "Alpha", "beta" }, Run(loSession).Rows.Cast<DataRow>().Select(r => (string)r["CLCOMPANY"]));
        }

        [Fact]
        public void FullListsWithNoBlankEntryAreClosedToo()
        {
            var loSession = Db.Session("4C", "D1");
            (loSession.gnSubho, loSession.gnFamilyfilter) = (1, 1);
            loSession.gaSubbranchho = new[] { "HO1" };
            loSession.gaSubbranchcode = new[] { "F1", "F2" };

            // The same lists without the blank entries must give the same two companies.
            Assert.Equal(new[] { "Alpha", "beta" }, Run(loSession).Rows.Cast<DataRow>().Select(r => (string)r["CLCOMPANY"]));
        }

        [Fact]
        public void TheTablesAreNamedAfterTheTablePrefix()
        {
            var loSession = Db.Session("4C");
            // The prefix is put before each table name, so the query refers to a table that does
            // not exist and the error names it.
            loSession.gcTableprefix = "NOSUCH_";

            Assert.Null(Run(loSession));
            Assert.StartsWith("Error while fetching client registration list information", loSession.gcErrormessage);
            Assert.Contains("NOSUCH_TMP_MST_FIRMANGLES_ENQUIRY", loSession.gcErrormessage, StringComparison.OrdinalIgnoreCase);
        }
    }
}
