/*
 * Loads one client's position in a single ISIN on a given date from Oracle into a DataTable,
 * either from depository data (DpTransaction) or from the firm's own entries (OurTransaction).
 * Both methods use the open connection held by the shared ldclasslibrary object and build
 * bind-by-name SQL. They put the adapter they create on that same object, report their outcome
 * through its gcErrormessage, and return null on any failure. Each call disposes the connection
 * and sets gcConn to null in its finally block, so the caller must supply a newly opened
 * connection before each call.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using System.Reflection;
using Ldcommon;
using BLL;
using Oracle.ManagedDataAccess.Client;

namespace commonregister
{
    public partial class Register : BllDisposable
    {
        
        /// <summary>
        /// Chooses its source table from the first two characters of tcClientdpid and aliases both
        /// queries to the same column names, so callers receive one shape of table;
        /// tnAngleselection is not read here.
        /// </summary>
        public DataTable DpTransaction(int tnAngleselection, DateTime tdTransactiondate, ldclasslibrary loLdcommon, string tcIsincode, string tcClientdpid, string tcClientdpcode, string tcPsnnumber)
         {
            string lcSqlstring = String.Empty;
            try
             {
                // This early return, like the ones after it, still runs the finally block, so the
                // connection is disposed and gcConn set to null even when the method ends here.
                if ((loLdcommon.gcConn.State != System.Data.ConnectionState.Open))
                    {
                    loLdcommon.gcErrormessage = "View Dp Transactions Not Generated ! Connection Failed !"; return null;
                }
                // On a 64-bit operating system, a 32-bit process is refused before any query runs.
                if (Environment.Is64BitOperatingSystem)
                {
                    if ((Environment.Is64BitProcess == false)) { loLdcommon.gcErrormessage = "Not Running in 64-bit process"; loLdcommon.gcConn.Close(); return null; }
                }
                // Requiring at least eight characters also keeps the two-character Substring below
                // from throwing.
                if (tcClientdpid.Length < 8) { loLdcommon.gcErrormessage = "Please Specify Valid Demat DPID"; loLdcommon.gcConn.Close(); return null; }
                lcSqlstring = String.Empty;
                OracleCommand loCommand = new OracleCommand();
                // With BindByName on, parameters match the :names in the text, so the optional
                // pPsnnumber can be added before the others without shifting their positions.
                loCommand.BindByName = true;
                if (tcClientdpid.Substring(0, 2) == "IN")
                {
                    lcSqlstring += "Select A.Scripcode As Isincode,A.Productsldesc As Productdesc,Nvl(A.Tradingsymbol,'NA') As Tradingsymbol,";
                    lcSqlstring += " Nvl(A.Crentqty,0) As Crentqty,Nvl(A.Crentamt,0) As Crentamt,Nvl(A.Credqty,0) As Credqty,Nvl(A.Credamt,0) As Credamt,";
                    lcSqlstring += " Nvl(A.Debrentqty,0) As Debrentqty,Nvl(A.Debrentamt,0) As Debrentamt,Nvl(A.Debqty,0) As Debqty,Nvl(A.Debamt,0) As Debamt,";
                    lcSqlstring += " Nvl(A.Lockindebqty,0) As Lockindebqty,Nvl(A.Lockindebamt,0) As Lockindebamt,";
                    lcSqlstring += " Nvl(A.Pledgedebqty,0) As Pledgedebqty,Nvl(A.Pledgedebamt,0) As Pledgedebamt,Nvl(A.Freezedebqty,0) As Freezedebqty,Nvl(A.Freezedebamt,0) As Freezedebamt,";
                    lcSqlstring += " Nvl(A.Earmarkdebqty,0) As Earmarkdebqty,Nvl(A.Earmarkdebamt,0) As Earmarkdebamt,";
                    // Balance is total credits minus total debits, each null counted as 0; for
                    // example Crentamt 100, Credamt 50, Debrentamt 30 and Debamt 20 give 100.
                    lcSqlstring += " (Nvl(Crentamt,0) + Nvl(Credamt,0))-(Nvl(Debrentamt,0) + Nvl(Debamt,0)) As Balanceamt,";
                    lcSqlstring += " Nvl(A.Ertanum,'-') As Errtanum,Nvl(A.Errdesc,'-') As Errdesc,Nvl(A.Delmastatus,'-') As Delmastatus,A.Benfical_Nri_Flag As Benfnrflag";
                    lcSqlstring += " From Tdsclient7 A";
                    lcSqlstring += " Left Join Vwtdsisinmaster B On A.Scripcode=B.Isincode";
                    lcSqlstring += " Left Join View_Combinedflickoff C On A.Scripcode=C.Isincode";
                    // The date is written into the SQL text rather than bound, formatted
                    // day/abbreviated month/four-digit year in the invariant culture so the month
                    // abbreviation does not follow the thread culture; the format matches the
                    // DD/MON/YYYY mask.
                    lcSqlstring += " Where A.Procdat=To_Date('" + tdTransactiondate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + "','DD/MON/YYYY')";
                    // The client filter is applied only when tcPsnnumber is neither null nor
                    // empty; otherwise every client under the DP code is returned.
                    if (!string.IsNullOrEmpty(tcPsnnumber)) { lcSqlstring += " And Clino=:pPsnnumber"; loCommand.Parameters.Add(new OracleParameter("pPsnnumber", tcPsnnumber)); }
                    lcSqlstring += " And Scripcode=:pIsincode";
                    loCommand.Parameters.Add(new OracleParameter("pIsincode", tcIsincode));
                    lcSqlstring += " And Dpcode=:pClientdpcode";
                    loCommand.Parameters.Add(new OracleParameter("pClientdpcode", tcClientdpcode));
                    // A row with no match in View_Combinedflickoff gets 'FREEZE' from Nvl and is
                    // kept; only rows whose ledger description is exactly 'FLICKOFF' are dropped.
                    lcSqlstring += " And Nvl(C.Ledgerdesc,'FREEZE') <> 'FLICKOFF'";
                    lcSqlstring += " Order By Dptype,Delmastatus,Isincode";
                }
                else
                {
                    // This branch fills the same aliases from holding columns; several quantity
                    // columns are reused as amount columns (Rematqty as both Credqty and Credamt,
                    // for example).
                    lcSqlstring += "Select A.Isincode As Isincode,Nvl(A.Productdesc,B.Productdesc) As Productdesc,A.Tradingsymbol As Tradingsymbol,Nvl(A.Totalcqty,0) As Crentqty,";
                    lcSqlstring += " Nvl(A.Rematqty,0) As Credqty,Nvl(A.Rematqty,0) As Credamt,Nvl(A.Totalcqty,0)+Nvl(A.Rematqty,0) As Crentamt,";
                    lcSqlstring += " Nvl(A.Totaldqty,0)-Nvl(A.Initdematqty,0) As Debrentqty,";
                    lcSqlstring += " Nvl(A.Initdematqty,0) As Debqty,Nvl(A.Initdematqty,0) As Debamt,";
                    lcSqlstring += " Nvl(A.Totaldqty,0) As Debrentamt,";

                    lcSqlstring += " Nvl(A.Pledgeinqty,0) As Lockindebqty,Nvl(A.Pledgeinqty,0) As Lockindebamt,";
                    lcSqlstring += " Nvl(A.Pledgeoutqty,0) As Pledgedebqty,Nvl(A.Pledgeoutqty,0) As Pledgedebamt,";
                    lcSqlstring += " Nvl(A.Freezeqty,0) As Freezedebqty,Nvl(A.Freezeqty,0) As Freezedebamt,";
                    lcSqlstring += " Nvl(A.Earmarkqty,0) As Earmarkdebqty,Nvl(A.Earmarkqty,0) As Earmarkdebamt,";

                    // Here the balance is (Totalcqty + Rematqty) - Totaldqty; for example 40 + 10
                    // - 15 gives 35.
                    lcSqlstring += " (Nvl(A.Totalcqty,0) + Nvl(A.Rematqty,0))-Nvl(A.Totaldqty,0) AS Balanceamt,";

                    lcSqlstring += " '-' As Errtanum,'-' As Errdesc,'-' As Delmastatus,'0' As Benfnrflag";
                    lcSqlstring += " From Vwdematholdingscdsl A Left Join Vwtdsisinmaster B On A.Isincode=B.Isincode";
                    lcSqlstring += " Where A.Tdsdate = TO_DATE('" + tdTransactiondate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + "','DD/MON/YYYY')";
                    // B is left-joined, so a holding with no ISIN master row also has a null
                    // ETDATE and passes this filter.
                    lcSqlstring += " And B.ETDATE IS NULL";
                    // Nvl turns a null record type into 'X', so rows without a type are kept and
                    // only type 'T' is excluded.
                    lcSqlstring += " AND NVL(A.Tdsrectype, 'X') <> 'T' ";
                    if (!string.IsNullOrEmpty(tcPsnnumber)) { lcSqlstring += " And Clinum=:pPsnnumber"; loCommand.Parameters.Add(new OracleParameter("pPsnnumber", tcPsnnumber)); }
                    lcSqlstring += " And A.Isincode=:pIsincode";
                    loCommand.Parameters.Add(new OracleParameter("pIsincode", tcIsincode));
                    lcSqlstring += " And A.Dpid=:pClientdpid";
                    // The DP id and DP code are trimmed and joined into one value; for example
                    // "12345678 " and " 0001" are bound as "123456780001".
                    loCommand.Parameters.Add(new OracleParameter("pClientdpid", tcClientdpid.Trim() + tcClientdpcode.Trim()));
                    // Only holdings whose total credit is above zero are returned.
                    lcSqlstring += " and (Nvl(A.Totalcqty,0) + Nvl(A.Rematqty,0))>0";
                    lcSqlstring += " Order By Tdsrectype,A.Isincode";
                }
                loCommand.CommandText = lcSqlstring;
                loCommand.Connection = loLdcommon.gcConn;
                // The adapter is stored on the shared object so the finally block can dispose it
                // whether or not Fill succeeds.
                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                DataTable dt = new DataTable();
                loLdcommon.moDataadapter.Fill(dt);
                loLdcommon.gcConn.Close();
                lcSqlstring = null;
                // On success the message carries the row count, which is 0 when nothing matched;
                // an empty table is still returned, not null.
                loLdcommon.gcErrormessage = "DP Transactions Generated Successfully ! No of Records Found " + dt.Rows.Count.ToString();
                return dt;
            }
            catch (Exception loException)
            {
                string lcProcname = String.Empty;
                // The name is taken only when "V_PROCNAME" appears after the start of the stack
                // trace; it becomes the rest of the trace from six characters past where the match
                // begins.
                if (Regex.IsMatch(loException.StackTrace, "V_PROCNAME"))
                {
                    if (Regex.Match(loException.StackTrace, "V_PROCNAME").Index > 0)
                    {
                        lcProcname = loException.StackTrace.Substring(Regex.Match(loException.StackTrace, "V_PROCNAME").Index + 6);
                    }
                }
                loLdcommon.gcErrormessage = "Error in Function !" + loException.Message + Environment.NewLine + "Error in Function Name : " + MethodBase.GetCurrentMethod().Name + " at Proc Name " + lcProcname;
                loLdcommon.gcConn.Close();
                // lcSqlstring is set to null only on success, so here the log receives the SQL
                // text built before the failure.
                loLdcommon.WriteToErrorLog("DP Transactions Not Generated !", loException.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlstring);
                return null;
            }
            finally
            {
                if (loLdcommon.moDataadapter != null) { loLdcommon.moDataadapter.Dispose(); }
                loLdcommon.moDataadapter = null;
                // Disposing and clearing gcConn ends the shared object's connection; a later call
                // on the same object needs a new connection assigned.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }

        /// <summary>
        /// Follows the same connection checks, error handling and cleanup as DpTransaction, but
        /// reads the firm's own entries for one client code, limited to the firm number held in
        /// loLdcommon; tnAngleselection is not read here.
        /// </summary>
        public DataTable OurTransaction(int tnAngleselection, DateTime tdTransactiondate, ldclasslibrary loLdcommon, string tcIsincode, string tcClientcode, string tcPsnnumber)
        {
            string lcSqlstring = string.Empty;
            DataTable dt = new DataTable();
            try
            {
                if ((loLdcommon.gcConn.State != System.Data.ConnectionState.Open))
                    {
                    loLdcommon.gcErrormessage = "View Our Transactions Not Generated ! Connection Failed !"; return null;
                }
                if (Environment.Is64BitOperatingSystem)
                {
                    if ((Environment.Is64BitProcess == false)) { loLdcommon.gcErrormessage = "Not Running in 64-bit process"; loLdcommon.gcConn.Close(); return null; }
                }

                lcSqlstring = string.Empty;
                OracleCommand loCommand = new OracleCommand();
                loCommand.BindByName = true;
                // Only the credit side carries the entry quantity; every debit column and the
                // balance are the constant 0, so the table lines up with DpTransaction's columns.
                lcSqlstring += "Select A.Client,A.Apprno,Nvl(A.Isin_Code,B.Isincode) As Isincode,Nvl(A.Prod_Name,B.Productdesc) As Productdesc,A.Qty As Crentqty,";
                lcSqlstring += " 0 As Credqty,A.Qty As Crentamt,0 As Debrentqty,";
                lcSqlstring += " 0 As Debqty,0 As Debrentamt,";
                lcSqlstring += " 0 As Lockindebqty,0 As Lockindebamt,";
                lcSqlstring += " 0 As Pledgedebqty,0 As Pledgedebamt,0 As Freezedebqty,0 As Freezedebamt,";
                lcSqlstring += " 0 As Earmarkdebqty,0 As Earmarkdebamt,";
                // Udorgcode is joined twice, once for the state and once for the district; a
                // missing code yields a single space as its name.
                lcSqlstring += " 0 As Balanceamt,A.State As Stateid,Nvl(D.Orgname,' ') As Statename,";
                lcSqlstring += " A.Dist As Distid,Nvl(E.Orgname,' ') As Districtname,A.Tranno As Tranno,";
                lcSqlstring += " Trunc(A.Entdt) As Entrydate,";
                // HH in an Oracle format mask is the 12-hour clock, so the AM/PM marker is needed
                // to tell morning from afternoon.
                lcSqlstring += " To_Char(A.ENTDT,'HH:mi:ss AM') As Entrytime,";
                lcSqlstring += " '-' As Errtanum,'-' As Errdesc,'-' As Delmastatus,'0' As Benfnrflag";
                lcSqlstring += " From Ufemattmp A";
                // The ISIN master is matched on Transisin here, and its Isincode fills in when the
                // entry's own ISIN code is null.
                lcSqlstring += " Left Join Vwtdsisinmaster B On A.Isin_Code=B.Transisin";
                lcSqlstring += " Left Join View_Combinedflickoff C On A.Isin_Code=C.Isincode";
                lcSqlstring += " Left Join Udorgcode D On A.State=D.Orgcode";
                lcSqlstring += " Left Join Udorgcode E On A.Dist=E.Orgcode";
                lcSqlstring += " Where A.Spcode=:pFirmnumber";
                loCommand.Parameters.Add(new OracleParameter("pFirmnumber", loLdcommon.gcFirmnumber));
                // Trunc drops the time of day from Tradedt, so every entry on the given calendar
                // day matches.
                lcSqlstring += " And Trunc(A.Tradedt)=To_Date('" + tdTransactiondate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + "','DD/MON/YYYY')";
                if (!string.IsNullOrEmpty(tcPsnnumber)) { lcSqlstring += " And A.Clino=:pPsnnumber"; loCommand.Parameters.Add(new OracleParameter("pPsnnumber", tcPsnnumber)); }
                // The ISIN filter uses the same Nvl as the select list, so an entry with no ISIN
                // of its own can still match through the master's code.
                lcSqlstring += " And Nvl(A.Isin_Code,B.Isincode)=:pIsincode";
                loCommand.Parameters.Add(new OracleParameter("pIsincode", tcIsincode));
                lcSqlstring += " And A.Client=:pClientcode";
                loCommand.Parameters.Add(new OracleParameter("pClientcode", tcClientcode));
                lcSqlstring += " And Nvl(C.Ledgerdesc,'FREEZE') <> 'FLICKOFF'";
                lcSqlstring += " Order By Nvl(A.Isin_Code,B.Isincode)";

                loCommand.CommandText = lcSqlstring;
                loCommand.Connection = loLdcommon.gcConn;
                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                loLdcommon.moDataadapter.Fill(dt);
                // The connection is closed as soon as the table is filled; the finally block then
                // disposes it.
                loLdcommon.gcConn.Close();
                lcSqlstring = null;
                loLdcommon.gcErrormessage = "Client Transactions Generated Successfully ! No of Records Found " + dt.Rows.Count.ToString();
                return dt;
            }
            catch (Exception loException)
            {
                string lcProcname = string.Empty;
                if (Regex.IsMatch(loException.StackTrace, "V_PROCNAME"))
                {
                    if (Regex.Match(loException.StackTrace, "V_PROCNAME").Index > 0)
                    {
                        lcProcname = loException.StackTrace.Substring(Regex.Match(loException.StackTrace, "V_PROCNAME").Index + 6);
                    }
                }
                // dt was created before the try block, but on failure the method still returns
                // null rather than a partly filled table.
                loLdcommon.gcErrormessage = "Error in Function !" + loException.Message + Environment.NewLine + "Error in Function Name : " + MethodBase.GetCurrentMethod().Name + " at Proc Name " + lcProcname;
                loLdcommon.gcConn.Close();
                loLdcommon.WriteToErrorLog("Client Transactions Not Generated !", loException.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlstring);
                return null;
            }
            finally
            {
                if (loLdcommon.moDataadapter != null) { loLdcommon.moDataadapter.Dispose(); }
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
        
    }
}
