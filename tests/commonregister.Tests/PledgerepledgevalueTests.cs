/*
 * Tests Register.getPledgerepledgevalue against rows that Seed writes for each case under its own
 * firm code, because the class has no shared fixture. Run passes January 2024 as the period and 20
 * January as the trade-period date. Rows turns each result row into comma-joined text, with
 * decimals written without trailing zeros, and sorts the rows so that order does not matter. The
 * cases check the columns and figures for both angles, the branch and family limits for a login on
 * branch id S01, and the closed-connection message.
 */
using System;
using System.Data;
using System.Linq;
using Ldcommon;
using Xunit;

namespace commonregister.Tests
{
    public class PledgerepledgevalueTests
    {
        /// <summary>Scrip 1 (legal flag 1, branch CH1): transfers 100 for 5000, opening 30, movement 7; scrip 2 (flag 0,
        /// branch CH2): 10 for 200; one closing balance in the trade period of 20 Jan.</summary>
        private static void Seed(string f)
        {
            Db.Exec($"INSERT INTO VHABRANCH VALUES ('{f}BR', '{f}')");
            foreach ((string lcScrip, int lnPacket, decimal lnQty, decimal lnAmount, string lcCho, string lcName, int lnFlag) in new[] { ("1", 1, 100m, 5000m, "CH1", "Alpha", 1), ("2", 2, 10m, 200m, "CH2", "Beta", 0) })
            {
                // Packet numbers come from the firm code's second character. For 8A, 'A' is 65, so
                // scrip 1 gets 65 * 10 + 1 = 651 and scrip 2 gets 652, which keeps each firm's
                // packets apart.
                string c = f + lcScrip, p = f[1] * 10 + lnPacket + "";
                Db.Exec($"INSERT INTO VYASSCRIPMAST (TRCODE) VALUES ('{c}')");
                Db.Exec($"INSERT INTO VYASRIPTRANFO VALUES ('{f}', '{f}BR', '{c}', :q, :a, 'D{c}', 'T', {p}, 1, 'U')", lnQty, lnAmount);
                Db.Exec($"INSERT INTO VHAINDSPANALYSIS3 (SLIPNUMBER, SERIESREFNO, SCRIPCODE, PACKETNUMBER, LOTNUMBER, CHOBRANCHCODE, FAMILYBRANCHCODE) VALUES ('D{c}', 'S{f}', '{c}', {p}, 1, '{lcCho}', 'F{lcCho}')");
                Db.Exec($"INSERT INTO VHAPACKETTRAIL VALUES ({p}, 'S{f}')");
                Db.Exec($"INSERT INTO VHAPLEDGECLIENTMAST VALUES ('{c}', '{lcName}', {lnFlag})");
            }
            Db.Exec($"INSERT INTO VHATRSEGMENT VALUES ('S{f}', :d, '{f}', NULL)", new DateTime(2024, 1, 15));
            Db.Exec($"INSERT INTO VYASPOTOPENNING VALUES ('{f}', '{f}BR', '{f}1', 30, 'O', 'T', :d, 'R', 'U')", new DateTime(2024, 1, 10));
            Db.Exec($"INSERT INTO VYASPOTPLEDGEMOVEMENT VALUES ('{f}', '{f}BR', '{f}1', 7, 'S{f}', NULL, 'R', 'R', 'U')");
            Db.Exec($"INSERT INTO VYASBLCONCLOSINGBALANCENCE VALUES ('{f}9', '{f}', '{f}T', :d)", new DateTime(2030, 1, 1));
            Db.Exec($"INSERT INTO VYASTRANFO VALUES ('{f}T', :b, :e)", new DateTime(2024, 1, 1), new DateTime(2024, 1, 31));
        }

