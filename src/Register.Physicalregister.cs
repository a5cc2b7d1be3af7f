/*
 * Reads policies whose status changed within a date range from ARF_POLICY_OVERVIEW for one firm
 * and returns them as a DataTable. getPhysicalregister first checks that the shared connection in
 * the ldclasslibrary argument is open and that the process matches the OS bitness. It then builds
 * a branch clause and an optional filter clause from that object's branch settings, joins them
 * into one Oracle SELECT, and fills the table through an OracleDataAdapter stored on the same
 * object. Results and failures are both reported through gcErrormessage, and null is returned on
 * failure. Every exit path ends by disposing and clearing both the adapter and the connection, so
 * each call needs a freshly opened gcConn.
 */
using BLL;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Data;
using System.Diagnostics;
using System.Reflection;

namespace commonregister
{
    public partial class Register : BLL.BllDisposable
    {
        /// <summary>
        /// Returns the matching rows, or null on any failure. tdStartdate and tdEnddate bound the
        /// change date inclusively through BETWEEN, and only their date part counts because both
        /// are formatted as dd-MM-yyyy text.
        /// </summary>
        public System.Data.DataTable getPhysicalregister(int tnAngleselection, DateTime tdStartdate, DateTime tdEnddate, ldclasslibrary loLdcommon)
        {
            System.Data.DataTable loData_Table = new System.Data.DataTable();
            string cStatement = string.Empty; //Query

            try
            {
                // This is checked before anything else; the early return still runs the finally
                // block, so the connection is disposed even on this path.
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Database Connection Not Found";
                    return null;
                }
                // A 32-bit process on a 64-bit OS is refused with a user message and a null
                // result; on a 32-bit OS this check is skipped entirely.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "Lütfen Yazılımı Ana Terminalinizden Hesap Makineden Açınız";
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }

