/*
 * Builds and runs a register query against the Oracle connection held by the shared ldclasslibrary
 * object, and returns the rows as a DataTable or null on any failure. The method first checks that
 * the connection is open, that a 64-bit OS is running a 64-bit process, and that a settlement
 * filter was given. It then derives branch and relation filter strings from the caller's branch
 * and login settings. Next it appends the firm number, settlement filter and both dates to the
 * query text, and fills a table through an adapter stored on the shared object. The outcome is
 * reported through gcErrormessage, and the shared connection and adapter are disposed and cleared
 * on every exit.
 */
using System;
using System.Linq;
using System.Data;
using Microsoft.VisualBasic;
using System.Text.RegularExpressions;
using System.Reflection;
using System.IO;
using Oracle.ManagedDataAccess.Client;

namespace commonregister
{
    public partial class Register : BLL.BllDisposable
    {
        /// <summary>
        /// Returns null with gcErrormessage set on each failed check or exception; on success
        /// gcErrormessage carries the row count instead. Because the finally block disposes and
        /// nulls loLdcommon.gcConn, the caller must assign and open a new connection before calling
        /// this again.
        /// </summary>
        public DataTable getPoatoNbfcregister(int tnAngleselection, string tcSettlementfilter, Ldcommon.ldclasslibrary loLdcommon, DateTime tdStartdate, DateTime tdEnddate)
        {
            // Declared outside the try so the catch block can pass the partly or fully built query
            // text to the error log.
            string lcQuery = string.Empty;

            try
            {
                // Returning here still runs the finally block, so even a connection that was never
                // opened is disposed and set to null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    #region User Null

                    loLdcommon.gcErrormessage = "Connection failed";

                    return null;

                    #endregion User Null
                }

                // A 32-bit process on a 64-bit OS is rejected before any query work; on a 32-bit
                // OS this check is skipped entirely.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        #region 64 Bit

                        loLdcommon.gcErrormessage = "64 bit error";

                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();

                        return null;

                        #endregion 64 Bit
                    }
                }

                // An empty or null settlement filter stops the call, because that value is spliced
                // directly into the query text further down.
                if (string.IsNullOrEmpty(tcSettlementfilter))
                {

                    loLdcommon.gcErrormessage = "Parameters are null";

                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();

                    return null;
                }

                // Both filters stay empty unless the branch id starts with "H" and is not exactly
                // "HO". An empty branch id makes Substring throw, which lands in the catch block
                // and returns null.
                string lcBranchfilter = "";
                string lcRelationfilter = "";


