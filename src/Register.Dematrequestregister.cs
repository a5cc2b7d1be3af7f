/*
 * Builds and runs an Oracle query that returns demat account request rows for one firm within an
 * effective-date range, either for all clients or for a single client, as a DataTable. The caller
 * passes an already open connection inside loLdcommon. The method checks that connection and
 * builds branch and hierarchy filters from the session fields of loLdcommon as bind parameters. It
 * then picks one of two SQL texts by tnAngleselection and fills a table through an adapter stored
 * back on loLdcommon. Success and failure are reported through loLdcommon.gcErrormessage, failure
 * returns null, and every exit disposes and clears both the adapter and the connection.
 */
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Text.RegularExpressions;

namespace commonregister
{
    public partial class Register : BLL.BllDisposable
    {
        /// <summary>
        /// Returns rows for every matching client when tnAngleselection is 1; any other value adds
        /// a clientcode restriction bound from tcClientcode, which is otherwise ignored. Returns
        /// null with gcErrormessage set when the connection is not open, when a 32-bit process runs
        /// on a 64-bit OS, or when the query throws.
        /// </summary>
        public DataTable getDematrequestregister(int tnAngleselection, DateTime tdStartdate, DateTime tdEnddate, Ldcommon.ldclasslibrary loLdcommon, string tcClientcode)
        {
            string cSQLSELECT = string.Empty;
            string cFilterCondition = "";
            string cBranchcondition = "";
            // Collects every bind value for whichever SQL text is built; names match the
            // :placeholders, so the order of adding does not matter once BindByName is set.
            List<OracleParameter> loParameters = new List<OracleParameter>();
            int i = 0;

            try
            {
                // The early return still passes through the finally block, so even a closed
                // connection is disposed and gcConn is left null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "connection should be in open state";
                    return null;
                }

                // A 32-bit process on a 64-bit OS is refused before any SQL is built; the
                // connection is closed here and then disposed in finally.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "Seems to be in 64 bit machine, but running in 32 bit client application. Please open apllication using x64 application..";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }

                        return null;
                    }
                }

