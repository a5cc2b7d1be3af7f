/*
 * Seeds pending orders, a placed sell bid and withheld bills, then checks that
 * Register.getMutualfundNotionalregister with angle 1 returns one table. The sections come one
 * after another: pending orders, then placed sell orders, then withheld bills, four rows in all
 * with a matching count message. A second test checks that a closed session connection gives null
 * with its message.
 */
using System;
using System.Data;
using System.Linq;
using Ldcommon;
using Xunit;

namespace commonregister.Tests
{
    public class MutualfundNotionalregisterTests
    {
        [Fact]
        public void ListsPendingOrdersPlacedSellBidsAndWithheldBillsOneSectionAfterAnother()
        {
            // Orders 101 to 104 share one padded client, " C1 ". Only 101 and 104 are expected.
            // 102 differs from 101 only by its later obtain time, and 103 has neither a
            // HTDFORM_NET nor an ORDAUTH_LOG row.
            foreach ((int lnOrder, string lcObtained) in new[] { (101, "2024-01-05 10:00"), (102, "2024-01-06 10:00"), (103, "2024-01-05 10:00"), (104, "2024-01-05 10:00") })
                Db.Exec("INSERT INTO V_WO_CLIENTS_ORDER_WITH_USERID_BR (CUSTCODE, ORDER_NO, OVERDUE_AMOUNT, ORDERVALIDITY, ODWOQTY, QTYTYPE, COM_ODWORDER_FLAG, OKCXLTRPLFLG, STATUS, ORDAUTH_ODWFROMTIME, ORDAUTH_ORDOWTIME, OBTAIN_SYSDATETIM) " +
                    "VALUES (' C1 ', :o, 50, '05/01/2024', 5, 'D', 'ONTO.COM', 'N', 'ACTIVE', '05-01-2024', '10:00:00', :t)", lnOrder, DateTime.Parse(lcObtained));
            Db.Exec("INSERT INTO HTDFORM_NET (ORDER_NO, RAGRSW_FLAG) VALUES (101, 'PENDING')");
            Db.Exec("INSERT INTO HTDFORM_NET (ORDER_NO, RAGRSW_FLAG) VALUES (102, 'PENDING')");
            Db.Exec("INSERT INTO ORDAUTH_LOG (ORDER_NO, APPAREA, CLTORD_STAT, APPRSTATUS, TEMPCXL, BILL_FLAG) VALUES (104, 'AA', 3, 'DONE', 'N', '0')");
            Db.Exec("INSERT INTO TKIIQS_COLLATERAL_SELL_BIDS_NET VALUES ('BS1')");
            // The same bid is seeded for firms 5D and 5X, and only the session firm's bid is
            // expected, with its client shown as CL5D.
            foreach (string lcFirm in new[] { "5D", "5X" })
                Db.Exec("INSERT INTO TKIIQS_SELL_BIDS_NET (PROCESS_DATE, ORDER_NO, CMBP_ID_DPCLTNO, BS, DP_ID, ORDERVALIDITY, ORDERVALIDITY_DATE, BS_STATUS, FIRM_NUMBER) " +
                    "VALUES (TRUNC(SYSDATE), 1, 'CL' || :f, 'BS1', 'DP1', 'D', SYSDATE + 1, 'OPEN', :f)", lcFirm, lcFirm);
            foreach ((int lnOrder, int lnDaysAgo) in new[] { (7, 0), (8, 1) })
            {
                // Two withheld bills, one logged today and one a day ago. Only one row is expected
                // in the last section. The HTDFORM reference is padded (" R1 "), while GRB_LOG
                // holds plain "R1".
                Db.Exec("INSERT INTO HTDFORM (STATUS, SETT_TYPE, STT, APP_AREA, LOADPROCESSED, ORDER_NO, REFERENCE, SCRIPNAME, SETT_NO, BUY_SELL, BILL_QTY, WITHHELD_REASON) VALUES ('N', 'N', 0, 'IK', 'Y', :o, ' R1 ', 'ABC', '24001', 'B', 10, 'KYC')", lnOrder);
                Db.Exec("INSERT INTO GRB_LOG VALUES (:o, 'R1', SYSDATE - :d)", lnOrder, lnDaysAgo);
            }
            ldclasslibrary loSession = Db.Session("5D");

            DataTable loRows = new Register().getMutualfundNotionalregister(1, loSession);

            Assert.Equal(new object[] { "DND 101-/DISCLOSED QTY 5", "DND 104-/DISCLOSED QTY 5", DBNull.Value, DBNull.Value }, loRows.Rows.Cast<DataRow>().Select(r => r["COLUMN12"]));
            // The padded client code is expected back trimmed.
            Assert.Equal("C1", loRows.Rows[0]["CUSTCODE"]);
            Assert.Equal("- PLACED SELL ORDERS - DP : DP1CLTID. : CL5D", loRows.Rows[2]["COLUMN2"]);
            Assert.Equal("ABC  -  24001/N  /  B  /  10    Reason: KYC", loRows.Rows[3]["COLUMN3"]);
            Assert.Equal("Count is:4", loSession.gcErrormessage);
        }

        [Fact]
        public void ClosedConnectionReturnsNull()
        {
            ldclasslibrary loSession = Db.Session("5D");
            loSession.gcConn.Close();

            Assert.Null(new Register().getMutualfundNotionalregister(1, loSession));
            // The message is set before any rows are read; no exception escapes.
            Assert.Equal("Db Connect failed", loSession.gcErrormessage);
        }
    }
}
