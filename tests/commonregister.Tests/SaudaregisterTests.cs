/*
 * Checks that Register.getSaudaregister with empty settlement arguments returns null and leaves
 * its invalid-parameters message on the session.
 */
using System;
using Ldcommon;
using Xunit;

namespace commonregister.Tests
{
    public class SaudaregisterTests
    {
        [Fact]
        public void NoSettlementFilterReturnsNullWithItsMessage()
        {
            ldclasslibrary loSession = Db.Session("6S");

            Assert.Null(new Register().getSaudaregister(1, "", "", DateTime.Today, loSession, 0));
            Assert.Equal("Error @ getSaudaregister - Invalid Parameters ", loSession.gcErrormessage);
        }
    }
}
