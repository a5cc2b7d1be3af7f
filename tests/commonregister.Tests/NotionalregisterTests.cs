/*
 * Checks Register.getNotionalregister against rows seeded into the shared test database through
 * Db. One case pins which orders and columns come back, and the other the null result when no
 * settlement filter is given. Both also expect a message in gcErrormessage and the session's
 * gcConn to be null after the call.
 */
using System;
using System.Data;
using System.Linq;
using Ldcommon;
using Xunit;

namespace commonregister.Tests
{
    public class NotionalregisterTests
    {
        [Fact]
        public void ReturnsTheFirmsOpenTransmisOrdersWithTheirUnderlyingNewestContractFirst()
        {
            Db.Exec("INSERT INTO V_ENTITY (ENTITY_CODE, DESCRIPTION) VALUES ('3NU1', 'Gold')");
            // Each of T3 to T6 breaks exactly one condition that T1 meets: a TICKET_FAIL of Y, a
            // date past the range, a close-out method other than TRANSMIS, or filter S2. T2 shows
            // that a blank TICKET_FAIL still counts as open.
            foreach ((string lcTicket, string lcDate, string lcUnderlying, string lcContract, string lcMethod, string lcFilter, string lcFail) in new[] {
                ("T1", "2024-01-10 15:00", "3NU1", "C2", "TRANSMIS", "S1", null), ("T2", "2024-01-31 23:00", "3NU9", "C1", "TRANSMIS", "S1", " "),
                ("T3", "2024-01-10 00:00", "3NU1", "C3", "TRANSMIS", "S1", "Y"), ("T4", "2024-02-01 00:00", "3NU1", "C4", "TRANSMIS", "S1", null),
                ("T5", "2024-01-10 00:00", "3NU1", "C5", "OTHER", "S1", null), ("T6", "2024-01-10 00:00", "3NU1", "C6", "TRANSMIS", "S2", null) })
                Db.Exec("INSERT INTO V_END_OF_DAY_ORDERS_ALL (TICKET_NUMBER, RISK_CODE, TRANSACTION_DATE, UNDERLYING, CONTRACT, CLOSE_OUT_METHOD, ORDER_AMOUNT, FIRM_NUMBER, SETTLEMENT_FILTER, TICKET_FAIL) " +
                    "VALUES (:t, 'PORTFOLIO', :d, :u, :c, :m, 100, '3N', :f, :x)", lcTicket, DateTime.Parse(lcDate), lcUnderlying, lcContract, lcMethod, lcFilter, lcFail);
            ldclasslibrary loSession = Db.Session("3N");

            // The end is 31 January 09:00, yet T2 at 23:00 that day comes back, so the whole end
            // day is in range; T1 (contract C2) comes before T2 (contract C1).
            DataTable loRows = new Register().getNotionalregister(1, "S1", loSession, new DateTime(2024, 1, 1), new DateTime(2024, 1, 31, 9, 0, 0));

            Assert.Equal(new[] { "T1", "T2" }, loRows.Rows.Cast<DataRow>().Select(r => (string)r["TICKET_NUMBER"]));
            Assert.Equal("Gold", loRows.Rows[0]["DESCRIPTION"]);
            // T2's underlying 3NU9 has no V_ENTITY row, so the order is kept with a null
            // description.
            Assert.Equal(DBNull.Value, loRows.Rows[1]["DESCRIPTION"]);
            Assert.Equal("Notional register record count: 2", loSession.gcErrormessage);
            Assert.Null(loSession.gcConn);
        }

        [Fact]
        public void AnEmptySettlementFilterReturnsNull()
        {
            ldclasslibrary loSession = Db.Session("3N");

            Assert.Null(new Register().getNotionalregister(1, "", loSession, DateTime.Today, DateTime.Today));
            Assert.Equal("Report may only be created with Settlement filter.", loSession.gcErrormessage);
            Assert.Null(loSession.gcConn);
        }
    }
}
