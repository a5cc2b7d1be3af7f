/*
 * Builds and runs an Oracle query for notional register rows matching the caller's firm number and
 * settlement filter over a date range, and returns them as a DataTable. It reports its outcome
 * through loLdcommon.gcErrormessage: a row count on success, or a reason when it returns null. It
 * uses the connection and data adapter held on the shared ldclasslibrary instance. The finally
 * block disposes both and nulls them on every exit path, so each call needs a newly assigned open
 * connection.
 */
using BLL;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Data;
using System.Reflection;
using System.Text.RegularExpressions;

namespace commonregister
{
    /// <summary>
    /// This class handles all related to register - Notional for now
    /// </summary>
    public partial class Register : BllDisposable
    {
        /// <summary>
        /// Used for register - Notional
        /// </summary>
        public DataTable getNotionalregister(int tnAngleselection, string tcSettlementfilter,
                ldclasslibrary loLdcommon,
                DateTime tdStartdate, DateTime tdEnddate)
        {
            string lcSqlstatement = string.Empty;
            try
            {
                // An unopened connection returns null here. The finally block still disposes
                // gcConn and sets it to null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Report may only be created from an open database connection, "
                        + "have you logged in correctly?";
                    return null;
                }

                // A 32-bit process on a 64-bit operating system is refused, and the connection is
                // closed before returning null.
                if (Environment.Is64BitOperatingSystem && Environment.Is64BitProcess == false)
                {
                    loLdcommon.gcErrormessage =
                        "This application's architecture is set to x86 (32 bit)."
                        + " It needs to be changed to 'x64'"
                        + " on 64-bit operating systems.";

                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                // A null or empty settlement filter is refused. The query compares the filter by
                // equality, so it needs a value.
                if (string.IsNullOrEmpty(tcSettlementfilter))
                {
                    loLdcommon.gcErrormessage = "Report may only be created with Settlement filter.";

                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                // Rows are kept only for the PORTFOLIO risk code and the TRANSMIS close-out
                // method, and only where the fail flag is null or blank.
                lcSqlstatement = "SELECT A.TICKET_NUMBER,";
                lcSqlstatement = lcSqlstatement + "  A.TICKET_PTD_NO,";
                lcSqlstatement = lcSqlstatement + "  A.RISK_CODE,";
                lcSqlstatement = lcSqlstatement + "  A.TRANSACTION_DATE,";
                lcSqlstatement = lcSqlstatement + "  A.TRANSACTION_CODE,";
                lcSqlstatement = lcSqlstatement + "  A.RISK_COVER,";
                lcSqlstatement = lcSqlstatement + "  A.UNDERLYING,";
                lcSqlstatement = lcSqlstatement + "  A.CONTRACT,";
                lcSqlstatement = lcSqlstatement + "  A.CLOSE_OUT_METHOD,";
                lcSqlstatement = lcSqlstatement + "  A.ORDER_AMOUNT,";
                lcSqlstatement = lcSqlstatement + "  A.ORDER_CURRENCY,";
                lcSqlstatement = lcSqlstatement + "  A.ORDER_PRICE,";
                lcSqlstatement = lcSqlstatement + "  A.ORDER_SPREAD,";
                lcSqlstatement = lcSqlstatement + "  A.ORDER_SETTDATE,";
                lcSqlstatement = lcSqlstatement + "  A.FX_RATE,";
                lcSqlstatement = lcSqlstatement + " E.DESCRIPTION,";
                lcSqlstatement = lcSqlstatement + "  A.ORDER_NOTIONAL_AMOUNT";
                lcSqlstatement = lcSqlstatement + " FROM V_END_OF_DAY_ORDERS_ALL A,";
                lcSqlstatement = lcSqlstatement + " V_ENTITY E";
                lcSqlstatement = lcSqlstatement + " WHERE A.FIRM_NUMBER    = :firmnumber";
                lcSqlstatement = lcSqlstatement + " AND A.SETTLEMENT_FILTER = :settlementfilter";
                lcSqlstatement = lcSqlstatement + " AND A.RISK_CODE        = 'PORTFOLIO'";
                lcSqlstatement = lcSqlstatement + " AND NVL(A.TICKET_FAIL,' ') = ' '";
                // Each bound is cut to its date part on both sides, so the range includes every
                // transaction on the start and end days, whatever their time of day.
                lcSqlstatement = lcSqlstatement + " AND TRUNC(A.TRANSACTION_DATE) >= TO_DATE('" + tdStartdate.ToString("yyyyMMdd") + "','YYYYMMDD')";
                lcSqlstatement = lcSqlstatement + " AND TRUNC(A.TRANSACTION_DATE) <= TO_DATE('" + tdEnddate.ToString("yyyyMMdd") + "','YYYYMMDD')";
                // The Oracle (+) makes this an outer join. Orders with no matching entity are
                // still returned, with a null DESCRIPTION.
                lcSqlstatement = lcSqlstatement + " AND A.UNDERLYING       = E.ENTITY_CODE(+)";
                lcSqlstatement = lcSqlstatement + " and a.close_out_method = 'TRANSMIS' ";
                lcSqlstatement = lcSqlstatement + " ORDER BY A.CONTRACT     DESC";

                OracleCommand loCommand = new OracleCommand(lcSqlstatement, loLdcommon.gcConn);
                // Parameters are matched by their :name in the SQL, not by the order they were
                // added.
                loCommand.BindByName = true;
                // A null firm number is sent as DBNull. An equality comparison with NULL matches
                // no rows, so the result is empty.
                loCommand.Parameters.Add("firmnumber", OracleDbType.Varchar2).Value =
                    (object)loLdcommon.gcFirmnumber ?? DBNull.Value;
                loCommand.Parameters.Add("settlementfilter", OracleDbType.Varchar2).Value = tcSettlementfilter;

                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                DataTable loDatatable = new DataTable();
                loLdcommon.moDataadapter.Fill(loDatatable);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The catch block logs lcSqlstatement, so it holds whatever SQL text had been
                // built when a failure occurs.
                lcSqlstatement = null;
                // On success gcErrormessage carries the row count, so callers cannot take a
                // non-empty message as an error.
                loLdcommon.gcErrormessage = "Notional register record count: " + loDatatable.Rows.Count.ToString();


                return loDatatable;

            }
            catch (System.Exception loError)
            {

                string lcBreakpoint = string.Empty;

                // For a stack trace containing "... Line: 42", the text from six characters after
                // the match is kept, which gives "42".
                if (Regex.IsMatch(loError.StackTrace, "Line"))
                {
                    // A match at index 0 is skipped, so the breakpoint stays empty in that case.
                    if (Regex.Match(loError.StackTrace, "Line").Index > 0)
                    {
                        lcBreakpoint = loError.StackTrace.Substring(Regex.Match(loError.StackTrace, "Line").Index + 6);
                    }
                }

                loLdcommon.gcErrormessage = "An error occurred creating notional register: \r\n"
                    + loError.Message + Environment.NewLine
                    + "Module: " + MethodBase.GetCurrentMethod().Name 
                    + " at line: " + lcBreakpoint;
               
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // The log entry includes the user id joined directly to the login IP address, plus
                // the SQL text built so far.
                loLdcommon.WriteToErrorLog("Getting Notional Register", loError.StackTrace,
                 loLdcommon.gcErrormessage,
                 loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlstatement);

                return null;

            }
            finally
            {
                // This runs after the early returns as well as after success and failure. The
                // caller therefore always gets back an ldclasslibrary with no adapter and no
                // connection.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        } //end of getNotionalregister

    }
}
