using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;

namespace BLL
{
    /// <summary>Runs the read that an OleDb source describes inside one transaction on the library's database.</summary>
    public class Database
    {
        /// <summary>Opens the source's connection, fills <paramref name="toDataset"/> with what its statement reads and
        /// commits; on failure rolls back and rethrows. Returns the number of rows read.</summary>
        public int Transaction(OleDb toSource, ref DataSet toDataset)
        {
            using var loConnection = new OracleConnection(toSource.ConnectionString);
            loConnection.Open();
            using OracleTransaction loTransaction = loConnection.BeginTransaction();
            try
            {
                using var loAdapter = new OracleDataAdapter(new OracleCommand(toSource.CommandText, loConnection) { Transaction = loTransaction });
                int lnRows = loAdapter.Fill(toDataset);
                loTransaction.Commit();
                return lnRows;
            }
            catch (Exception)
            {
                loTransaction.Rollback();
                throw;
            }
        }
    }
}
