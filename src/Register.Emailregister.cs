/*
 * Builds one Oracle SQL query from the fixed fragments in Constants and runs it through an
 * OracleDataAdapter on the connection held by loLdcommon, returning the filled DataTable. The
 * query also gets the date range, a firm filter, optional head-office sub-branch or family-style
 * clauses, and client, branch, region and zone filters. loLdcommon is the shared state: it
 * supplies the open connection and the user and branch settings, and it receives the adapter and a
 * result or error message in gcErrormessage. The caller must open the connection first, and the
 * finally block disposes and nulls both connection and adapter whenever the try is entered.
 */
using System;
using Microsoft.VisualBasic;
using System.Data;
using BLL;
using Oracle.ManagedDataAccess.Client;

namespace commonregister
{
    public partial class Register : BllDisposable
    {
        #region "email sending overseas selection"

        /// <summary>
        /// Each tnEntire* flag set to 0 applies the matching filter text, and any other value
        /// leaves that filter out. A null or empty tcFirmfilter falls back to the user's firm
        /// number. Returns null when the connection is not open, when a 32-bit process runs on a
        /// 64-bit OS, or on any exception; in every case gcErrormessage explains why.
        /// </summary>
        public DataTable getEmailregister (int tnAngleselection, DateTime tdStartdate, DateTime tdEnddate,Ldcommon.ldclasslibrary loLdcommon, int tnEntireclient, string tcClientfilter, int tnEntirebranch, string tcBranchfilter, int tnEntireregion, string tcRegionfilter, int tnEntirezone, string tcZonefilter, string tcFirmfilter) 
        {
           // lcSql is declared outside the try so the catch block can pass the query, as far as it
           // was built, to the error log.
           string lcSql = string.Empty;
           string lcFamily_sql = string.Empty;
           string lcSubbranch_sql = string.Empty;
           string lcClient_where = string.Empty;
           string lcBranch_where = string.Empty;
           string lcRegion_where = string.Empty;
           string lcZone_where = string.Empty;
           string lcFirm = string.Empty;
            try
            {
                #region "check connection"

                // The connection is never opened here, so it must already be open; this early
                // return still runs the finally block, which disposes the connection.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = Constants.gEstablishconnection;
                    return null;
                }
                #endregion

                #region "check 64bit dll"

                // Process bitness is checked only on a 64-bit OS, and a 32-bit OS skips the check;
                // the connection is closed before returning null.
                if (System.Environment.Is64BitOperatingSystem)
                {
                    if (System.Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = Constants.m64BitProcess;
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                #endregion

                #region ho user sql where condition
                 // Both clauses stay empty unless the branch id starts with "M" and is not
                 // Constants.PLANNING; an empty gcBranchid makes Substring throw, which ends in
                 // the catch block and returns null.
                 lcFamily_sql = "";
                 lcSubbranch_sql = "";
                if (loLdcommon.gcBranchid.Substring(0, 1) == "M")
                {
                    if (loLdcommon.gcBranchid != Constants.PLANNING)
                    {
                        if (loLdcommon.gnSubho == 1)
                        {
                            int v = 1;
                            // The inline IN list is used for at most 75 sub-branches or for an
                            // individual login; larger lists use the Constants clause keyed on
                            // firm number and user id.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                lcSubbranch_sql = "  AND BOOKING.CBRANCHCODE IN(";
                                v = 0;
                                // Each entry is quoted and followed by a comma, and the list
                                // closes at the last entry or before the first blank one. Example:
                                // {"B1","B2",""} gives "  AND BOOKING.CBRANCHCODE IN('B1','B2')",
                                // because the blank third entry triggers ")" and the break at v=1.
                                for (; v <= loLdcommon.gaSubbranchho.Length - 1; v++)
                                {
                                    lcSubbranch_sql = lcSubbranch_sql +"'"+ loLdcommon.gaSubbranchho[v] + "'";
                                    if (v + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[v + 1].Trim() != string.Empty)
                                        {
                                            lcSubbranch_sql =lcSubbranch_sql + ",";
                                        }
                                        else
                                        {
                                            lcSubbranch_sql =lcSubbranch_sql + ")";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcSubbranch_sql =lcSubbranch_sql + ")";
                                    }
                                }

                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
                                {
                                    lcFamily_sql = lcFamily_sql + "  AND (";
                                    v = 0;
                                    // Only the first flag set in the if-chain order decides the
                                    // column (family, sub-family, dealer, current dealer, cross
                                    // dealer, team leader, introducer, then relationship), even if
                                    // several flags are 1. Each entry is used as a LIKE pattern,
                                    // and the patterns are joined with OR.
                                    for (; v <= loLdcommon.gaSubbranchcode.Length - 1; v++)
                                    {
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcFamily_sql =lcFamily_sql +"BOOKING.CCODE LIKE '"+ loLdcommon.gaSubbranchcode[v] + "'";
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcFamily_sql =lcFamily_sql +"BOOKING.CSUBCODE LIKE '"+ loLdcommon.gaSubbranchcode[v] + "'";
                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcFamily_sql =lcFamily_sql +"BOOKING.CAGENTCODE LIKE '"+ loLdcommon.gaSubbranchcode[v] + "'";
                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            lcFamily_sql =lcFamily_sql +"BOOKING.CCURDEALER LIKE '"+ loLdcommon.gaSubbranchcode[v] + "'";
                                        }
                                        else if (loLdcommon.gnCrossdealerfilter == 1)
                                        {
                                            // In cross-dealer mode each code matches either the
                                            // agent or the cross-dealer column, so the whole list
                                            // produces two LIKE terms per entry inside the one OR
                                            // group.
                                            lcFamily_sql =lcFamily_sql +"BOOKING.CAGENTCODE LIKE '"+ loLdcommon.gaSubbranchcode[v] + "' OR BOOKING.CCROSSDEALER LIKE '" + loLdcommon.gaSubbranchcode[v] + "'";
                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcFamily_sql =lcFamily_sql +"BOOKING.CTEAMLEADER LIKE '"+ loLdcommon.gaSubbranchcode[v] + "'";
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcFamily_sql =lcFamily_sql +"BOOKING.CINTRODUCER LIKE '"+ loLdcommon.gaSubbranchcode[v] + "'";
                                        }
                                        else
                                        {
                                            // This branch is reached only when
                                            // gnRelationshipfilter is the flag set, since the
                                            // outer condition requires at least one of the eight
                                            // flags.
                                            lcFamily_sql =lcFamily_sql +"BOOKING.CRELATIONSHIP LIKE '"+ loLdcommon.gaSubbranchcode[v] + "'";
                                        }
                                        // Same joining rule as the branch list. Example:
                                        // {"A%","B%"} with the dealer flag gives "  AND
                                        // (BOOKING.CAGENTCODE LIKE 'A%' OR BOOKING.CAGENTCODE LIKE
                                        // 'B%')"; at v=1, v+1 exceeds the last index, so ")" is
                                        // appended.
                                        if (v + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[v + 1].Trim() != string.Empty)
                                            {
                                                lcFamily_sql =lcFamily_sql + " OR ";
                                            }
                                            else
                                            {
                                                lcFamily_sql =lcFamily_sql + ")";
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            lcFamily_sql =lcFamily_sql + ")";
                                        }
                                    }
                                }
                            }
                            else
                            {
                                lcSubbranch_sql = Constants.SUBBRANCH;
                                lcSubbranch_sql = lcSubbranch_sql + Constants.SQLCLAUSE_FIRM + loLdcommon.gcFirmnumber + Constants.SQLCLAUSE_CUSER + loLdcommon.gcUserid + "'";
                                lcSubbranch_sql =lcSubbranch_sql + Constants.SQLCLOSEPARENTHESIS;
                            }
                        }
                        else
                        {
                            // The branch code is appended inside a closing quote, so
                            // Constants.SUBBRANCHCODE must end with an opening quote.
                            lcSubbranch_sql = Constants.SUBBRANCHCODE + loLdcommon.gcBranchcode + "'";
                        }
                    }
                }
                #endregion

                #region "Client filter where condition"
                // Before wrapping, each occurrence of Constants.DOUBLEQUOTESINGLEQUOTE in the
                // caller's filter text is replaced with a filter-specific constant. Client and
                // firm clauses end with SQLCLAUSE_CEND, while branch, region and zone clauses end
                // with SQLCLOSEPARENTHESIS.
                lcClient_where = string.Empty;
                if (tnEntireclient == 0)
                {
                    lcClient_where = Constants.CLIENTFILTER + tcClientfilter.Replace(Constants.DOUBLEQUOTESINGLEQUOTE, Constants.QUOTESINGLEQUOTE) + Constants.SQLCLAUSE_CEND;
                }
                #endregion

                #region "Branch filter where condition"
                lcBranch_where = string.Empty;
                if (tnEntirebranch == 0)
                {
                    lcBranch_where = Constants.BRANCH_FILTER + tcBranchfilter.Replace(Constants.DOUBLEQUOTESINGLEQUOTE, Constants.BRANCH_SINGLEQUOTE) + Constants.SQLCLOSEPARENTHESIS;
                }
                #endregion

                #region "Region filter where condition"
                lcRegion_where = string.Empty;
                if (tnEntireregion == 0)
                {
                    lcRegion_where = Constants.REGION_FILTER + tcRegionfilter.Replace(Constants.DOUBLEQUOTESINGLEQUOTE, Constants.REGION_SINGLEQUOTE) + Constants.SQLCLOSEPARENTHESIS;
                }
                #endregion

                #region "Zone filter where condition"
                lcZone_where = string.Empty;
                if (tnEntirezone == 0)
                {
                    lcZone_where = Constants.ZONE_FILTER + tcZonefilter.Replace(Constants.DOUBLEQUOTESINGLEQUOTE, Constants.ZONE_SINGLEQUOTE) + Constants.SQLCLOSEPARENTHESIS;
                }
                #endregion

                #region "firm filter where condition"
                // A firm clause is always produced, so the query is never left without a firm
                // restriction.
                lcFirm = string.Empty;
                if (!string.IsNullOrEmpty(tcFirmfilter))
                {
                    lcFirm = lcFirm + Constants.FIRM_FILTER + tcFirmfilter.Replace(Constants.DOUBLEQUOTESINGLEQUOTE, Constants.FIRM_SINGLEQUOTE) + Constants.SQLCLAUSE_CEND;
                }
                else
                {
                    lcFirm = lcFirm + Constants.FIRM_FILTER + loLdcommon.gcFirmnumber + Constants.SQLCLAUSE_CEND;
                }
                #endregion


                #region "sql query for email login count"

                #region "Head Office login"
                lcSql = Constants.DOWHE_HEADOFFICE;
                lcSql = lcSql + Constants.DOWHE_BRANCHCODE; 
                lcSql = lcSql + Constants.DOWHE_SUBBRANCHCODE;
                lcSql = lcSql + Constants.DOWHE_CUSERLOGIN;
                lcSql = lcSql + Constants.DOWHE_COSPERIFNAME;
                lcSql = lcSql + Constants.DOWHE_EMAILLOGINCOUNT;
                lcSql = lcSql + Constants.DOWHE_EMAILLOGINTYPE;
                lcSql = lcSql + Constants.DOWHE_UPLOADCOUNT;
                lcSql = lcSql + Constants.DOWHE_DOWNLOADCOUNT;
                lcSql = lcSql + Constants.DOWHE_OPERATIONUPLOADCOUNT;
                lcSql = lcSql + Constants.DOWHE_OPERATIONDOWNLOADCOUNT;
                lcSql = lcSql + Constants.DOWHE_COPERATION;
                lcSql = lcSql + Constants.DOWHE_USETYPE;
                lcSql = lcSql + Constants.DOWHE_TRANSTYPE;
                lcSql = lcSql + Constants.DOWHE_BRANCHCOUNT;
                lcSql = lcSql + Constants.DOWHE_LANDVERCOUNT;
                lcSql = lcSql + Constants.DOWHE_CONTAINERLIGHTERVERCOUNT;
                lcSql = lcSql + Constants.DOWHE_HQBRANCHCOUNT;
                lcSql = lcSql + Constants.DOWHE_SEAVERCOUNT;
                lcSql = lcSql + Constants.DOWHE_TPAVERCOUNT;
                lcSql = lcSql + Constants.DOWHE_CONTAINERCOUNT;
                lcSql = lcSql + Constants.DOWHE_GCONTAINERCOUNT;
                lcSql = lcSql + Constants.DOWHE_BACKOFFIC_DOLLOAD_COUNT_OVR3;
                lcSql = lcSql + Constants.DOWHE_CONTAINER_QTY;
                lcSql = lcSql + Constants.DOWHE_BACKOFFIC_DOLLOAD_COUNT;
                lcSql = lcSql + Constants.DOWHE_CROSSLOGINBACKOFFIC;
                lcSql = lcSql + Constants.DOWHE_MAYURFILTEROUTBACKOFFIC;
                lcSql = lcSql + Constants.DOWHE_CROSSMAYUR;
                lcSql = lcSql + Constants.DOWHE_CONSENTBRANCHLOGIN;
                lcSql = lcSql + Constants.DOWHE_OTHERBRANCHCOUNT;
                lcSql = lcSql + Constants.DOWHE_PLANNING_COUNT;
                lcSql = lcSql + Constants.DOWHE_LEDGER_COUNT;
                lcSql = lcSql + Constants.DOWHE_MASTER_LEDGER_COUNT;
                lcSql = lcSql + Constants.DOWHE_PROVISIONAL_BOOKING_COUNT;
                lcSql = lcSql + Constants.DOWHE_ON_HIRE_COUNT;
                lcSql = lcSql + Constants.DOWHE_PURCHASE_COUNT;
                lcSql = lcSql + Constants.DOWHE_BOOKED_COUNT;
                lcSql = lcSql + Constants.DOWHE_PROVISIONAL_PURCHASE_COUNT;
                lcSql = lcSql + Constants.DOWHE_ALERT_BOOKING_COUNT;
                lcSql = lcSql + Constants.DOWHE_CARGO_SOLD_OUT_COUNT;
                lcSql = lcSql + Constants.DOWHE_LEDGERLEADCOUNT;
                lcSql = lcSql + Constants.DOWHE_ALMODOLALERT;
                lcSql = lcSql + Constants.DOWHE_DECLINEDRFP;
                lcSql = lcSql + Constants.DOWHE_WITH_PRODUCT;
                lcSql = lcSql + Constants.DOWHE_WITH_OUT_PRODUCT;
                lcSql = lcSql + Constants.DOWHE_MODIFIED_PRODUCT;
                lcSql = lcSql + Constants.DOWHE_DOCKET_REJECTION;
                lcSql = lcSql + Constants.DOWHE_AGENTREVIEW_STATUS;
                lcSql = lcSql + Constants.DOWHE_CRENTAL_COUNT;
                lcSql = lcSql + Constants.DOWHE_CLOUDBOOK_COUNT;
                lcSql = lcSql + Constants.DOWHE_INFO360_COUNT;
                lcSql = lcSql + Constants.DOWHE_RALTEVAN_COUNT;
                lcSql = lcSql + Constants.DOWHE_MAIVEN_CLEARENCE;
                lcSql = lcSql + Constants.DOWHE_ALMODOL_MASTERACCESS;
                lcSql = lcSql + Constants.DOWHE_AGENTCOUNT;
                lcSql = lcSql + Constants.DOWHE_INITIALAUDITORCOUNT;
                lcSql = lcSql + Constants.DOWHE_FINALAUDITORCOUNT;
                lcSql = lcSql + Constants.DOWHE_DOCUMENTAUDITORCOUNT;
                lcSql = lcSql + Constants.DOWHE_UNAUTHCOUNT;
                lcSql = lcSql + Constants.DOWHE_UNAUTH_MONITORING;
                lcSql = lcSql + Constants.DOWHE_BANKLOGIN;
                lcSql = lcSql + Constants.DOWHE_PRODUCT_MAPPING;
                // Both dates are inserted as text using Constants.cStardDateFormat, so that format
                // must match what the surrounding date fragments expect.
                lcSql = lcSql + Constants.DOWHE_FROM_DATE_LEDGER + tdStartdate.ToString(Constants.cStardDateFormat) + Constants.SQLCLAUSE_CQUOTECLOSE;
                lcSql = lcSql + Constants.DOWHE_TO_DATE_LEDGER + tdEnddate.ToString(Constants.cStardDateFormat) + Constants.SQLCLAUSE_CQUOTECLOSE;
                // The filters are appended in this order: firm, then family, then sub-branch, then
                // client, branch, region and zone separated by spaces. Filters that are switched
                // off add only empty strings.
                lcSql = lcSql + Constants.SQLCLAUSE_CSPACE + lcFirm + lcFamily_sql + lcSubbranch_sql;
                lcSql = lcSql + Constants.SQLCLAUSE_CSPACE + lcClient_where + Constants.SQLCLAUSE_CSPACE + lcBranch_where + Constants.SQLCLAUSE_CSPACE + lcRegion_where + Constants.SQLCLAUSE_CSPACE + lcZone_where;
                lcSql =lcSql +Constants.DOWHE_GROUP;
                #endregion

                // After the group clause come a cursor-closing fragment and a semicolon, so the
                // command text ends exactly as the Constants define.
                lcSql = lcSql + Constants.SQLCLAUSE_CCLOSECURSOR;

                lcSql = lcSql + Constants.SQLCLAUSE_CSEMICOLON;

                #endregion

                #region "Run query"

                // The adapter is stored on loLdcommon so the finally block can dispose it. Fill on
                // an already open connection leaves it open, which is why it is closed explicitly
                // below.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                DataTable dataTable = new DataTable();

                int lnRowcount = loLdcommon.moDataadapter.Fill(dataTable);

                #region "check connection"

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                #endregion

                lcSql = null;

                // On success gcErrormessage carries a row-count message rather than an error, so
                // callers read it on both outcomes.
                loLdcommon.gcErrormessage = Constants.cReturndatasetcount + dataTable.Rows.Count.ToString();
                return dataTable;
                #endregion
            }
            catch (Exception ex)
            {
                // The regex finds the Constants.cLinenumber marker in the stack trace and keeps
                // the text from six characters past the start of the match. A match at index 0 is
                // ignored and leaves the suffix empty.
                string lcStackTraceLineNo = string.Empty;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, Constants.cLinenumber))
                {

                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, Constants.cLinenumber).Index > 0)
                    {
                        lcStackTraceLineNo = ex.StackTrace.Substring(System.Text.RegularExpressions.Regex.Match(ex.StackTrace, Constants.cLinenumber).Index + 6);
                    }
                }

                // The message combines the exception text, the current method name and the
                // stack-trace suffix, and it is also passed to the log below.
                loLdcommon.gcErrormessage = Constants.cErrormsg + ex.Message + System.Environment.NewLine + Constants.cLinenumber + System.Reflection.MethodBase.GetCurrentMethod().Name + Constants.cArgument + lcStackTraceLineNo;
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The log receives the user id joined directly to the login IP address, plus
                // lcSql. lcSql is empty if the failure happened before any SQL was built.
                loLdcommon.WriteToErrorLog(Constants.cWriteToError, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);


                return null;
            }
            finally
            {
                // This runs after every return inside the try. Nulling both members means
                // loLdcommon needs a new, opened connection before any later call.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }
        #endregion
    }
}