                if (loLdcommon.gcBranchid.Substring(0, 1) == "H")
                {
                    if (loLdcommon.gcBranchid != "HO")
                    {
                        // gnSubho == 1 selects a multi-branch filter; any other value restricts
                        // the query to the single gcBranchcode.
                        if (loLdcommon.gnSubho == 1)
                        {
                            int lnCounter = 1;
                            // The single-bar OR evaluates both operands. A list of at most 75
                            // sub-branches, or an individual login, gets an explicit IN list;
                            // longer lists are replaced by a subquery instead.
                            if (loLdcommon.gaSubbranchho.Length <= 75 | loLdcommon.gnIndividuallogin == 1)
                            {
                                lcBranchfilter = "and br.bran_code in ( ";
                                // Entries are quoted and comma-joined, and the list closes at the
                                // first blank entry that follows. For {"B1","B2",""}, B1 is
                                // followed by a comma, B2 sees a blank next entry, closes the list
                                // and breaks, giving "and br.bran_code in ( 'B1', 'B2')".
                                for (lnCounter = 0; lnCounter <= loLdcommon.gaSubbranchho.Length - 1; lnCounter++)
                                {
                                    lcBranchfilter = lcBranchfilter + "'" + loLdcommon.gaSubbranchho[lnCounter] + "'";
                                    if (lnCounter + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[lnCounter + 1].Trim() != string.Empty)
                                            lcBranchfilter += ", ";
                                        else
                                        {
                                            lcBranchfilter += ")";
                                            break;
                                        }
                                    }
                                    else
                                        lcBranchfilter += ")";
                                }

                                // Relation terms are built only when at least one of the eight
                                // relation flags is 1. The if/else chain below then picks a single
                                // column for every code.
                                if (loLdcommon.gnFamilyfilter == 1 |
                                    loLdcommon.gnSubFamilyfilter == 1 |
                                    loLdcommon.gnDealerfilter == 1 |
                                    loLdcommon.gnTeamleaderfilter == 1 |
                                    loLdcommon.gnIntroducerfilter == 1 |
                                    loLdcommon.gnRelationshipfilter == 1 |
                                    loLdcommon.gnCurDealerfilter == 1 |
                                    loLdcommon.gnCrossdealerfilter == 1)
                                {
                                    lcRelationfilter += " and ( ";
                                    // This loop walks gaSubbranchcode, not gaSubbranchho, and
                                    // joins one parenthesised term per code with " or ". As with
                                    // the branch list, it closes at the first blank entry that
                                    // follows.
                                    for (lnCounter = 0; lnCounter <= loLdcommon.gaSubbranchcode.Length - 1; lnCounter++)
                                    {
                                        // The first set flag wins, in this order: family,
                                        // sub-family, dealer, current dealer, cross dealer, team
                                        // leader, introducer. The final else on bran_code applies
                                        // when only the relationship flag is set.
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcRelationfilter = lcRelationfilter + " ( br.fami_code = '" + loLdcommon.gaSubbranchcode[lnCounter] + "' )";
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcRelationfilter = lcRelationfilter + " ( br.subf_code = '" + loLdcommon.gaSubbranchcode[lnCounter] + "' )";
                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcRelationfilter = lcRelationfilter + " ( br.deal_code = '" + loLdcommon.gaSubbranchcode[lnCounter] + "' )";
                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            lcRelationfilter = lcRelationfilter + " ( br.deal_code1 = '" + loLdcommon.gaSubbranchcode[lnCounter] + "' )";
                                        }
                                        else if (loLdcommon.gnCrossdealerfilter == 1)
                                        {
                                            lcRelationfilter = lcRelationfilter + " ( br.deal_code = '" + loLdcommon.gaSubbranchcode[lnCounter] + "' or br.deal_code1 = '" + loLdcommon.gaSubbranchcode[lnCounter] + "' )";
                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcRelationfilter = lcRelationfilter + " ( br.tmld_code = '" + loLdcommon.gaSubbranchcode[lnCounter] + "' )";
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcRelationfilter = lcRelationfilter + " ( br.intr_code = '" + loLdcommon.gaSubbranchcode[lnCounter] + "' )";
                                        }
                                        else
                                        {
                                            lcRelationfilter = lcRelationfilter + " ( br.bran_code = '" + loLdcommon.gaSubbranchcode[lnCounter] + "' )";
                                        }

                                        // For codes {"F1","F2"} with the family flag set, this
                                        // yields " and (  ( br.fami_code = 'F1' ) or  (
                                        // br.fami_code = 'F2' ))".
                                        if (lnCounter + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[lnCounter + 1].Trim() != string.Empty)
                                                lcRelationfilter += " or ";
                                            else
                                            {
                                                lcRelationfilter += ")";
                                                break;
                                            }
                                        }
                                        else
                                            lcRelationfilter += ")";
                                    }
                                }
                            }
                            else
                            {
                                // For more than 75 sub-branches without an individual login,
                                // families are selected through a subquery on fefmtr. That
                                // subquery is keyed by firm number and by the user id as the
                                // head-office code.
                                lcBranchfilter = "and br.fami_code in ";
                                lcBranchfilter = lcBranchfilter + "(select u.fami_code from fefmtr as u where u.firm_sdwsrno = " + loLdcommon.gcFirmnumber + " and u.fami_hocode = '" + loLdcommon.gcUserid + "')";
                                lcBranchfilter += " ";
                            }
                        }
                        else
                        {
                            // An H-prefixed branch other than HO that is not a sub-head-office is
                            // limited to its own branch code.
                            lcBranchfilter = "and br.bran_code = '" + loLdcommon.gcBranchcode + "'";
                        }
                    }
                }



                #region Main Data

                // The query text is built by plain appends in a fixed order. The parameter values
                // are added at the end of the sequence, so their position in the string depends on
                // every fragment before them.
                lcQuery = string.Empty;

                lcQuery += "select";
                lcQuery += ", ";
                lcQuery += "  ";
                lcQuery += "  ";
                lcQuery += ",";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += " ";
                lcQuery += " ";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += "  ";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += "";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";

                lcQuery += "  ";
                lcQuery += "";
                lcQuery += "";
                lcQuery += "";
                lcQuery += "";
                lcQuery += "";
                lcQuery += "";
                lcQuery += "";
                lcQuery += "";
                lcQuery += "";
                lcQuery += "";

                // The firm number and settlement filter are concatenated as raw text, not bound as
                // Oracle parameters.
                lcQuery += ";" + loLdcommon.gcFirmnumber;
                lcQuery += ";" + tcSettlementfilter;

                // Both dates are rendered as day, abbreviated month name and four-digit year. The
                // month name comes from the current culture, so the text varies with the process
                // culture.
                lcQuery += ";" + tdStartdate.ToString("dd-MMM-yyyy") + " ";
                lcQuery += ";" + tdEnddate.ToString("dd-MMM-yyyy") + " ";

                lcQuery += ";";
                lcQuery += ";";
                lcQuery += ";";
                lcQuery += "  ";

                #endregion Main Data


                // for getting the data

                loLdcommon.moDataadapter = new OracleDataAdapter(lcQuery, loLdcommon.gcConn);

                // The adapter is stored on the shared object rather than in a local so that the
                // finally block can dispose it on every path.
                DataTable loDatatable = new DataTable();

                // Fill opens and closes the connection itself only if it is closed; here the
                // connection is already open, so it stays open until the explicit close below.
                loLdcommon.moDataadapter.Fill(loDatatable);

                // The connection is closed before returning, and is then disposed and cleared in
                // the finally block.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                // Clearing the text here does not affect the catch block, because an exception can
                // only reach the catch from the steps above this line.
                lcQuery = null;

                // On success the error-message field holds a status such as "Total rows = 42", not
                // an error.
                loLdcommon.gcErrormessage = "Total rows = " + loDatatable.Rows.Count.ToString();

                return loDatatable;
            }
            catch (Exception ex)
            {
                // The stack-trace path stays empty when no "  at " marker exists or when the
                // marker sits at index 0.
                string lcStackClass = string.Empty;
                if (Regex.IsMatch(ex.StackTrace, "  at "))
                {
                    if (Regex.Match(ex.StackTrace, "  at ").Index > 0)
                    {
                        // The offset of 5 skips the five characters of "  at ". For a trace
                        // starting "   at A.B()", the marker is found at index 1, so the substring
                        // starts at 6 and gives "A.B()..." onward.
                        lcStackClass = ex.StackTrace.Substring(Regex.Match(ex.StackTrace, "  at ").Index + 5);
                    }
                }

                // The reported function name is always this method's own name, because
                // GetCurrentMethod runs inside it; only the path part comes from the exception.
                loLdcommon.gcErrormessage = "Error:" + ex.Message + System.Environment.NewLine +
                                                    "Function:" + MethodInfo.GetCurrentMethod().Name +
                                                    "Path:" + lcStackClass;

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                // The log entry receives the user id and login IP address concatenated without a
                // separator, plus whatever query text was built before the failure.
                loLdcommon.WriteToErrorLog("Log", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber,
                    loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcQuery);
                return null;
            }
            finally
            {
                // The null-conditional calls let the finally block run when the adapter was never
                // created. Nulling both fields afterwards prevents later code on the shared object
                // from reusing disposed instances.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                // The connection belongs to the shared object but is disposed here on every exit,
                // including successful ones.
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;

            }
        }
    }
}
