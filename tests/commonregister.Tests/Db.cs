using System;
using System.Data;
using System.Globalization;
using System.Linq;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;

namespace commonregister.Tests
{
    /// <summary>The test database (the CR_CONNECTION setting, else the local one that stubs/setup-db.sh makes): fresh
    /// connections, sessions as a caller fills them, and rows inserted through the stand-in.</summary>
    internal static class Db
    {
        public static string ConnectionString =>
            Environment.GetEnvironmentVariable("CR_CONNECTION") ?? "User Id=cr;Password=cr;Data Source=127.0.0.1:5432/commonregister";

        public static OracleConnection Open()
        {
            var loConnection = new OracleConnection(ConnectionString);
            loConnection.Open();
            return loConnection;
        }

        /// <summary>A head-office login of <paramref name="tcFirm"/> with a freshly opened connection.</summary>
        public static ldclasslibrary Session(string tcFirm, string tcBranchid = "HO") => new ldclasslibrary
        {
            gcConn = Open(),
            gcFirmnumber = tcFirm,
            gcUserid = "TESTER",
            gcBranchid = tcBranchid,
            gcBranchcode = tcBranchid,
            gcLoginipaddress = "127.0.0.1",
            gcTableprefix = string.Empty,
            gcFinancialyear = "2024",
            gaSubbranchho = new[] { string.Empty },
            gaSubbranchcode = new[] { string.Empty },
        };

        /// <summary>Runs one statement (Oracle SQL, :binds by position) on its own connection.</summary>
        public static int Exec(string tcSql, params object[] taValues)
        {
            using OracleConnection loConnection = Open();
            using var loCommand = new OracleCommand(tcSql, loConnection);
            foreach (object loValue in taValues) loCommand.Parameters.Add(new OracleParameter("p", loValue));
            return loCommand.ExecuteNonQuery();
        }

        /// <summary>Inserts one row of the given values into <paramref name="tcInto"/>: "TABLE (COLUMNS)", or "TABLE"
        /// for all its columns in order.</summary>
        public static int InsertRow(string tcInto, params object[] taValues) =>
            Exec("INSERT INTO " + tcInto + " VALUES (" + string.Join(",", taValues.Select((v, i) => ":p" + i)) + ")", taValues);

        /// <summary>Runs <paramref name="toRun"/> with <paramref name="tcCulture"/> as the current culture, then
        /// puts the culture back.</summary>
        public static T InCulture<T>(string tcCulture, Func<T> toRun)
        {
            CultureInfo loCulture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo(tcCulture);
            try { return toRun(); }
            finally { CultureInfo.CurrentCulture = loCulture; }
        }

        public static DataTable Query(string tcSql, params object[] taValues)
        {
            using OracleConnection loConnection = Open();
            using var loCommand = new OracleCommand(tcSql, loConnection);
            foreach (object loValue in taValues) loCommand.Parameters.Add(new OracleParameter("p", loValue));
            var loTable = new DataTable();
            new OracleDataAdapter(loCommand).Fill(loTable);
            return loTable;
        }
    }
}