                // Only branch ids starting with "H", other than exactly "HO", get a branch
                // restriction; "HO" and every other prefix query the whole firm.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "H")
                {
                    if (loLdcommon.gcBranchid != "HO")
                    {
                        if (loLdcommon.gnSubho == 1)
                        {
                            // An explicit OR list is built when there are at most 75 sub-branches
                            // or gnIndividuallogin is 1; larger lists are replaced by the
                            // vw_userbranches subquery in the else part.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                cBranchcondition = " and ( ";
                                // Each entry becomes branchcode=:pSubbranchhoN, joined by "or"; a
                                // blank next entry closes the group and stops the loop. For
                                // {"B1","B2",""} this gives " and ( branchcode=:pSubbranchho0 or
                                // branchcode=:pSubbranchho1 ) " with two parameters, and the blank
                                // entry is never bound.
                                for (i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                                {
                                    cBranchcondition = cBranchcondition + " branchcode=:pSubbranchho" + i + " ";
                                    loParameters.Add(new OracleParameter("pSubbranchho" + i, loLdcommon.gaSubbranchho[i]));
                                    if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty)
                                        {
                                            cBranchcondition = cBranchcondition + " or ";
                                        }
                                        else
                                        {
                                            cBranchcondition = cBranchcondition + " ) ";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        cBranchcondition = cBranchcondition + " ) ";
                                    }
                                }

                                // Any of these flags adds a second OR group over gaSubbranchcode,
                                // built with the same blank-entry stop rule as the branch list.
                                // The column is chosen by the first flag equal to 1 in the order
                                // of the if chain. When only gnRelationshipfilter is set, the
                                // match falls through to subbroker_code.
                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
                                {
                                    cFilterCondition = cFilterCondition + " and ( ";
                                    for (i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                    {
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            cFilterCondition = cFilterCondition + " Familycode=:pSubbranchcode" + i + " ";
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            cFilterCondition = cFilterCondition + " subfamily_code=:pSubbranchcode" + i + " ";
                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            cFilterCondition = cFilterCondition + " dealercode=:pSubbranchcode" + i + " ";
                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            cFilterCondition = cFilterCondition + " cur_dealer_code=:pSubbranchcode" + i + " ";
                                        }
                                        else if (loLdcommon.gnCrossdealerfilter == 1)
                                        {
                                            // Cross-dealer matching tests both dealer columns
                                            // against the same value, so one placeholder appears
                                            // twice; binding by name lets a single parameter serve
                                            // both.
                                            cFilterCondition = cFilterCondition + " dealercode=:pSubbranchcode" + i + " or cur_dealer_code=:pSubbranchcode" + i + " ";
                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            cFilterCondition = cFilterCondition + " teamleader_code=:pSubbranchcode" + i + " ";
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            cFilterCondition = cFilterCondition + " introducercode=:pSubbranchcode" + i + " ";
                                        }
                                        else
                                        {
                                            cFilterCondition = cFilterCondition + " subbroker_code=:pSubbranchcode" + i + " ";
                                        }

                                        // One parameter per entry, named by its index, so the
                                        // names stay unique even when the column differs.
                                        loParameters.Add(new OracleParameter("pSubbranchcode" + i, loLdcommon.gaSubbranchcode[i]));

                                        if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                            {
                                                cFilterCondition = cFilterCondition + " or ";
                                            }
                                            else
                                            {
                                                cFilterCondition = cFilterCondition + " )";
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            cFilterCondition = cFilterCondition + " )";
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Rows are kept when their branch is listed for the user in
                                // vw_userbranches or when branchcode is null. :pFirmnumber here
                                // reuses the firm parameter added below.
                                cBranchcondition = " and ( branchcode in ";
                                cBranchcondition = cBranchcondition + " ( select branch_code from vw_userbranches where firmnumber=:pFirmnumber and userid=:pUserid ";
                                cBranchcondition = cBranchcondition + ") or branchcode is null ) ";
                                loParameters.Add(new OracleParameter("pUserid", loLdcommon.gcUserid));
                            }
                        }
                        else
                        {
                            // When gnSubho is not 1 the user sees a single branch, compared on the
                            // alias a.
                            cBranchcondition = " and a.branchcode=:pBranchcode ";
                            loParameters.Add(new OracleParameter("pBranchcode", loLdcommon.gcBranchcode));
                        }

                    }
                }

                // Always bound, because both SQL texts filter on :pFirmnumber.
                loParameters.Add(new OracleParameter("pFirmnumber", loLdcommon.gcFirmnumber));

                cSQLSELECT = string.Empty;
                if (tnAngleselection == 1)
                {
                    // dealer_insta_status ranks the three flags, each with null treated as 0.
                    // Either of the first two flags plus blcustomerapproval gives 1, either of the
                    // first two alone gives 2, only blcustomerapproval gives 3, and none gives 4.
                    // For example, blodgedbyclientorto=1 and blcustomerapproval=0 yields 2.
                    cSQLSELECT = cSQLSELECT + "select a.*,c.username,c.tel,Makerid,nvl(Makerdate,entrydate) as Makerdate,case when (nvl(bloggedrdealeraccess,0)=1 or  nvl(blodgedbyclientorto,0)=1) and nvl(blcustomerapproval,0)=1 then 1 else case when nvl(bloggedrdealeraccess,0)=1 or  nvl(blodgedbyclientorto,0)=1 then 2 else case when nvl(blcustomerapproval,0)=1 then 3 else 4 end end end as dealer_insta_status , ";
                    cSQLSELECT = cSQLSELECT + "b.ship_insta_firm_no,b.firm_name as ship_insta_firm_name,B.nactive,B.PoA_due_date,tel_no_o as tel_no,pan_gpan as pan_no,c.loginuserid,c.motpin,c.emailid as MailID,(select distinct mcode from accountslocalcodemapping where batchno=1 and setuptype='DP TYPE'  and ltrim(rtrim(ucode))=ltrim(rtrim(accounttypecode)) and firmcode=a.firmnumber) as dptype, ";
                    cSQLSELECT = cSQLSELECT + "(select username from syscmusernew_vw where firmnumber=a.firmnumber and maker_checker_id=a.Makerid) as makername,(SELECT USERNAME FROM SYSCMUSERNEW_VW WHERE FIRMNUMBER=0 AND MAKER_CHECKER_ID=A.CHECKERID) AS CHECKERNAME ";
                    cSQLSELECT = cSQLSELECT + "from  vw_demataccountrequest_ft2 a ";
                    cSQLSELECT = cSQLSELECT + "LEFT OUTER JOIN vw_dpheaderdetails b on a.firmnumber=b.firm_no and a.dptype=b.dp_type and a.subbroker_code=b.client_code_o ";
                    cSQLSELECT = cSQLSELECT + "INNER JOIN vw_demataccountrequest c ON a.firmnumber=c.firmnumber and a.clientcode=c.clientcode ";
                    cSQLSELECT = cSQLSELECT + "where a.firmnumber=:pFirmnumber ";
                    // Dates are written as dd/MM/yyyy text and read back by to_date with the
                    // matching mask, so only the calendar day is used and any time of day in the
                    // arguments is dropped.
                    cSQLSELECT = cSQLSELECT + "and a.effectivedate>=to_Date('" + tdStartdate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') ";
                    // Both filter strings start with " and", so they chain after the date
                    // conditions, or add nothing when empty.
                    cSQLSELECT = cSQLSELECT + "and a.effectivedate<=To_date('" + tdEnddate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " + cBranchcondition + cFilterCondition;
                    cSQLSELECT = cSQLSELECT + " ";
                    // Excludes client codes that appear in dclient for the same firm.
                    cSQLSELECT = cSQLSELECT + "and a.clientcode not in (select dclientcode from dclient where firmnumber=a.firmnumber and datatype='5') ";
                    cSQLSELECT = cSQLSELECT + "and a.clientcode not in (select dclientcode from dclient where firmnumber=a.firmnumber) ";
                }
                else
                {
                    // Same query as the all-clients branch plus the single-client condition.
                    // makername joins on c.firmnumber, which the inner join makes equal to
                    // a.firmnumber.
                    cSQLSELECT = cSQLSELECT + "select a.*,c.username,c.tel,Makerid,nvl(Makerdate,entrydate) as Makerdate,case when (nvl(bloggedrdealeraccess,0)=1 or  nvl(blodgedbyclientorto,0)=1) and nvl(blcustomerapproval,0)=1 then 1 else case when nvl(bloggedrdealeraccess,0)=1 or  nvl(blodgedbyclientorto,0)=1 then 2 else case when nvl(blcustomerapproval,0)=1 then 3 else 4 end end end as dealer_insta_status , ";
                    cSQLSELECT = cSQLSELECT + "b.ship_insta_firm_no,b.firm_name as ship_insta_firm_name,B.nactive,B.PoA_due_date,tel_no_o as tel_no,pan_gpan as pan_no,c.loginuserid,c.motpin,c.emailid as MailID,(select distinct mcode from accountslocalcodemapping where batchno=1 and setuptype='DP TYPE'  and ltrim(rtrim(ucode))=ltrim(rtrim(accounttypecode)) and firmcode=a.firmnumber) as dptype, ";
                    cSQLSELECT = cSQLSELECT + "(select username from syscmusernew_vw where firmnumber=c.firmnumber and maker_checker_id=a.Makerid) as makername,(SELECT USERNAME FROM SYSCMUSERNEW_VW WHERE FIRMNUMBER=0 AND MAKER_CHECKER_ID=A.CHECKERID) AS CHECKERNAME ";
                    cSQLSELECT = cSQLSELECT + "from  vw_demataccountrequest_ft2 a ";
                    cSQLSELECT = cSQLSELECT + "LEFT OUTER JOIN vw_dpheaderdetails b on a.firmnumber=b.firm_no and a.dptype=b.dp_type and a.subbroker_code=b.client_code_o ";
                    cSQLSELECT = cSQLSELECT + "INNER JOIN vw_demataccountrequest c on a.firmnumber=c.firmnumber and a.clientcode=c.clientcode ";
                    cSQLSELECT = cSQLSELECT + "where a.firmnumber=:pFirmnumber ";
                    cSQLSELECT = cSQLSELECT + "and a.effectivedate>=to_Date('" + tdStartdate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') ";
                    cSQLSELECT = cSQLSELECT + "and a.effectivedate<=To_date('" + tdEnddate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " + cBranchcondition + cFilterCondition;
                    cSQLSELECT = cSQLSELECT + " and a.clientcode=:pClientcode ";
                    // The client code is bound only on this path.
                    loParameters.Add(new OracleParameter("pClientcode", tcClientcode));
                    cSQLSELECT = cSQLSELECT + " ";
                    cSQLSELECT = cSQLSELECT + "and a.clientcode not in (select dclientcode from dclient where firmnumber=a.firmnumber and datatype='5') ";
                    cSQLSELECT = cSQLSELECT + "and a.clientcode not in (select dclientcode from dclient where firmnumber=a.firmnumber) ";
                }

                // The adapter is kept on loLdcommon so that finally can dispose it on every exit.
                loLdcommon.moDataadapter = new OracleDataAdapter(cSQLSELECT, loLdcommon.gcConn);
                // Name binding is needed because parameters were added in a different order from
                // their placeholders, and the cross-dealer condition uses one name twice.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                loLdcommon.moDataadapter.SelectCommand.Parameters.AddRange(loParameters.ToArray());
                DataTable datatable = new DataTable();
                // The connection is already open, so Fill runs on it directly; it is closed right
                // after.
                loLdcommon.moDataadapter.Fill(datatable);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                cSQLSELECT = null;
                // A successful call reports the row count, for example "Data fetched:12". A query
                // matching nothing still returns an empty table rather than null.
                loLdcommon.gcErrormessage = "Data fetched:" + datatable.Rows.Count.ToString();
                return datatable;
            }
            catch (Exception ex)
            {
                string cStackMessage = string.Empty;

                // When the stack trace contains "Line" past its first character, the text from six
                // characters after that match is appended to the error message. A match at index 0
                // adds nothing.
                if (Regex.IsMatch(ex.StackTrace, "Line"))
                {
                    if (Regex.Match(ex.StackTrace, "Line").Index > 0)
                    {
                        cStackMessage = ex.StackTrace.Substring(Regex.Match(ex.StackTrace, "Line").Index + 6);
                    }
                }

                // The message combines the exception text, this method's name and any stack
                // fragment taken above.
                loLdcommon.gcErrormessage = "Source:" + ex.Message + Environment.NewLine + "Error Method:" + MethodBase.GetCurrentMethod().Name + "()" + cStackMessage;
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // The log receives the SQL text built so far, which is empty if the failure came
                // before the query was assembled, and the user id joined directly to the login IP
                // address.
                loLdcommon.WriteToErrorLog("Commonbll;Cmr;Register.cs", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, cSQLSELECT);
                return null;
            }
            finally
            {
                // Runs on every return, including the early ones for a closed connection or a
                // 32-bit process, so no adapter stays attached to loLdcommon.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                // The caller's connection is always disposed and set to null here, so a new open
                // connection must be assigned to gcConn before the next call that uses loLdcommon.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