        private static DataTable Run(ldclasslibrary toSession, int tnAngle, int tnAddmethod = 1, bool tlMobile = false) =>
            new Register().getPledgerepledgevalue(tnAngle, new DateTime(2024, 1, 1), new DateTime(2024, 1, 31), toSession, new DateTime(2024, 1, 31), tnAddmethod, tlMobile, null, null, new DateTime(2024, 1, 20));

        private static string Rows(DataTable toTable) => string.Join(" | ", toTable.Rows.Cast<DataRow>()
            .Select(r => string.Join(",", r.ItemArray.Select(v => v is decimal d ? d.ToString("0.##") : v.ToString())))
            .OrderBy(s => s));

        [Theory]
        [InlineData(1, "8A", 1, true)]    // the transfer is dated by its packet trail
        [InlineData(2, "8B", 2, false)]   // by its slip's segment; tnAddmethod and tlMobile are not read
        public void ReturnsEachClientsPledgeFigures(int tnAngle, string tcFirm, int tnAddmethod, bool tlMobile)
        {
            Seed(tcFirm);
            ldclasslibrary loSession = Db.Session(tcFirm);

            DataTable loRows = Run(loSession, tnAngle, tnAddmethod, tlMobile);

            Assert.Equal(new[] { "PLEDGECLIENTTRCODE", "PLEDGECLIENTFIRSTNAME", "PLEDGENAME", "PLEDGEQTY", "PLEDGERATE", "PLEDGEPERCENT", "PLEDGEVALUE", "FDQTY" },
                loRows.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // Scrip 1's row carries -5000 as PLEDGENAME and 100 shares at 5000/100 = 50, while
            // scrip 2 with flag 0 gets Etd Of Beta at 200/10 = 20. The opening 30 shows as FDQTY
            // on its own row, and the closing balance gives an all-zero row for code 9.
            Assert.Equal($"{tcFirm}1,Alpha,-5000,100,50,50,0,0 | {tcFirm}1,Alpha,0,0,0,0,0,30 | {tcFirm}2,Beta,Etd Of Beta,10,20,20,0,0 | {tcFirm}9,,,0,0,0,0,0", Rows(loRows));
            Assert.Equal("Number of rows : 4", loSession.gcErrormessage);
            Assert.Null(loSession.gcConn);
        }

        [Theory]
        [InlineData("8C", 0, "CH2", null, "2")]           // a branch login sees its own branch's transfers
        [InlineData("8D", 1, "CH1", null, "1")]           // a sub-HO login those of its listed branches
        [InlineData("8N", 1, "CH1,CH2", "FCH2", "2")]     // and of its families among them
        public void ABranchLoginSeesItsBranchesTransfers(string tcFirm, int tnSubho, string tcBranches, string tcFamilies, string tcScrip)
        {
            Seed(tcFirm);
            ldclasslibrary loSession = Db.Session(tcFirm, "S01");
            loSession.gnSubho = tnSubho;
            loSession.gcBranchcode = tcBranches;
            // The comma list of branch codes also serves as the sub-branch list; with no family
            // code the filter is off and the family list holds one null.
            loSession.gaSubbranchho = tcBranches.Split(',');
            loSession.gnFamilyfilter = tcFamilies == null ? 0 : 1;
            loSession.gaSubbranchcode = new[] { tcFamilies };

            DataTable loRows = Run(loSession, 1);

            // Opening and closing rows have quantity 0, so only transfer rows are compared. CH2
            // alone, CH1 alone, or CH1 and CH2 limited to family FCH2 each leave one scrip.
            Assert.Equal(new[] { tcFirm + tcScrip }, loRows.Select("PLEDGEQTY > 0").Select(r => (string)r["PLEDGECLIENTTRCODE"]));
        }

        [Fact]
        public void ClosedConnectionReturnsNull()
        {
            ldclasslibrary loSession = Db.Session("8E");
            loSession.gcConn.Close();

            Assert.Null(Run(loSession, 1));
            Assert.Equal("Connection Failed", loSession.gcErrormessage);
        }
    }
}
