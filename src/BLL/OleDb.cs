using System;

namespace BLL
{
    /// <summary>The library's own database as a data source: its connection string (the CR_CONNECTION setting, else the
    /// local database) and the statement that a read of it runs (the database's date and time).</summary>
    public class OleDb
    {
        public string ConnectionString { get; set; } =
            Environment.GetEnvironmentVariable("CR_CONNECTION") ?? "User Id=cr;Password=cr;Data Source=127.0.0.1:5432/commonregister";

        public string CommandText { get; set; } = "SELECT SYSDATE FROM DUAL";
    }
}
