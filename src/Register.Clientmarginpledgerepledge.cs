/*
 * Builds and runs an Oracle query that lists pledge or unpledge movements from eod_main, joined to
 * stock for the scrip name, for one firm over an inclusive date range and a list of pledgee ids. A
 * branch or hierarchy filter is first derived from the login state held on loLdcommon, then placed
 * into one of two query variants. The result comes back as a DataTable, or null with the reason in
 * loLdcommon.gcErrormessage. The caller must supply an already open connection on
 * loLdcommon.gcConn. Whatever the outcome, the finally block disposes that connection and the data
 * adapter and sets both fields to null, so a new connection is needed before the next call.
 */
using System;
using System.Data;
using System.Globalization;
using System.Data.Common;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;
using BLL;

namespace commonregister
{
   public partial class Register: BllDisposable

	    {
        #region POOL_2052_2051_Adopt business logic 
        /// <summary>
        /// Only tnAngleselection values 1 and 2 build a query, and tnPledgeunpledge equal to 1
        /// selects pledges while any other value selects unpledges. On success gcErrormessage holds
        /// the row count as text; on every failure path the method returns null.
        /// </summary>
        public DataTable getClientmarginpledgerepledge(Ldcommon.ldclasslibrary loLdcommon, int tnAngleselection, System.DateTime tdStartdate, System.DateTime tdEnddate, string tcPledgeeidfilter, int tnPledgeunpledge)
        {

            // lcSQL is declared outside the try so the catch block can pass whatever text has been
            // built so far to the error log.
            string lcSQL = string.Empty;
            try
            {
                // The method never opens the connection itself. This early return still runs the
                // finally block, which disposes and clears gcConn.
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Database connection is not open.";
                    return null;
                }
                // The bitness check applies only on a 64-bit OS; on a 32-bit OS any process passes
                // through.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "32 bit application is not supported, please ensure the application is built for 'Any CPU' platform.";
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }

                // The filter stays empty for branch ids that do not start with "L" and for
                // "L0000", so those logins see every branch of the firm.
                string lcBranchFilter = string.Empty;

