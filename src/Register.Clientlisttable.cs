/*
 * Builds and runs an Oracle query that lists client enquiry registrations for the logged-in firm,
 * narrowed by the session's branch settings and one chosen code filter, and returns the rows as a
 * DataTable. The session object loLdcommon supplies the open connection, firm and user identity,
 * table prefix and filter flags, and it receives the error or row-count message afterwards. The
 * method checks the connection and process bitness, builds two SQL filter fragments from the
 * branch settings, then appends them and the caller's condition strings to the select and fills a
 * table. The finally block disposes the adapter and the connection.
 */
namespace commonregister
{
    using System;
    using System.Reflection;
    using System.Data;
    using Oracle.ManagedDataAccess.Client;
    using Microsoft.VisualBasic;
    using initconnect;
    public partial class Register : BLL.BllDisposable
    {
        /// <summary>
        /// Returns the filled table, or null with gcErrormessage set when a check fails or an
        /// exception is caught. The connection in loLdcommon.gcConn must already be open, and
        /// because the finally block disposes it and sets it to null, each call needs a fresh
        /// connection.
        /// </summary>
        public System.Data.DataTable getClientlisttable(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcOrdercriteria, string tcMainstring, string tcSubstring, string tcBackend, Ldcommon.ldclasslibrary loLdcommon)
        {
            string lcLdsql = string.Empty;
            try
            {
                // This early return still passes through the finally block, so the connection is
                // disposed here too.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Connection not found!, Please try login again";
                    return null;
                }
                // The check only applies on a 64-bit operating system: a 32-bit process there gets
                // an error and null. On a 32-bit system the method goes on.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "This is a 64 bit software.";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }

                // Both fragments start empty and stay empty unless the branch id starts with "D"
                // and is not "D6", so other branches get no branch filter at all.
                string lcSubbranchho = "";
                string lcSubbranchcode = "";
                int n = 0;
                // Substring(0, 1) needs a non-empty gcBranchid; an empty one throws and ends in
                // the catch block.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "D")
                {
                    if (loLdcommon.gcBranchid != "D6")
                    {
                        if (loLdcommon.gnSubho == 1)
                        {
                            // With 75 or fewer head-office entries, or an individual login, the
                            // filter lists the offices by value. Otherwise it matches on the firm
                            // number and user id columns instead.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                lcSubbranchho = " AND coho in (";
                                // The first entry is always added, and the list stops at the first
                                // blank entry after it. Example: gaSubbranchho {"H1","H2",""}
                                // gives " AND coho in (('H1'),('H2')) ": n=0 adds ('H1') and a
                                // comma because "H2" is not blank, and n=1 adds ('H2') and then
                                // closes and breaks because the next entry is blank.
                                for (n = 0; n <= loLdcommon.gaSubbranchho.Length - 1; n++)
                                {
                                    lcSubbranchho = lcSubbranchho + "('" + EscapeSqlLiteral(loLdcommon.gaSubbranchho[n]) + "')";
                                    if ((n + 1) <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[(n + 1)].Trim() != string.Empty)
                                        {
                                            lcSubbranchho = lcSubbranchho + ",";
                                        }
                                        else
                                        {
                                            lcSubbranchho = lcSubbranchho + ") ";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcSubbranchho = lcSubbranchho + ") ";
                                    }
                                }
                            }
                            else
                            {
                                lcSubbranchho = " AND (";
                                lcSubbranchho = lcSubbranchho + "cohofirmnumber='" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "' AND cohousername='" + EscapeSqlLiteral(loLdcommon.gcUserid) + "')";
                                lcSubbranchho = lcSubbranchho + " ";
                            }
                            // Only one code column is used per call. The flags are tried in the
                            // order family, sub-family, dealer, current dealer, cross dealer, team
                            // leader, introducer, and the relationship column is the fallback when
                            // only the relationship flag is set.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
                            {
                                lcSubbranchcode = lcSubbranchcode + " AND (";
                                // Each code becomes one condition, joined with OR inside one pair
                                // of parentheses. Example with the dealer flag and codes
                                // {"A","B"}: " AND (MDEALERCODE='A' OR MDEALERCODE='B')". The list
                                // ends early at the first blank code after the current one.
                                for (n = 0; n <= loLdcommon.gaSubbranchcode.Length - 1; n++)
                                {
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcSubbranchcode = lcSubbranchcode + "MFAMILYCODE='" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[n]) + "'";
                                    }
                                    else
                                        if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcSubbranchcode = lcSubbranchcode + "MSUBFAMILYCODE='" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[n]) + "'";
                                    }
                                    else
                                            if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcSubbranchcode = lcSubbranchcode + "MDEALERCODE='" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[n]) + "'";
                                    }
                                    else
                                                if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcSubbranchcode = lcSubbranchcode + "MCURDEALERCODE='" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[n]) + "'";
                                    }
                                    else
                                                    if (loLdcommon.gnCrossdealerfilter == 1)
                                    {
                                        // The cross-dealer case adds two conditions per code, so a
                                        // row matches if the code is in either the dealer column
                                        // or the cross column.
                                        lcSubbranchcode = lcSubbranchcode + "MDEALERCODE='" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[n]) + "' OR MCROSSCODE='" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[n]) + "'";
                                    }
                                    else
                                                        if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcSubbranchcode = lcSubbranchcode + "MTEAMLEADERCODE='" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[n]) + "'";
                                    }
                                    else
                                                            if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcSubbranchcode = lcSubbranchcode + "MINTRODUCERCODE='" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[n]) + "'";
                                    }
                                    else
                                    {
                                        lcSubbranchcode = lcSubbranchcode + "MRELATIONCODE='" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[n]) + "'";
                                    }
                                    // A code is followed by " OR " only when the next entry exists
                                    // and is not blank. Otherwise the group closes, which keeps
                                    // the WHERE clause balanced.
                                    if ((n + 1) <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[(n + 1)].Trim() != string.Empty)
                                        {
                                            lcSubbranchcode = lcSubbranchcode + " OR ";
                                        }
                                        else
                                        {
                                            lcSubbranchcode = lcSubbranchcode + ")";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcSubbranchcode = lcSubbranchcode + ")";
                                    }
                                }
                            }
                        }
                        else
                        {
                            // When gnSubho is not 1, rows are limited to the one head office that
                            // the BRANCH table lists for the session's branch code.
                            lcSubbranchho = " AND coho=(SELECT ho FROM BRANCH WHERE CODE='" + EscapeSqlLiteral(loLdcommon.gcBranchcode) + "')";
                        }
                    }
                }

                // The three cases build the same statement apart from keyword case. Any other
                // value leaves lcLdsql empty, and that empty text is passed to the adapter as is.
                switch (tnAngleselection)
                {
                    case 1:
                        // VIEWMOBILENO joins mobile and phone with "# " when both are present,
                        // uses whichever one exists, and gives an empty string when neither does.
                        lcLdsql = "select t.*,(CASE WHEN (CLMOBILENO IS NOT NULL AND CLPHONENO IS NOT NULL) THEN (CLMOBILENO || '# ' || CLPHONENO)  WHEN (CLMOBILENO IS NOT NULL AND CLPHONENO IS NULL) THEN (CLMOBILENO)  WHEN (CLMOBILENO IS NULL AND CLPHONENO IS NOT NULL) THEN CLPHONENO WHEN (CLMOBILENO IS NULL AND CLPHONENO IS NULL) THEN '' END) AS VIEWMOBILENO,";
                        lcLdsql = lcLdsql + " (CASE WHEN (CLREGFROM=1) THEN 'Company' WHEN (CLREGFROM=2) THEN 'Customer Portal'  WHEN (CLREGFROM=3) THEN 'Showroom'  ELSE '' END) AS CLREGFROMNAME,";
                        // REJECTSTATUS is always 0 here. ENQUIRYSTATUS is set when at least one
                        // row in the non-temporary enquiry table has this row's RSTRID as its
                        // MENQUIRYID.
                        lcLdsql = lcLdsql + " 0 AS REJECTSTATUS, (CASE WHEN (SELECT COUNT(MENQUIRYID) FROM " + loLdcommon.gcTableprefix + "MST_TTRN_FIRMANGLES_ENQUIRY WHERE MENQUIRYID=RSTRID)>0 then 'Regisgtered' ELSE '' END) AS ENQUIRYSTATUS";
                        // With access control on, the assigned projects and branch are added, plus
                        // the current user's document number and name as CLASSIGNDEALER.
                        if (loLdcommon.gnAccessControl == 1)
                        {
                            lcLdsql = lcLdsql + ",CLASSIGNEDPROJECTS,clbranch,(SELECT DOCNO||'-'||USERNAME FROM " + loLdcommon.gcTableprefix + "MST_TTRN_USERCREATION WHERE recordid=" + EscapeSqlLiteral(loLdcommon.gcUserid) + ") AS CLASSIGNDEALER";
                        }
                        // The query reads the prefixed temporary enquiry table and keeps only rows
                        // that have a branch code and belong to the session's firm number.
                        lcLdsql = lcLdsql + "  FROM " + loLdcommon.gcTableprefix + "TMP_MST_FIRMANGLES_ENQUIRY t WHERE branchcode IS NOT NULL AND confirmnumber = '" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "'";
                        // The caller's strings are appended with no separator, so each must start
                        // with its own space and connective such as " AND". The branch fragments
                        // follow them.
                        lcLdsql = lcLdsql + tcMainstring + tcSubstring + lcSubbranchho + lcSubbranchcode;
                        // Rows are sorted by registration source, highest code first, then by
                        // company name without regard to case.
                        lcLdsql = lcLdsql + " ORDER BY clregfrom DESC,";
                        lcLdsql = lcLdsql + "UPPER(CLCOMPANY)";
                        break;
                    case 2:
                        lcLdsql = "SELECT t.*,(CASE WHEN (CLMOBILENO IS NOT NULL AND CLPHONENO IS NOT NULL) THEN (CLMOBILENO || '# ' || CLPHONENO)  WHEN (CLMOBILENO IS NOT NULL AND CLPHONENO IS NULL) THEN (CLMOBILENO)  WHEN (CLMOBILENO IS NULL AND CLPHONENO IS NOT NULL) THEN CLPHONENO WHEN (CLMOBILENO IS NULL AND CLPHONENO IS NULL) THEN '' END) AS VIEWMOBILENO,";
                        lcLdsql = lcLdsql + " (CASE WHEN (CLREGFROM=1) THEN 'Company' WHEN (CLREGFROM=2) THEN 'Customer Portal'  WHEN (CLREGFROM=3) THEN 'Showroom'  ELSE '' END) AS CLREGFROMNAME,";
                        lcLdsql = lcLdsql + " 0 AS REJECTSTATUS, (CASE WHEN (SELECT COUNT(MENQUIRYID) FROM " + loLdcommon.gcTableprefix + "MST_TTRN_FIRMANGLES_ENQUIRY WHERE MENQUIRYID=RSTRID)>0 then 'Regisgtered' ELSE '' END) AS ENQUIRYSTATUS";
                        if (loLdcommon.gnAccessControl == 1)
                        {
                            lcLdsql = lcLdsql + ",CLASSIGNEDPROJECTS,clbranch,(SELECT DOCNO||'-'||USERNAME FROM " + loLdcommon.gcTableprefix + "MST_TTRN_USERCREATION WHERE recordid=" + EscapeSqlLiteral(loLdcommon.gcUserid) + ") AS CLASSIGNDEALER";
                        }
                        lcLdsql = lcLdsql + "  FROM " + loLdcommon.gcTableprefix + "TMP_MST_FIRMANGLES_ENQUIRY t WHERE branchcode IS NOT NULL AND confirmnumber = '" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "'";
                        lcLdsql = lcLdsql + tcMainstring + tcSubstring + lcSubbranchho + lcSubbranchcode;
                        lcLdsql = lcLdsql + " ORDER BY clregfrom DESC,";
                        lcLdsql = lcLdsql + "UPPER(CLCOMPANY)";
                        break;
                    case 3:
                        lcLdsql = "SELECT t.*,(CASE WHEN (CLMOBILENO IS NOT NULL AND CLPHONENO IS NOT NULL) THEN (CLMOBILENO || '# ' || CLPHONENO)  WHEN (CLMOBILENO IS NOT NULL AND CLPHONENO IS NULL) THEN (CLMOBILENO)  WHEN (CLMOBILENO IS NULL AND CLPHONENO IS NOT NULL) THEN CLPHONENO WHEN (CLMOBILENO IS NULL AND CLPHONENO IS NULL) THEN '' END) AS VIEWMOBILENO,";
                        lcLdsql = lcLdsql + " (CASE WHEN (CLREGFROM=1) THEN 'Company' WHEN (CLREGFROM=2) THEN 'Customer Portal'  WHEN (CLREGFROM=3) THEN 'Showroom'  ELSE '' END) AS CLREGFROMNAME,";
                        lcLdsql = lcLdsql + " 0 AS REJECTSTATUS, (CASE WHEN (SELECT COUNT(MENQUIRYID) FROM " + loLdcommon.gcTableprefix + "MST_TTRN_FIRMANGLES_ENQUIRY WHERE MENQUIRYID=RSTRID)>0 then 'Regisgtered' ELSE '' END) AS ENQUIRYSTATUS";
                        if (loLdcommon.gnAccessControl == 1)
                        {
                            lcLdsql = lcLdsql + ",CLASSIGNEDPROJECTS,clbranch,(SELECT DOCNO||'-'||USERNAME FROM " + loLdcommon.gcTableprefix + "MST_TTRN_USERCREATION WHERE recordid=" + EscapeSqlLiteral(loLdcommon.gcUserid) + ") AS CLASSIGNDEALER";
                        }
                        lcLdsql = lcLdsql + "  FROM " + loLdcommon.gcTableprefix + "TMP_MST_FIRMANGLES_ENQUIRY t WHERE branchcode IS NOT NULL AND confirmnumber = '" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) +"'";
                        lcLdsql = lcLdsql + tcMainstring + tcSubstring + lcSubbranchho + lcSubbranchcode;
                        lcLdsql = lcLdsql + " ORDER BY clregfrom DESC,";
                        lcLdsql = lcLdsql + "UPPER(CLCOMPANY)";
                        break;
                }

                // The adapter is stored on loLdcommon so that the finally block can dispose it
                // whichever way the method exits.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcLdsql, loLdcommon.gcConn);
                DataTable loDatatable = new DataTable();
                int lnRowcount = loLdcommon.moDataadapter.Fill(loDatatable);
                // gcErrormessage also carries the row count on success, so callers cannot treat a
                // non-empty message as a failure.
                loLdcommon.gcErrormessage = "NO OF ROWS::" + loDatatable.Rows.Count.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                lcLdsql = null;
                return loDatatable;
            }
            catch (Exception ex)
            {
                int lnLinenumber = 0;
                // When the stack trace has line information, the text after the first ":line"
                // marker is converted and reported as the line number. Otherwise 0 is reported.
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, @":line(\d)+"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @":line(\d)+").Index > 0)
                    {
                        lnLinenumber = Convert.ToInt32(ex.StackTrace.Substring(ex.StackTrace.IndexOf(":line", 0) + 6));
                    }
                }
                // The message combines a fixed heading, the exception text, the method name and
                // the line number found above.
                loLdcommon.gcErrormessage = "Error while fetching client registration list information,\r\n exui.Message" + ex.Message + Environment.NewLine + "Method Name:" + MethodBase.GetCurrentMethod().Name + ",at :" + lnLinenumber.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The SQL built so far is logged along with the firm number and the user id joined
                // to the login IP address, so a failed statement can be inspected.
                loLdcommon.WriteToErrorLog("commonregister.Register." + System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcLdsql);
                return null;
            }
            finally
            {
                // This runs after every return, including the early ones, so the session never
                // keeps an adapter or a connection from this call.
                if (loLdcommon.moDataadapter != null)
                {
                    loLdcommon.moDataadapter.Dispose();
                }
                loLdcommon.moDataadapter = null;
                // gcConn is disposed and set to null here, so any later use of the same session
                // needs a new connection assigned first.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }//getClientlisttable
    }
}
