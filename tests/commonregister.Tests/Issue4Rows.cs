using System.Linq;

namespace commonregister.Tests
{
    /// <summary>Rows for the tests of issue 4: one INSERT of the given values into "TABLE (COLUMNS)" or "TABLE".</summary>
    internal static class Issue4Rows
    {
        public static void Ins(string tcInto, params object[] taValues) =>
            Db.Exec("INSERT INTO " + tcInto + " VALUES (" + string.Join(",", taValues.Select((v, i) => ":p" + i)) + ")", taValues);
    }
}