                // Substring(0, 1) needs gcBranchid to hold at least one character; a shorter value
                // throws, and that exception lands in the catch below.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "L")
                {
                    if (loLdcommon.gcBranchid != "L0000")//Client Branch fileter does not required for Head Office logins
                    {

                        // gnSubho equal to 1 takes the multi-branch paths; any other value
                        // restricts the query to the single gcBranchcode.
                        if (loLdcommon.gnSubho == 1)
                        {
                            int lnCounter = 0;
                            // Short lists and individual logins get the branches inlined as
                            // literals, while longer lists go to the all_branch subquery instead.
                            // For example, gaSubbranchho of {"B1","B2",""} yields " AND (
                            // BRANCHID IN ('B1')  OR   BRANCHID IN ('B2')  ) ".
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)//Individual login or selected sub branch, family branch is less than 75, the it will no be an issue
                            {
                                lcBranchFilter = " AND ( ";

                                for (lnCounter = 0; lnCounter <= loLdcommon.gaSubbranchho.Length - 1; lnCounter++)
                                {
                                    // Each entry becomes its own single-value IN clause, and the
                                    // entry at index 0 is always written, even when it is blank.
                                    lcBranchFilter = lcBranchFilter + "  BRANCHID IN ('" + EscapeSqlLiteral(loLdcommon.gaSubbranchho[lnCounter]) + "') ";

                                    // Entries are joined with OR until the next entry is blank or the
                                    // last entry; there the group is closed and the loop stops, so
                                    // blanks mark the end of the used part of the array.
                                    if (lnCounter + 1 <= loLdcommon.gaSubbranchho.Length - 1)//last value checking
                                    {
                                        if (loLdcommon.gaSubbranchho[lnCounter + 1].Trim() != string.Empty)
                                        {
                                            lcBranchFilter = lcBranchFilter + " OR ";
                                        }
                                        else
                                        {
                                            lcBranchFilter = lcBranchFilter + " ) ";
                                            break;
                                        }
                                    }
                                    else lcBranchFilter = lcBranchFilter + " ) ";
                                }

                                //************************** In the case of Family Dealer Individual logins  ***************************//

                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1|| loLdcommon.gnCurDealerfilter == 1)//Need to get additional dealer filter logins (all dealer logins)
                                {
                                    lcBranchFilter = lcBranchFilter + " AND ( ";

                                    // This loop walks gaSubbranchcode with the same
                                    // blank-terminated OR joining used for the branch list.
                                    for (lnCounter = 0; lnCounter <= loLdcommon.gaSubbranchcode.Length - 1; lnCounter++)
                                    {
                                        // The flags do not change inside the loop, so every clause
                                        // in the group uses the same column. The first set flag
                                        // wins, in the order family, sub family, dealer, current
                                        // dealer, team leader, introducer. The final else is
                                        // reached only when gnRelationshipfilter is the one flag
                                        // set among those tested.
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcBranchFilter = lcBranchFilter + "  FAMILY_CODE IN ('" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnCounter]) + "') ";
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcBranchFilter = lcBranchFilter + "  SUB_FAMILY_CODE IN ('" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnCounter]) + "') ";
                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcBranchFilter = lcBranchFilter + "  DEALER_CD IN ('" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnCounter]) + "') ";
                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            lcBranchFilter = lcBranchFilter + "  CURRENT_DEALER_CD IN ('" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnCounter]) + "') ";
                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcBranchFilter = lcBranchFilter + "  TEAM_LEADER_CD IN ('" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnCounter]) + "') ";
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcBranchFilter = lcBranchFilter + "  INTRODUCER_CD IN ('" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnCounter]) + "') ";
                                        }
                                        else//Relationship manager
                                        {
                                            lcBranchFilter = lcBranchFilter + "  RELATIONSHIP_CD IN ('" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnCounter]) + "') ";
                                        }

                                        if (lnCounter + 1 <= loLdcommon.gaSubbranchcode.Length - 1)//last value checking
                                        {
                                            if (loLdcommon.gaSubbranchcode[lnCounter + 1].Trim() != string.Empty)
                                            {
                                                lcBranchFilter = lcBranchFilter + " OR ";
                                            }
                                            else
                                            {
                                                lcBranchFilter = lcBranchFilter + " ) ";
                                                break;
                                            }
                                        }
                                        else lcBranchFilter = lcBranchFilter + " ) ";
                                    }
                                }
                            }
                            else
                            {
                                // Here the database resolves the user's branches through
                                // all_branch by firm and user id, so no branch literals are
                                // inlined.
                                lcBranchFilter = " AND ( ";
                                lcBranchFilter = lcBranchFilter + " eod_main.BRANCHID IN (SELECT BRANCH_CD FROM all_branch WHERE SLCOUNTRY = '" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "' AND USERID = '" + EscapeSqlLiteral(loLdcommon.gcUserid) + "') ";
                                lcBranchFilter = lcBranchFilter + " ) ";
                            }
                        }
                        else//for branch users
                        {
                            // Branch users get one IN clause on their own gcBranchcode.
                            lcBranchFilter = " AND eod_main.BRANCHID IN ('" + EscapeSqlLiteral(loLdcommon.gcBranchcode) + "') ";
                        }
                    }
                }

                // The two cases differ only in their select list: case 2 adds
                // eod_main.generatedname and leaves BALQTY unqualified.
                switch (tnAngleselection)
                {
                    case 1:
                        //Regular Angle
                        lcSQL = " SELECT * FROM ( ";
                        lcSQL = lcSQL + " SELECT eod_main.CLIENTCODE, ";
                        lcSQL = lcSQL + " eod_main.PLEDGEEID, ";
                        lcSQL = lcSQL + " eod_main.BALQTY, ";
                        lcSQL = lcSQL + " eod_main.DEALINGDATE, ";
                        lcSQL = lcSQL + " eod_main.SCRIPCODE, ";
                        lcSQL = lcSQL + " stock.SCRIPNAME, ";
                        lcSQL = lcSQL + "  eod_main.negativescrip,  ";
                        lcSQL = lcSQL + " eod_main.BRANCHID ";
                        lcSQL = lcSQL + "  FROM eod_main,stock ";
                        // The firm condition comes first in the WHERE clause, so lcBranchFilter,
                        // which starts with AND or is empty, can be appended directly after it.
                        lcSQL = lcSQL + " WHERE eod_main.slcountry = '" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "' ";
                        lcSQL = lcSQL + lcBranchFilter;
                        // Dates are formatted with the invariant culture so the month abbreviation
                        // does not depend on the machine culture. The time of day is dropped, so
                        // both bounds fall at midnight of their day.
                        lcSQL = lcSQL + " AND eod_main.dealingdate >= TO_DATE('" + tdStartdate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "','DD-MON-YYYY') ";
                        lcSQL = lcSQL + " AND eod_main.dealingdate <= TO_DATE('" + tdEnddate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "','DD-MON-YYYY') ";
                        // Both the flag and the note text must match. With 1, only rows flagged
                        // 'P' whose SYCHNOTES holds one of the two pledge phrases are returned.
                        if (tnPledgeunpledge == 1)
                        {
                            lcSQL = lcSQL + " AND(eod_main.PLFLAG = 'P' ";
                            lcSQL = lcSQL + " AND(eod_main.SYCHNOTES LIKE '%Pledge (Online)%' OR eod_main.SYCHNOTES LIKE '%Pledge (Conversion)%' )) ";
                        }
                        else
                        {
                            lcSQL = lcSQL + " AND(eod_main.PLFLAG = 'U' ";
                            lcSQL = lcSQL + " AND(eod_main.SYCHNOTES LIKE '%Unpledge (Online)%' OR eod_main.SYCHNOTES LIKE '%Unpledge (Conversion)%' )) ";
                        }

                        // CheckSqlLiteralList throws on a malformed list. The catch below logs
                        // that exception and the method returns null.
                        lcSQL = lcSQL + " AND PLEDGEEID in (" + CheckSqlLiteralList(tcPledgeeidfilter) + ") ";
                        lcSQL = lcSQL + "  AND eod_main.scripcode = stock.scripcode ";
                        lcSQL = lcSQL + " ) ";
                        break;
                    case 2:
                        //3B Angle
                        lcSQL = "  SELECT * FROM  ";
                        lcSQL = lcSQL + " ( SELECT eod_main.CLIENTCODE,  eod_main.PLEDGEEID, ";
                        lcSQL = lcSQL + " BALQTY , eod_main.DEALINGDATE, eod_main.SCRIPCODE, stock.SCRIPNAME, ";
                        lcSQL = lcSQL + "  eod_main.negativescrip,  eod_main.BRANCHID, ";
                        lcSQL = lcSQL + " eod_main.generatedname ";
                        lcSQL = lcSQL + "  FROM eod_main, stock ";
                        lcSQL = lcSQL + " WHERE eod_main.slcountry = '" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "' ";
                        lcSQL = lcSQL + lcBranchFilter;
                        lcSQL = lcSQL + " AND eod_main.dealingdate >= TO_DATE('" + tdStartdate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "','DD-MON-YYYY') ";
                        lcSQL = lcSQL + " AND eod_main.dealingdate <= TO_DATE('" + tdEnddate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "','DD-MON-YYYY') ";

                        if (tnPledgeunpledge == 1)
                        {
                            lcSQL = lcSQL + " AND(eod_main.PLFLAG = 'P' ";
                            lcSQL = lcSQL + " AND(eod_main.SYCHNOTES LIKE '%Pledge (Online)%' OR eod_main.SYCHNOTES LIKE '%Pledge (Conversion)%' )) ";
                        }
                        else
                        {
                            lcSQL = lcSQL + " AND(eod_main.PLFLAG = 'U' ";
                            lcSQL = lcSQL + " AND(eod_main.SYCHNOTES LIKE '%Unpledge (Online)%' OR eod_main.SYCHNOTES LIKE '%Unpledge (Conversion)%' )) ";
                        }

                        lcSQL = lcSQL + " AND PLEDGEEID IN(" + CheckSqlLiteralList(tcPledgeeidfilter) + ") ";
                        lcSQL = lcSQL + "  AND eod_main.scripcode = stock.scripcode ";
                        lcSQL = lcSQL + " ) ";
                        break;


                }
              
             
                // The adapter is kept on loLdcommon so the finally block can dispose it.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSQL, loLdcommon.gcConn);
                DataTable loTable = new DataTable();
                // Fill is given an already open connection, so the connection is still open
                // afterwards and is closed explicitly on each exit path below.
                loLdcommon.moDataadapter.Fill(loTable);
                // An empty result is reported as null with "No data found!" rather than as an
                // empty table, so callers must check for null.
                if (loTable.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "No data found!";
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loTable?.Dispose();
                    loTable = null;
                    return null;
                }
                // The row count is stored as text, so 42 rows leave "42" in gcErrormessage.
                loLdcommon.gcErrormessage = "" + loTable.Rows.Count.ToString();
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                lcSQL = null;
                return loTable;




            }

            catch (Exception ex)
            {
                // lnLine is the digits after the first ":line " in the stack trace. It stays 0
                // when the trace has no line information or when the match sits at the very start
                // of the trace.
                int lnLine = 0;
                // The parsed number is the digits after the first ":line " in the stack trace. It
                // stays 0 when the trace has no line information.
                if (Regex.IsMatch(ex.StackTrace, @":line \d+"))
                {
                    if (Regex.Match(ex.StackTrace, @":line \d+").Index > 0)
                    {
                        lnLine = Convert.ToInt32(Regex.Match(ex.StackTrace, @":line (\d+)").Groups[1].Value);
                    }
                }
                // The message joins the exception text with this method's name and the parsed
                // line, and the same text is written to the error log.
                loLdcommon.gcErrormessage = "ERROR:" + ex.Message + Environment.NewLine + "ERROR in :" + MethodBase.GetCurrentMethod().Name + " : LINE :" + lnLine.ToString();
                // lcSQL may be empty or only partly built here, depending on how far the method
                // got before the failure.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSQL);
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }

            finally
            {
                // The finally block runs after every return above, including the early ones, so
                // gcConn and moDataadapter are always null once the method ends.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }

        /// <summary>
        /// The list is accepted only if the whole string is one or more comma-separated literals.
        /// Each literal is either a single-quoted string, with '' standing for an embedded quote,
        /// or a signed integer or decimal. For example, "'A1', 'B''C', -7" passes unchanged, while
        /// "'A1' x", an empty string and null all throw ArgumentException.
        /// </summary>
        private static string CheckSqlLiteralList(string tcList)
        {
            // A quoted literal may contain any character except a lone quote. A number may have an
            // optional sign and one fractional part, such as 3.5, but no exponent.
            const string lcLiteral = @"(?:'(?:[^']|'')*'|[+-]?\d+(?:\.\d+)?)";
            // The \A and \z anchors make the match cover the entire string, and \z, unlike $, also
            // rejects a trailing newline. Whitespace is allowed only around the commas and at the
            // two ends.
            if (tcList == null || !Regex.IsMatch(tcList, @"\A\s*" + lcLiteral + @"(?:\s*,\s*" + lcLiteral + @")*\s*\z"))
            {
                throw new ArgumentException("Invalid pledgee id list.", nameof(tcList));
            }
            return tcList;
        }

        #endregion
    }
}