                #region Branch
                // Both clauses stay empty unless gcBranchid starts with Y and is not Y01, so any
                // other branch id reads every row of the firm. An empty gcBranchid makes Substring
                // throw, and the call ends in the catch block with null.
                string cSbqueryho = "";
                string cSbqueryfilter = "";
                if (loLdcommon.gcBranchid.Substring(0, 1) == "Y")
                {
                    if (loLdcommon.gcBranchid != "Y01")
                    {
                        // With gnSubho set, the query uses either an explicit list of sub-branch
                        // keys or, for more than 75 keys without individual login, a subquery.
                        // Without gnSubho, only the single gcBranchcode is matched.
                        if (loLdcommon.gnSubho == 1)
                        {
                            int lnIndex = 1;
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                cSbqueryho = " AND SUB_KEY IN(";
                                // Example: with gaSubbranchho holding A1, B2 and a blank entry (as
                                // returned by EscapeSqlLiteral), the loop produces " AND SUB_KEY
                                // IN( 'A1', 'B2')". B2 is followed by a comma only because it is
                                // non-blank, and the blank entry stops the loop.
                                for (lnIndex = 0; lnIndex <= loLdcommon.gaSubbranchho.Length - 1; lnIndex++)
                                {
                                    cSbqueryho = cSbqueryho + " '" + EscapeSqlLiteral(loLdcommon.gaSubbranchho[lnIndex]) + "'";
                                    // The list closes after the last code, whether or not a
                                    // blank entry follows it.
                                    if (lnIndex + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[lnIndex + 1].Trim() != string.Empty)
                                        {
                                            cSbqueryho += ",";
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }
                                cSbqueryho += ")";
                                // The filter list is built only when one of these modes is set; it
                                // narrows SUB_KEY further, after cSbqueryho.
                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
                                {
                                    // The modes are tested in the order written, and the first one
                                    // that is set decides the term for every code. Each
                                    // gaSubbranchcode entry adds one term; the terms are joined by
                                    // OR and wrapped in parentheses, and a blank next entry ends
                                    // the list as above.
                                    cSbqueryfilter += " AND (";
                                    for (lnIndex = 0; lnIndex <= loLdcommon.gaSubbranchcode.Length - 1; lnIndex++)
                                    {
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            cSbqueryfilter = cSbqueryfilter + " SUB_KEY = TRIM(" + (char)39 +
                                            EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnIndex]) + (char)39 + ")";
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            cSbqueryfilter = cSbqueryfilter + " SUB_KEY = TRIM(" + (char)39 +
                                            EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnIndex]) + (char)39 + ")";
                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            cSbqueryfilter = cSbqueryfilter + " SUB_KEY = TRIM(" + (char)39 +
                                            EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnIndex]) + (char)39 + ")";
                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)//Current Dealer
                                        {
                                            cSbqueryfilter = cSbqueryfilter + " SUB_KEY = TRIM(" + (char)39 +
                                            EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnIndex]) + (char)39 + ")";
                                        }
                                        else if (loLdcommon.gnCrossdealerfilter == 1)
                                        {
                                            // Cross-dealer mode adds a second alternative per
                                            // code: rows whose SUB_KEY and risk-address key equal
                                            // their FO counterparts and whose DIST_CODE equals the
                                            // code.
                                            cSbqueryfilter = cSbqueryfilter + " SUB_KEY = TRIM(" + (char)39 +
                                            EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnIndex]) + (char)39 + ") OR SUB_KEY = SUB_CODE_FO AND SUB_KEY_RSK_ADDR = SUB_CODE_RSK_ADDR_FO AND DIST_CODE = TRIM(" + (char)39 +
                                            EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnIndex]) + (char)39 + ")";
                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            // Team-leader mode compares SUB_KEY with a fixed
                                            // literal and matches the code against TM_LDR_CODE_NO
                                            // instead of SUB_KEY.
                                            cSbqueryfilter = cSbqueryfilter + " SUB_KEY = TRIM(" + (char)39 + "00000" + (char)39 + ") AND TM_LDR_CODE_NO =" + (char)39 + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnIndex]) + (char)39;
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            // Introducer mode works like team-leader mode, but
                                            // matches the code against ISSUE_AGNCY_CODE and uses a
                                            // different fixed literal.
                                            cSbqueryfilter = cSbqueryfilter + " SUB_KEY = TRIM(" + (char)39 + "000000000000" + (char)39 + ") AND ISSUE_AGNCY_CODE =" + (char)39 + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnIndex]) + (char)39;
                                        }
                                        else
                                        {
                                            // Reached when gnRelationshipfilter is the only flag
                                            // set among those tested above, since it has no branch
                                            // of its own.
                                            cSbqueryfilter = cSbqueryfilter + " SUB_KEY = TRIM(" + (char)39 + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnIndex]) + (char)39 + ")";
                                        }
                                        if (lnIndex + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[lnIndex + 1].Trim() != string.Empty)
                                            {
                                                cSbqueryfilter += " OR";
                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    cSbqueryfilter += ")";
                                }
                            }
                            else
                            {
                                // For large key lists, the keys come from ORW_USER_REVIEW_SUBS for
                                // one rule code. Rows are further limited to the underwriting
                                // values of the firm or of the current user, and one team-leader
                                // code is excluded.
                                cSbqueryho = " AND SUB_KEY IN (SELECT SUB_KEY FROM ORW_USER_REVIEW_SUBS WHERE RULE_CODE = " + (char)39 + "RGMRPOT" + (char)39 + ")";
                                cSbqueryho = cSbqueryho + " AND UP_WRIT_ARTF  IN (SELECT TRIM(POL_SUBS_UP_WRIT_ARTF) FROM AHS_FIRM WHERE FIRM_NO =" + (char)39 + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + (char)39 + " UNION SELECT TRIM(USER_UP_WRIT_ARTF) USER_ID FROM ORW_USER WHERE USER_ID = " + (char)39 + EscapeSqlLiteral(loLdcommon.gcUserid) + (char)39 + ")";
                                cSbqueryho += "  AND TM_LDR_CODE_NO <> " + (char)39 + "99000" + (char)39;
                            }
                        }
                        else
                        {
                            // The single-branch case matches SUB_KEY against the logged-in branch
                            // code only.
                            cSbqueryho = " AND SUB_KEY = " + (char)39 + EscapeSqlLiteral(loLdcommon.gcBranchcode) + (char)39;
                        }
                    }
                }
                #endregion

                cStatement = string.Empty;
                cStatement += "SELECT PHYSICAL_FIRM,  /* INDRIMBIN  */";
                cStatement += "              TSM_KEY_NO,";
                cStatement += "              PLCY_KEY_NO,";
                cStatement += "              ROLE,";
                cStatement = cStatement + "       FULL_NAME,";
                cStatement += "       POL_STATUS,/* Poliçe Durumu Combo */";
                cStatement += "       POL_STATUS_CHANGE_DATE/* Poliçe İptal Tarihi */";
                // Dates are sent as dd-MM-yyyy text, for example 5 March 2024 becomes
                // '05-03-2024', and the column's dd-MM-yyyy text is read with the same TO_DATE mask.
                cStatement += " FROM ARF_POLICY_OVERVIEW WHERE FIRM_NO = " + (char)39 + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + (char)39 + cSbqueryho + cSbqueryfilter + " AND POL_STATUS IN (1,3,5) AND TO_DATE(POL_STATUS_CHANGE_DATE,'DD-MM-YYYY') BETWEEN TO_DATE(" + (char)39 + tdStartdate.ToString("dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + (char)39 + ",'DD-MM-YYYY') AND TO_DATE(" + (char)39 + tdEnddate.ToString("dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + (char)39 + ",'DD-MM-YYYY')";
                cStatement += " ORDER BY TO_DATE(POL_STATUS_CHANGE_DATE,'DD-MM-YYYY')";
                // The adapter is kept on the shared object so the finally block can dispose it on
                // every path.
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(cStatement, loLdcommon.gcConn);
                int lnRowcount = loLdcommon.moDataadapter.Fill(loData_Table);
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                cStatement = null;
                // On success gcErrormessage carries the row count, so callers read it even when no
                // error occurred.
                loLdcommon.gcErrormessage = "Poliçe Sayisi-->" + loData_Table.Rows.Count.ToString();
                return loData_Table;
            }
            catch (Exception ex)
            {
                String lcErrorclass = string.Empty;
                // The stack trace is scanned for the first "at DAL." match. A match at position
                // zero is ignored; otherwise the text from six characters past the match start,
                // which is the dot after "at DAL", is kept as the class and call chain.
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, "at DAL.") == true)
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, "at DAL.").Index > 0)
                    {
                        lcErrorclass = ex.StackTrace.Substring(System.Text.RegularExpressions.Regex.Match(ex.StackTrace, "at DAL.").Index + 6);
                    }
                }
                loLdcommon.gcErrormessage = "Hata Mesaji-->" + ex.Message + Environment.NewLine + "Hatanin Yazıldığı Method-->" +
                                                        System.Reflection.MethodBase.GetCurrentMethod().Name + Environment.NewLine + "Hatanin Yazıldığı Class-->" + lcErrorclass;
                // The connection is closed before logging, so the error is still recorded after
                // the connection is released.
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The log receives the statement built so far. This is empty when the failure
                // happened before the SELECT was assembled and the full text when the fill itself
                // failed.
                loLdcommon.WriteToErrorLog("ozettahsilatgecislogunds", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, cStatement
                );
                return null;
            }
            finally
            {
                // Runs after every return and exception. Both objects are disposed and set to
                // null, so gcConn is unusable afterwards until the caller assigns and opens a new
                // connection.
                if (loLdcommon.moDataadapter != null)
                {
                    loLdcommon.moDataadapter.Dispose();
                }
                loLdcommon.moDataadapter = null;
                if (loLdcommon.gcConn != null)
                {
                    loLdcommon.gcConn.Dispose();
                }
                loLdcommon.gcConn = null;
            }
        }
    }
}
