/*
 * Tests Register.getPledgepickupvalue for 5 March 2024 against items that the static constructor
 * seeds once. The seed holds welcome-letter dates per angle, income rows with branch, closed flag,
 * arrear and due, a deleted item, a branch mapping and two family links. Items sorts the returned
 * ids, so the test checks only which ids come back and how often.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace commonregister.Tests
{
    public class PledgepickupvalueTests
    {
        static PledgepickupvalueTests()
        {
            Db.InsertRow("WELCOME_LETTER_DETAILS_VW", "4E", new DateTime(2024, 3, 1), "A1");
            Db.InsertRow("WELCOME_LETTER_DETAILS_VW", "4E", new DateTime(2024, 3, 10), "A2");
            Db.InsertRow("WELCOME_LETTER_DETAILS_MV", "4E", new DateTime(2024, 3, 2), "A3");
            // item, branch, angle, closed, arrear, due
            foreach ((string i, string b, string a, string c, int? r, int? d) in new (string, string, string, string, int?, int?)[] { ("I1", "BR1", "A1", null, 5, null), ("I2", "BR2", "A1", null, null, 0),
                ("I3", "BR1", "A1", "Y", 5, 5), ("I4", "BR1", "A2", null, 5, 5), ("I5", "BR2", "A3", null, null, 3), ("I6", "BR1", "A1", null, 5, 5), ("I7", "BR3", "A1", null, null, null) })
                Db.InsertRow("THPP_INCOMEREPORT_VW", "4E", i, b, a, c, r, d);
            // I3 is closed, I4's angle A2 has its welcome letter on 10 March, after the run date,
            // and I6 is listed as deleted, so none of the three come back.
            Db.InsertRow("DELETED_ITEMS", "4E", "I6", null, new DateTime(2024, 3, 1));
            Db.InsertRow("HO_BRANCHES", "4E", "BR2", "TESTER");
            Db.InsertRow("FAMDET_VW", "I2", "4E", "F1");
            Db.InsertRow("FAMDET_VW", "I5", "4E", "F2");
        }

        private static string Items(Ldcommon.ldclasslibrary loSession) =>
            string.Join(",", new Register().getPledgepickupvalue(1, new DateTime(2024, 3, 5), loSession).Rows.Cast<DataRow>().Select(r => (string)r["ITEM_ID"]).OrderBy(i => i));

        [Fact]
        public void ReturnsTheOpenItemsUpToTheDateOnceMoreWhenDueLessDeleted()
        {
            var loSession = Db.Session("4E");

            // I1 (arrear 5) and I5 (due 3) appear twice, while I2 (due 0) and I7 (neither set)
            // appear once.
            Assert.Equal("I1,I1,I2,I5,I5,I7", Items(loSession));
            Assert.Equal("Query executed....6", loSession.gcErrormessage);
        }

        [Theory]
        [InlineData(0, 3, 0, "I2,I5,I5")]       // the login's own branch
        [InlineData(1, 3, 0, "I1,I1,I2,I5,I5")] // its sub-branches
        [InlineData(1, 3, 1, "I2,I5,I5")]       // and the items of its families
        [InlineData(1, 76, 0, "I2,I5,I5")]      // the user's branches
        public void ABranchLoginSeesItsBranchesAndItems(int tnSubho, int tnBranches, int tnFamily, string tcItems)
        {
            var loSession = Db.Session("4E", "H1");
            loSession.gcBranchcode = "BR2";
            (loSession.gnSubho, loSession.gnFamilyfilter) = (tnSubho, tnFamily);
            // With three entries the list is BR1, BR2 and a blank. A 76-entry list of X matches no
            // branch, yet BR2's items come back, BR2 being the branch that HO_BRANCHES holds for
            // this firm.
            loSession.gaSubbranchho = tnBranches == 3 ? new[] { "BR1", "BR2", "" } : Enumerable.Repeat("X", tnBranches).ToArray();
            loSession.gaSubbranchcode = new[] { "F1", "F2", "" };

            Assert.Equal(tcItems, Items(loSession));
        }

        [Fact]
        public void FullListsWithNoBlankEntryAreClosedToo()
        {
            var loSession = Db.Session("4E", "H1");
            (loSession.gnSubho, loSession.gnFamilyfilter) = (1, 1);
            loSession.gaSubbranchho = new[] { "BR1", "BR2" };
            loSession.gaSubbranchcode = new[] { "F1", "F2" };

            // Without a trailing blank entry, the sub-branch and family lists narrow the rows
            // exactly as the three-entry lists with a blank do.
            Assert.Equal("I2,I5,I5", Items(loSession));
        }
    }
}
