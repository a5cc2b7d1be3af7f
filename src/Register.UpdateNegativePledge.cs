/*
 * Applies a margin collateral XML file to the database. Each row of the file becomes one element
 * in a set of parallel arrays, and those arrays drive a single array-bound Oracle UPDATE inside
 * one transaction on the caller's connection in loLdcommon. UpdateNegativePledge returns an empty
 * string after commit and null on failure, leaving the reason in loLdcommon.gcErrormessage. A
 * failure inside the try rolls back, writes the error log and closes the connection. On every exit
 * from the try, the finally block disposes the shared data adapter and connection and sets both to
 * null, so the caller must supply a fresh open connection before calling again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;
using System.Text.RegularExpressions;
using BLL;


namespace commonregister
{
    public partial class Register : BllDisposable
    {
        /// <summary>
        /// Expects loLdcommon.gcConn to be open. tdExecutiondate is written unchanged as the new
        /// ExecutionDate, and its date part alone selects the rows. The firm number, user id and
        /// tcMachineIP also narrow which rows are updated.
        /// </summary>
        public string UpdateNegativePledge(
            ldclasslibrary loLdcommon,
            string tcMarginreqfile,
            string tcMachineIP,
            DateTime tdExecutiondate)
        {
            DataTable loDtMarginreqfile = new DataTable();
            string lcSql = string.Empty;
            OracleTransaction myTransaction = null;
            // Created up front so the transaction and the single UPDATE later share one command
            // object.
            var myCommand = loLdcommon.gcConn.CreateCommand();

            // Parallel lists: index i in each holds the value for the i-th XML row. Every list
            // ends with the same count because array binding sends element i of each parameter
            // together.
            List<string> lcClientCodes = new List<string>();
            List<string> lcScripType = new List<string>();
            List<string> lcScripCode = new List<string>();
            List<DateTime> ldAvailableDate = new List<DateTime>();
            List<DateTime> ldApprovedDate = new List<DateTime>();
            List<double> lnQuantity = new List<double>();
            List<double> lnQuantityBranch = new List<double>();
            List<long> lnPledgeId = new List<long>();

            List<string> lcTransStatus = new List<string>();
            List<string> lcMarginType = new List<string>();
            List<string> lcPledgeDealer = new List<string>();
            List<string> lcSecurityStatus = new List<string>();
            List<long> lnSerialNo = new List<long>();
            List<long> lnPledgeSerialNo = new List<long>();

            // A 32-bit process on a 64-bit OS is refused before the try, so the finally block does
            // not run here: the connection is closed but gcConn is neither disposed nor set to
            // null.
            if (Environment.Is64BitOperatingSystem == true)
            {
                if (Environment.Is64BitProcess == false)
                {
                    loLdcommon.gcErrormessage = "Please use 64 bit instance of NMF Application";

                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    return null;
                }
            }

            // An unopened connection is left untouched, and nothing is disposed on this path
            // because it also lies outside the try.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Oracle Connection not established.";
                return null;
            }

            try
            {
                // From here on, early returns are inside the try, so after the connection is
                // closed the finally block also disposes it and sets gcConn to null.
                if (string.IsNullOrWhiteSpace(tcMarginreqfile))
                {
                    loLdcommon.gcErrormessage = "Margin Collateral File " + tcMarginreqfile + " Could not be processed as file name not defined.";

                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                if (File.Exists(tcMarginreqfile) == false)
                {
                    loLdcommon.gcErrormessage = "Margin Collateral File " + tcMarginreqfile + " Could not be processed as file could not be found.";

                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    return null;
                }

                // ReadXml builds the table from the file, so every column named in the loop must
                // exist. An absent column, or a missing value in a numeric column, throws and ends
                // in the catch.
                loDtMarginreqfile.ReadXml(tcMarginreqfile);
                DataTable loDtSrvtime = new DataTable();

                // One pass per file row. For example, a file with 3 rows leaves every list with 3
                // elements, which later become an ArrayBindCount of 3.
                for (int lnRow = 0; lnRow <= loDtMarginreqfile.Rows.Count - 1; lnRow++)
                {
                    loDtSrvtime = new DataTable();
                    long lnPledgeSeqNo = 0;
                    // The server function is queried once per row, and its value, converted to
                    // long, becomes that row's pledge id. loDtSrvtime is replaced on each pass, so
                    // Rows[0] is always this query's result.
                    lcSql = "Select LdCommon.Fn_Get_SrvTime SrvTime from Dual";
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                    loLdcommon.moDataadapter.Fill(loDtSrvtime);
                    lnPledgeSeqNo = Convert.ToInt64(loDtSrvtime.Rows[0]["SrvTime"]);
                    lcClientCodes.Add(Convert.ToString(loDtMarginreqfile.Rows[lnRow]["ClientCode"]));
                    lcScripType.Add(Convert.ToString(loDtMarginreqfile.Rows[lnRow]["ScripType"]));
                    lcScripCode.Add(Convert.ToString(loDtMarginreqfile.Rows[lnRow]["ScripCode"]));
                    // Both date lists receive the caller's execution date unchanged, time of day
                    // included.
                    ldAvailableDate.Add(tdExecutiondate);
                    ldApprovedDate.Add(tdExecutiondate);
                    lnQuantity.Add(Convert.ToDouble(loDtMarginreqfile.Rows[lnRow]["Quantity"]));
                    lnQuantityBranch.Add(Convert.ToDouble(loDtMarginreqfile.Rows[lnRow]["Quantity"]));
                    lnPledgeId.Add(lnPledgeSeqNo);

                    lcTransStatus.Add(Convert.ToString(loDtMarginreqfile.Rows[lnRow]["TransStatus"]));
                    lcMarginType.Add(Convert.ToString(loDtMarginreqfile.Rows[lnRow]["MarginType"]));
                    lcPledgeDealer.Add(Convert.ToString(loDtMarginreqfile.Rows[lnRow]["Pledgedealer"]));
                    lcSecurityStatus.Add(Convert.ToString(loDtMarginreqfile.Rows[lnRow]["SecurityStatus"]));
                    // SrNo and Pledgerejectcode are parsed as 64-bit integers and feed the
                    // SecuritySerno and Pledgerejectcode columns.
                    lnSerialNo.Add(Convert.ToInt64(loDtMarginreqfile.Rows[lnRow]["SrNo"]));
                    lnPledgeSerialNo.Add(Convert.ToInt64(loDtMarginreqfile.Rows[lnRow]["Pledgerejectcode"]));
                }

                // Each parameter later receives an array instead of a scalar, one element per file
                // row.
                OracleParameter ClientCodeParam = new OracleParameter("CLIENTCODE", OracleDbType.Char);
                OracleParameter ScripTypeParam = new OracleParameter("SCRIPTYPE", OracleDbType.Char);
                OracleParameter ScripCodeParam = new OracleParameter("SCRIPCODE", OracleDbType.Char);
                OracleParameter MarginTypeParam = new OracleParameter("MARGINTYPE", OracleDbType.Char);
                OracleParameter PledgeDealerParam = new OracleParameter("PLEDGEDEALER", OracleDbType.Char);
                OracleParameter SecurityStatusParam = new OracleParameter("SECURITYSTATUS", OracleDbType.Char);
                OracleParameter TransStatusParam = new OracleParameter("TRANSSTATUS", OracleDbType.Char);
                OracleParameter AvailableDateParam = new OracleParameter("AVAILABLEDATE", OracleDbType.Date);
                OracleParameter ApprovedDateParam = new OracleParameter("APPROVEDDATE", OracleDbType.Date);
                OracleParameter QuantityParam = new OracleParameter("QUANTITY", OracleDbType.Double);
                OracleParameter QuantityBranchParam = new OracleParameter("QUANTITYBR", OracleDbType.Double);
                OracleParameter SrNoParam = new OracleParameter("SERIALNO", OracleDbType.Int64);
                OracleParameter PledgeSerialNoParam = new OracleParameter("PLEDGESERIALNO", OracleDbType.Int64);
                OracleParameter PledgeIdParam = new OracleParameter("PLEDGEID", OracleDbType.NChar);

                OracleParameter FirmNumberParam = new OracleParameter("FIRMNUMBER", OracleDbType.Varchar2);
                OracleParameter UserIdParam = new OracleParameter("USERID", OracleDbType.Varchar2);
                OracleParameter UserIpParam = new OracleParameter("USERIPADDRESS", OracleDbType.Varchar2);

                // The transaction starts only after every file row has been read. A bad row
                // therefore fails before anything is written, and there is nothing to roll back.
                myTransaction = loLdcommon.gcConn.BeginTransaction();
                myCommand.Transaction = myTransaction;

                // Formatting to dd/MM/yyyy and parsing back drops the time of day, leaving
                // midnight of the same date. Only this date-only value is used in the WHERE
                // clause.
                DateTime ldExecutiondate = DateTime.ParseExact(tdExecutiondate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture), "dd/MM/yyyy", new CultureInfo("en-US"));

                // With no rows, the UPDATE is skipped but the empty transaction is still
                // committed, so an empty file returns an empty string.
                if (lcClientCodes.Count() > 0)
                {
                    //===================================Margin Collateral=======================================//
                    lcSql = "UPDATE Tradetest.Loanmargingaddressproofmapping SET ExecutionDate=:AvailableDate, ClientCode=:ClientCode, ScriptType=:ScripType, ";
                    lcSql += "ScriptCode=:ScripCode, Quantity=:Quantity, TransStatus=:TransStatus, MarginType=:MarginType, Pledgedealer=:Pledgedealer, SecurityStatus=:SecurityStatus, ";
                    lcSql += "SecuritySerno=:SerialNo, Pledgerejectcode=:PledgeSerialNo ";
                    lcSql += ",LastUpdatedDateTime=SYSDATE";
                    // Rows are matched by the fixed code 'THU', firm, execution date, user id and
                    // the caller's machine IP. The client, scrip and quantity values are written
                    // to the row, not used to select it.
                    lcSql += " WHERE AddressProofTypeCode in ('THU')";
                    lcSql = lcSql + " AND FirmNumber=:FIRMNUMBER";
                    // The date goes into the SQL as text. A dd/MM/yyyy string is ten characters,
                    // so Substring(0, 10) keeps all of it, and Oracle reads it back with the
                    // matching dd/mm/yyyy mask.
                    lcSql += " AND ExecutionDate=To_Date('" + ldExecutiondate.ToString("dd/MM/yyyy").Substring(0, 10) + "','dd/mm/yyyy')";
                    lcSql = lcSql + " And USERID=:USERID and Userip_Address=:USERIPADDRESS";

                    myCommand.CommandType = System.Data.CommandType.Text;
                    myCommand.CommandText = lcSql;
                    // BindByName makes ODP.NET match parameters to the :names in the SQL rather
                    // than to their order in Parameters.
                    myCommand.BindByName = true;
                    // ArrayBindCount makes ODP.NET run the statement once per array element, so
                    // every parameter value must be an array of exactly this length.
                    myCommand.ArrayBindCount = lcClientCodes.Count();

                    //Clearing Parameter for every Query
                    myCommand.Parameters.Clear();

                    AvailableDateParam.Value = ldAvailableDate.ToArray();
                    ClientCodeParam.Value = lcClientCodes.ToArray();
                    ScripTypeParam.Value = lcScripType.ToArray();
                    ScripCodeParam.Value = lcScripCode.ToArray();
                    TransStatusParam.Value = lcTransStatus.ToArray();
                    MarginTypeParam.Value = lcMarginType.ToArray();
                    PledgeDealerParam.Value = lcPledgeDealer.ToArray();
                    SecurityStatusParam.Value = lcSecurityStatus.ToArray();
                    ApprovedDateParam.Value = ldApprovedDate.ToArray();
                    QuantityParam.Value = lnQuantity.ToArray();
                    QuantityBranchParam.Value = lnQuantityBranch.ToArray();
                    PledgeIdParam.Value = lnPledgeId.ToArray();
                    SrNoParam.Value = lnSerialNo.ToArray();
                    PledgeSerialNoParam.Value = lnPledgeSerialNo.ToArray();

                    // Per-call values are repeated to the same length as the row arrays. With 3
                    // rows, FIRMNUMBER becomes a 3-element array holding gcFirmnumber three times.
                    FirmNumberParam.Value = Enumerable.Repeat(loLdcommon.gcFirmnumber, lcClientCodes.Count()).ToArray();
                    UserIdParam.Value = Enumerable.Repeat(loLdcommon.gcUserid, lcClientCodes.Count()).ToArray();
                    UserIpParam.Value = Enumerable.Repeat(tcMachineIP, lcClientCodes.Count()).ToArray();

                    myCommand.Parameters.Add(AvailableDateParam);
                    myCommand.Parameters.Add(ClientCodeParam);
                    myCommand.Parameters.Add(ScripTypeParam);
                    myCommand.Parameters.Add(ScripCodeParam);
                    myCommand.Parameters.Add(TransStatusParam);
                    myCommand.Parameters.Add(MarginTypeParam);
                    myCommand.Parameters.Add(PledgeDealerParam);
                    myCommand.Parameters.Add(SecurityStatusParam);
                    myCommand.Parameters.Add(ApprovedDateParam);
                    myCommand.Parameters.Add(QuantityParam);
                    myCommand.Parameters.Add(QuantityBranchParam);
                    myCommand.Parameters.Add(PledgeIdParam);
                    myCommand.Parameters.Add(SrNoParam);
                    myCommand.Parameters.Add(PledgeSerialNoParam);

                    myCommand.Parameters.Add(FirmNumberParam);
                    myCommand.Parameters.Add(UserIdParam);
                    myCommand.Parameters.Add(UserIpParam);

                    // A single round trip runs the UPDATE for every row.
                    myCommand.ExecuteNonQuery();
                }
                // Commit happens before cleanup. Setting myTransaction to null afterwards means an
                // exception during cleanup reaches the catch without a rollback attempt on the
                // finished transaction.
                myTransaction.Commit();
                myTransaction?.Dispose();
                myTransaction = null;
                myCommand?.Parameters?.Clear();
                myCommand?.Dispose();
                myCommand = null;
                loDtMarginreqfile?.Rows?.Clear();
                loDtMarginreqfile?.Dispose();
                loDtSrvtime?.Rows?.Clear();
                loDtSrvtime?.Dispose();
                lcSql = null;
                ClientCodeParam?.Dispose();
                ScripTypeParam?.Dispose();
                ScripCodeParam?.Dispose();
                MarginTypeParam?.Dispose();
                TransStatusParam?.Dispose();
                QuantityParam?.Dispose();
                QuantityBranchParam?.Dispose();
                AvailableDateParam?.Dispose();
                PledgeIdParam?.Dispose();
                ApprovedDateParam?.Dispose();
                FirmNumberParam?.Dispose();
                UserIdParam?.Dispose();
                UserIpParam?.Dispose();

                ClientCodeParam = null;
                ScripTypeParam = null;
                ScripCodeParam = null;
                MarginTypeParam = null;
                TransStatusParam = null;
                QuantityParam = null;
                QuantityBranchParam = null;
                AvailableDateParam = null;
                PledgeIdParam = null;
                ApprovedDateParam = null;
                FirmNumberParam = null;
                UserIdParam = null;
                UserIpParam = null;
                // An empty string signals success, which callers tell apart from the null failure
                // result.
                return "";
            }
            catch (Exception ex)
            {
                int lnLinenumber = 0;
                // Takes the digits after the first ":line " in the stack trace. lnLinenumber stays 0
                // when the trace carries no line information.
                if (Regex.IsMatch(ex.StackTrace, @":line (\d+)"))
                {
                    if (Regex.Match(ex.StackTrace, @":line (\d+)").Index > 0)
                    {
                        lnLinenumber = Convert.ToInt32(Regex.Match(ex.StackTrace, @":line (\d+)").Groups[1].Value);
                    }
                }
                // The message combines the exception text, the method name and the value taken
                // from the stack trace, which is 0 when none was found.
                loLdcommon.gcErrormessage = "Error - " + ex.Message + System.Environment.NewLine +
                "Calling Function - " + System.Reflection.MethodBase.GetCurrentMethod().Name + " Line Number - " + lnLinenumber.ToString();

                // The log receives whatever lcSql held at the failure. That is empty, the
                // server-time query, or the UPDATE, depending on how far the method got.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage,
                    loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSql);

                // A rollback happens only when the failure came after BeginTransaction and before
                // the commit cleared myTransaction.
                if (myTransaction != null)
                {
                    myTransaction.Rollback();
                }

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                return null;
            }
            finally
            {
                // Runs on every exit from the try, success included. The shared adapter and
                // connection are disposed and nulled in loLdcommon, so later code must not reuse
                // them.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;

                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
