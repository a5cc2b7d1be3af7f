/*
 * Builds and runs an Oracle query that returns a register of pledge records for one firm as a
 * DataTable, plus a helper that turns comma-separated filter text into bind parameters.
 * getMarginPledgeregister checks the connection held on loLdcommon and derives a branch
 * restriction and a sub-branch restriction from the login settings on that object. It then adds
 * scrip, client, record-type and date filters, and combines rows from pledgeregister and from
 * v_pr_details, each joined to subbroker, with scripmaster also joined when tnAngleselection is
 * not 1. A status or error text is left in loLdcommon.gcErrormessage, and the connection and data
 * adapter held on loLdcommon are disposed and set to null on every exit, so the caller must supply
 * a new open connection before each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using Oracle.ManagedDataAccess.Client;

using BLL;
using Ldcommon;

namespace commonregister
{
    public partial class Register : BllDisposable
    {
        /// <summary>
        /// Returns the register rows, or null when the connection is not open, the process is
        /// 32-bit on a 64-bit system, or any exception occurs. tnAngleselection equal to 1 filters
        /// and reads quantities from pledgeregister or v_pr_details alone; any other value also
        /// joins scripmaster as c and uses different quantity and balance columns. tlIgnoredate
        /// true drops the record date range, and tcRecordtype picks the quantity test. tcRecordtype
        /// must not be null, because it is trimmed before use; a null lands in the catch block and
        /// the method returns null.
        /// </summary>
        public DataTable getMarginPledgeregister(int tnAngleselection, ldclasslibrary loLdcommon, DateTime tdStartdate, DateTime tdEnddate, string tcScripfilter, string tcClientfilter, bool tlIgnoredate, string tcRecordtype)
        {
            // lcQry starts empty so the catch block can pass it to the error log even when the
            // failure happens before any query text has been built.
            string lcQry = string.Empty, lcBranchcondition, lcSubbranchcondition, lcFilter;
            DataTable loRegister;
            // Collects the parameters that BindList creates while the scrip and client filters are
            // written, so they can be attached to the command once the full text is known.
            List<OracleParameter> loParams = new List<OracleParameter>();

            try
            {
                // The caller must open the connection beforehand. Returning here still runs the
                // finally block, so the connection object is disposed and cleared even on this
                // early exit.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Oracle Connection Not Open";

                    return null;
                }

                #region
                // A 32-bit process on a 64-bit operating system is refused: the connection is
                // closed, the message "32-bit mode" is set, and null is returned. On a 32-bit
                // operating system this check is skipped.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "32-bit mode";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();

                        return null;
                    }
                }
                #endregion
                #region Condition
                // Both conditions start empty, so users that match none of the rules below get no
                // branch or sub-branch restriction at all.
                lcBranchcondition = "";
                lcSubbranchcondition = "";
                // Only branch ids starting with "B" are restricted, and the id B0016 is left
                // unrestricted. An empty gcBranchid makes Substring throw, which ends in the catch
                // block and a null result.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "B")
                {
                    if (loLdcommon.gcBranchid != "B0016")
                    {
                        // When gnSubho is 1 the user's list of sub-branches decides the allowed
                        // branches; otherwise the single branch in gcBranchcode is used further
                        // down.
                        if (loLdcommon.gnSubho == 1)
                        {
                            int i = 1;
                            // Up to 75 sub-branches, or any number for an individual login, are
                            // written inline as an IN list. Larger lists switch to a subquery on
                            // scripbal_user instead of a long literal list.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                lcBranchcondition = " and (a.branch in (";
                                #region Array
                                // Builds the quoted list and stops at the first blank entry that
                                // follows. Example: entries "B1", "B2", "" give 'B1' then a comma,
                                // 'B2', then a break because the next entry is blank, ending as "
                                // and (a.branch in ('B1','B2')) ". Index 0 is always appended,
                                // even when it is blank.
                                for (i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                                {
                                    lcBranchcondition = lcBranchcondition + "'" + loLdcommon.gaSubbranchho[i] + "'";
                                    // A comma is written only when a next entry exists and is not
                                    // blank, so the list never ends with a trailing comma.
                                    if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty)
                                        {
                                            lcBranchcondition = lcBranchcondition + ",";
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }
                                lcBranchcondition = lcBranchcondition + ")) ";
                                #endregion

                                // The sub-branch condition is added only when at least one of
                                // these eight flags is 1. gaSubbranchcode then holds the codes the
                                // user may see, and each becomes its own test joined by " or ".
                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
                                {
                                    lcSubbranchcondition = lcSubbranchcondition + " and (";

                                    #region loop
                                    // The column is chosen by the first flag set, in the order
                                    // family, subfamily, dealer, current dealer, cross dealer,
                                    // team leader, introducer; anything else, including the
                                    // relationship flag alone, tests a.subbroker. Example with the
                                    // dealer flag and codes "D1", "D2": " and (a.dealer in ('D1')
                                    // or a.dealer in ('D2')) ".
                                    for (i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                    {
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcSubbranchcondition = lcSubbranchcondition + "a.familycode in (" + "'" + loLdcommon.gaSubbranchcode[i] + "'" + ")";
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcSubbranchcondition = lcSubbranchcondition + "a.subfamily in (" + "'" + loLdcommon.gaSubbranchcode[i] + "'" + ")";
                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcSubbranchcondition = lcSubbranchcondition + "a.dealer in (" + "'" + loLdcommon.gaSubbranchcode[i] + "'" + ")";
                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            lcSubbranchcondition = lcSubbranchcondition + "a.currdealer in (" + "'" + loLdcommon.gaSubbranchcode[i] + "'" + ")";
                                        }
                                        else if (loLdcommon.gnCrossdealerfilter == 1)
                                        {
                                            // Cross dealer needs both the dealer and the current
                                            // dealer to match the same code. SQL gives AND a
                                            // higher precedence than OR, so each pair still groups
                                            // correctly when several codes are joined by " or ".
                                            lcSubbranchcondition = lcSubbranchcondition + "a.dealer in (" + "'" + loLdcommon.gaSubbranchcode[i] + "'" + ")" + " and a.currdealer in (" + "'" + loLdcommon.gaSubbranchcode[i] + "'" + ")";
                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcSubbranchcondition = lcSubbranchcondition + "a.teamleader in (" + "'" + loLdcommon.gaSubbranchcode[i] + "'" + ")";
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcSubbranchcondition = lcSubbranchcondition + "a.introducercode in (" + "'" + loLdcommon.gaSubbranchcode[i] + "'" + ")";
                                        }
                                        else
                                        {
                                            lcSubbranchcondition = lcSubbranchcondition + "a.subbroker in (" + "'" + loLdcommon.gaSubbranchcode[i] + "'" + ")";
                                        }
                                        // Uses the same stop-at-first-blank rule as the branch
                                        // list, so " or " is written only before a non-blank code
                                        // and never at the end.
                                        if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                            {
                                                lcSubbranchcondition = lcSubbranchcondition + " or ";
                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    // Closes the parenthesis opened before the loop, which keeps
                                    // the OR chain from mixing with the other AND conditions in
                                    // the WHERE clause.
                                    lcSubbranchcondition = lcSubbranchcondition + ") ";
                                    #endregion
                                }
                            }
                            else
                            {
                                // For large sub-branch lists the allowed branches come from
                                // scripbal_user rows for this firm and user with program_id
                                // 'DASH'.
                                lcBranchcondition = " and (a.branch in (select branchcode ";
                                lcBranchcondition = lcBranchcondition + "	                        from scripbal_user where firmnumber = '" + loLdcommon.gcFirmnumber + "' and userid = '" + loLdcommon.gcUserid + "' ";
                                lcBranchcondition = lcBranchcondition + "	                        and program_id ='DASH')) ";
                            }
                        }
                        else
                        {
                            // Users without sub-branch rights see only their own branch code.
                            lcBranchcondition = " and (a.branch='" + loLdcommon.gcBranchcode + "') ";
                        }
                    }
                }
                #endregion
                #region scrip
                // lcFilter gathers the scrip, client and record-type conditions. The same text is
                // appended to both halves of the UNION ALL, so every condition must name columns
                // that exist under the same aliases in both halves.
                lcFilter = "";
                // The scrip list is bound through parameters named scrip0, scrip1 and so on. It is
                // tested against a.scripcode when tnAngleselection is 1 and against b.scripselect
                // otherwise.
                if (string.IsNullOrEmpty(tcScripfilter) == false)
                {
                    if (tnAngleselection == 1)
                        lcFilter = lcFilter + " and a.scripcode in (" + BindList(tcScripfilter, "scrip", loParams) + ")";
                    else
                        lcFilter = lcFilter + " and b.scripselect in (" + BindList(tcScripfilter, "scrip", loParams) + ")";
                }
                #endregion
                #region client
                // The client list uses the prefix "client", so its parameter names never clash
                // with the scrip ones. It is tested against a.subbroker when tnAngleselection is 1
                // and against c.subbroker otherwise.
                if (string.IsNullOrEmpty(tcClientfilter) == false)
                {
                    if (tnAngleselection == 1)
                        lcFilter = lcFilter + " and a.subbroker in (" + BindList(tcClientfilter, "client", loParams) + ")";
                    else
                        lcFilter = lcFilter + " and c.subbroker in (" + BindList(tcClientfilter, "client", loParams) + ")";
                }
                #endregion

                lcQry = String.Empty;
                // The two branches build the same column list but differ in their quantity columns
                // (totqty and totprinqty here, qty and prinqty below), in the joined tables, and
                // in the argument used to compute currbal.
                if (tnAngleselection == 1)
                {
                    // The record type is trimmed and upper-cased, so "pledge " matches PLEDGE. Any
                    // value not listed adds no quantity test at all.
                    switch (tcRecordtype.Trim().ToUpper())
                    {
                        // BOTH keeps rows whose pledged and margin quantities, plus knockofqty
                        // only when it is negative, sum to more than zero. Example: totqty 5,
                        // totprinqty 3, knockofqty -10 gives -2, so the row is dropped. A null or
                        // positive knockofqty counts as 0.
                        case "BOTH":
                            lcFilter += " and (a.totqty + a.totprinqty+case when nvl(knockofqty,0)<0 then knockofqty else 0 end) > 0";
                            break;
                        case "PLEDGE":
                            lcFilter += " and (a.totqty) > 0";
                            break;
                        // MARGIN ignores the pledged quantity and applies the same negative
                        // knockofqty adjustment to totprinqty alone.
                        case "MARGIN":
                            lcFilter += " and (a.totprinqty+case when nvl(knockofqty,0)<0 then knockofqty else 0 end) > 0";
                            break;
                        // These three record types share one test and keep only rows whose
                        // unitrate is zero.
                        case "NET-OFF":
                        case "RECALLED":
                        case "TRANSFEREDD":
                            lcFilter += " and (a.unitrate=0)";
                            break;
                    }
                    // Several lines end with "--" followed by names and then "\n". In SQL that is
                    // a line comment, so those names are not selected, and the newline ends the
                    // comment. Dropping the "\n" would comment out everything that follows in the
                    // query.
                    lcQry = "select ";
                    lcQry = lcQry + " firmname,recorddate,subbroker,name,";
                    lcQry = lcQry + " a.id,scripid,pledgeno,scripcode,";
                    lcQry = lcQry + " a.session_id,createdby,createdon,a.lupdate,";
                    lcQry = lcQry + " exchange,branch,series,bdpid,";
                    lcQry = lcQry + " mode,--pledgeemailid,pledgemobileno,rpledgentorno,pledgeclienttype,\n";
                    lcQry = lcQry + " pledgeremarks,sysdate,xpirydate,invtype,--receiptoffunds,\n";
                    // The previous and current status are joined as "old->new" under the alias
                    // prevstatus, while the plain a.status is returned as prevstatus1.
                    lcQry = lcQry + " prefix,firstsrc,editby,prevstatus||'->'|| status prevstatus,";
                    // status_change_date is returned as text in a 12-hour format with an AM or PM
                    // marker, and securityname comes from the database function f_securityname.
                    lcQry = lcQry + " a.status prevstatus1,to_char(status_change_date,'dd/mm/yyyy hh:mi:ss AM') status_change_date,broker_id,unitrate,f_securityname(scripcode) as securityname,";
                    // Concatenating totqty with an empty string makes Oracle return it as
                    // character data, so this DataTable column holds strings rather than numbers.
                    lcQry = lcQry + " cm_desc,status,ebid,prevstatus2,totqty||'' totqty,";
                    lcQry = lcQry + " modify_rej_res,authorize_flag,createdby_branch,createdby_location,authorizeby_branch,";
                    lcQry = lcQry + " authorizeby_location,authorizeon,authorizeby,modify_flag,upload_flag,pr_exportid,";
                    lcQry = lcQry + " remarkcode,--rpledgentorname,demessageid,bennumber,pr_startdate,pr_enddate,\n";
                    lcQry = lcQry + " usrbrlocid,midname,lastname,grandfathername,custodianname,probability,custodian,--edemat,\n";
                    lcQry = lcQry + " a.cmcustodian,subfamily,familycode,wmcode,settorappdate,settlementcode,tradeexpirydate,";
                    lcQry = lcQry + " scripemailid,islocked,lockedby,lockedon,unlockedby,unlockedon,oldscrip,holding,--scripemailid,\n";
                    lcQry = lcQry + " ltpdate,vdmname,isrecalledmark,asondate,--dematmobileno,branchmobileno,\n";
                    lcQry = lcQry + " branchphoneno,branchemailid,subcustodycode,mtf_branch,--wmname,lastbilldate,mnemoniccode,\n";
                    lcQry = lcQry + " partipantcode,employerid,fillerscriptcode,partypin,syscreatedby,syscreatedon,sysedit,--isinchanged,advise_id,\n";
                    lcQry = lcQry + " syscreatedby_location,sysedit_location,syscreatedby_branch,sysedit_branch,--syscreatedby_dept,sysedit_dept,\n";
                    lcQry = lcQry + " entities,advise_id,qrycode,kycverifiedon,kycverifiedby,programid,--fmp,\n";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    // currbal is the last selected column, and it has no trailing comma. It is
                    // computed from fillerscriptcode with the firm number written into the text.
                    lcQry = lcQry + " f_curr_bal(a.fillerscriptcode,'" + loLdcommon.gcFirmnumber + "') as currbal ";
                    lcQry = lcQry + " from pledgeregister a,subbroker b ";
                    // The first half reads pledgeregister, joined to subbroker on firm number and
                    // client code, followed by the shared filter, branch and sub-branch
                    // conditions.
                    lcQry = lcQry + " where a.firmnumber=b.firmnumber and a.subbroker=b.subbrokercode " + lcFilter + lcBranchcondition + lcSubbranchcondition;
                    // Only the date part of each argument is formatted, so both bounds fall at
                    // midnight. The range is inclusive of recorddate values that equal those
                    // bounds exactly.
                    if (tlIgnoredate == false)
                    {
                        lcQry = lcQry + " and a.recorddate>=TO_DATE('" + tdStartdate.ToString("dd/MM/yyyy") + "', 'dd/mm/yyyy') ";
                        lcQry = lcQry + " and a.recorddate<=TO_DATE('" + tdEnddate.ToString("dd/MM/yyyy") + "', 'dd/mm/yyyy') ";
                    }
                    // UNION ALL keeps duplicate rows. Both halves must list the same number of
                    // columns in matching order, so any column change has to be made in both
                    // halves.
                    lcQry = lcQry + " union all ";
                    lcQry = lcQry + "";
                    lcQry = lcQry + " select ";
                    lcQry = lcQry + " firmname,recorddate,subbroker,name,";
                    lcQry = lcQry + " a.id,scripid,pledgeno,scripcode,";
                    lcQry = lcQry + " a.session_id,createdby,createdon,a.lupdate,";
                    lcQry = lcQry + " exchange,branch,series,bdpid,";
                    lcQry = lcQry + " mode,--pledgeemailid,pledgemobileno,rpledgentorno,pledgeclienttype,\n";
                    lcQry = lcQry + " pledgeremarks,sysdate,xpirydate,invtype,--receiptoffunds,\n";
                    lcQry = lcQry + " prefix,firstsrc,editby,prevstatus||'->'|| status prevstatus,";
                    lcQry = lcQry + " a.status prevstatus1,to_char(status_change_date,'dd/mm/yyyy hh:mi:ss AM') status_change_date,broker_id,unitrate,f_securityname(scripcode) as securityname,";
                    lcQry = lcQry + " cm_desc,status,ebid,prevstatus2,totqty||'' totqty,";
                    lcQry = lcQry + " modify_rej_res,authorize_flag,createdby_branch,createdby_location,authorizeby_branch,";
                    lcQry = lcQry + " authorizeby_location,authorizeon,authorizeby,modify_flag,upload_flag,pr_exportid,";
                    lcQry = lcQry + " remarkcode,--rpledgentorname,demessageid,bennumber,pr_startdate,pr_enddate,\n";
                    lcQry = lcQry + " usrbrlocid,midname,lastname,grandfathername,custodianname,probability,custodian,--edemat,\n";
                    lcQry = lcQry + " a.cmcustodian,subfamily,familycode,wmcode,settorappdate,settlementcode,tradeexpirydate,";
                    lcQry = lcQry + " scripemailid,islocked,lockedby,lockedon,unlockedby,unlockedon,oldscrip,holding,--scripemailid,\n";
                    lcQry = lcQry + " ltpdate,vdmname,isrecalledmark,asondate,--dematmobileno,branchmobileno,\n";
                    lcQry = lcQry + "";
                    lcQry = lcQry + " branchphoneno,branchemailid,subcustodycode,mtf_branch,--wmname,lastbilldate,mnemoniccode,\n";
                    lcQry = lcQry + " partipantcode,employerid,fillerscriptcode,partypin,syscreatedby,syscreatedon,sysedit,--isinchanged,advise_id,\n";
                    lcQry = lcQry + " syscreatedby_location,sysedit_location,syscreatedby_branch,sysedit_branch,--syscreatedby_dept,sysedit_dept,\n";
                    lcQry = lcQry + " entities,advise_id,qrycode,kycverifiedon,kycverifiedby,programid,--fmp,\n";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + " f_curr_bal(a.fillerscriptcode,'" + loLdcommon.gcFirmnumber + "') as currbal ";
                    // The second half reads v_pr_details with the same join, filters and date
                    // range as the first half.
                    lcQry = lcQry + " from v_pr_details a,subbroker b where a.firmnumber=b.firmnumber and a.subbroker=b.subbrokercode " + lcFilter + lcBranchcondition + lcSubbranchcondition;
                    if (tlIgnoredate == false)
                    {
                        lcQry = lcQry + " and a.recorddate>=TO_DATE('" + tdStartdate.ToString("dd/MM/yyyy") + "', 'dd/mm/yyyy') ";
                        lcQry = lcQry + " and a.recorddate<=TO_DATE('" + tdEnddate.ToString("dd/MM/yyyy") + "', 'dd/mm/yyyy') ";
                    }
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    if (tcRecordtype.Trim() == "RECALLED")
                    {
                        lcQry = lcQry + "";
                    }
                    else if (tcRecordtype.Trim() == "TRANSFEREDD")
                    {
                        lcQry = lcQry + "";
                    }
                    // Sorts the combined result by its first column, firmname. The position refers
                    // to the column list, so reordering the select changes the sort.
                    lcQry = lcQry + " order by 1";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                }
                else
                {
                    // Same record-type rules as above, but using qty and prinqty instead of totqty
                    // and totprinqty.
                    switch (tcRecordtype.Trim().ToUpper())
                    {
                        case "BOTH":
                            lcFilter += " and (a.qty + a.prinqty+case when nvl(knockofqty,0)<0 then knockofqty else 0 end) > 0";
                            break;
                        case "PLEDGE":
                            lcFilter += " and (a.qty) > 0";
                            break;
                        case "MARGIN":
                            lcFilter += " and (a.prinqty+case when nvl(knockofqty,0)<0 then knockofqty else 0 end) > 0";
                            break;
                        case "NET-OFF":
                        case "RECALLED":
                        case "TRANSFEREDD":
                            lcFilter += " and (a.unitrate=0)";
                            break;
                    }

                    lcQry = "select ";
                    lcQry = lcQry + " firmname,recorddate,a.subbroker,name,";
                    lcQry = lcQry + " a.id,a.scripid,pledgeno,scripcode,";
                    lcQry = lcQry + " a.session_id,createdby,createdon,a.lupdate,";
                    lcQry = lcQry + " exchange,branch,series,bdpid,";
                    lcQry = lcQry + " mode,--pledgeemailid,pledgemobileno,rpledgentorno,pledgeclienttype,\n";
                    lcQry = lcQry + " pledgeremarks,sysdate,xpirydate,invtype,--receiptoffunds,\n";
                    lcQry = lcQry + " prefix,firstsrc,editby,prevstatus||'->'|| status prevstatus,";
                    lcQry = lcQry + " a.status prevstatus1,to_char(status_change_date,'dd/mm/yyyy hh:mi:ss AM') status_change_date,broker_id,unitrate,f_securityname(scripcode) as securityname,";
                    lcQry = lcQry + " cm_desc,status,ebid,prevstatus2,totqty||'' totqty,";
                    lcQry = lcQry + " modify_rej_res,authorize_flag,createdby_branch,createdby_location,authorizeby_branch,";
                    lcQry = lcQry + " authorizeby_location,authorizeon,authorizeby,modify_flag,upload_flag,pr_exportid,";
                    lcQry = lcQry + " remarkcode,--rpledgentorname,demessageid,bennumber,pr_startdate,pr_enddate,\n";
                    lcQry = lcQry + " usrbrlocid,midname,lastname,grandfathername,custodianname,probability,custodian,--edemat,\n";
                    lcQry = lcQry + " a.cmcustodian,subfamily,familycode,wmcode,settorappdate,settlementcode,tradeexpirydate,";
                    lcQry = lcQry + " scripemailid,islocked,lockedby,lockedon,unlockedby,unlockedon,oldscrip,holding,--scripemailid,\n";
                    lcQry = lcQry + " ltpdate,vdmname,isrecalledmark,asondate,--dematmobileno,branchmobileno,\n";
                    lcQry = lcQry + " branchphoneno,branchemailid,subcustodycode,mtf_branch,--wmname,lastbilldate,mnemoniccode,\n";
                    lcQry = lcQry + " partipantcode,employerid,fillerscriptcode,partypin,syscreatedby,syscreatedon,sysedit,--isinchanged,advise_id,\n";
                    lcQry = lcQry + " syscreatedby_location,sysedit_location,syscreatedby_branch,sysedit_branch,--syscreatedby_dept,sysedit_dept,\n";
                    lcQry = lcQry + " entities,advise_id,qrycode,kycverifiedon,kycverifiedby,programid,--fmp,\n";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    // In this branch currbal is computed from the scripmaster ISIN rather than
                    // from fillerscriptcode.
                    lcQry = lcQry + " f_curr_bal(c.isin,'" + loLdcommon.gcFirmnumber + "') as currbal ";
                    lcQry = lcQry + " from pledgeregister a,subbroker b,scripmaster c ";
                    // scripmaster is joined on firm number and scripid. This join is what makes
                    // c.subbroker in the client filter refer to a joined table here.
                    lcQry = lcQry + " where a.firmnumber=b.firmnumber and a.firmnumber=c.firmnumber and a.scripid=c.scripid and a.subbroker=b.subbrokercode " + lcFilter + lcBranchcondition + lcSubbranchcondition;
                    if (tlIgnoredate == false)
                    {
                        lcQry = lcQry + " and a.recorddate>=TO_DATE('" + tdStartdate.ToString("dd/MM/yyyy") + "', 'dd/mm/yyyy') ";
                        lcQry = lcQry + " and a.recorddate<=TO_DATE('" + tdEnddate.ToString("dd/MM/yyyy") + "', 'dd/mm/yyyy') ";
                    }
                    lcQry = lcQry + " union all ";
                    lcQry = lcQry + "";
                    lcQry = lcQry + " select ";
                    lcQry = lcQry + " firmname,recorddate,a.subbroker,name,";
                    lcQry = lcQry + " a.id,a.scripid,pledgeno,scripcode,";
                    lcQry = lcQry + " a.session_id,createdby,createdon,a.lupdate,";
                    lcQry = lcQry + " exchange,branch,series,bdpid,";
                    lcQry = lcQry + " mode,--pledgeemailid,pledgemobileno,rpledgentorno,pledgeclienttype,\n";
                    lcQry = lcQry + " pledgeremarks,sysdate,xpirydate,invtype,--receiptoffunds,\n";
                    lcQry = lcQry + " prefix,firstsrc,editby,prevstatus||'->'|| status prevstatus,";
                    lcQry = lcQry + " a.status prevstatus1,to_char(status_change_date,'dd/mm/yyyy hh:mi:ss AM') status_change_date,broker_id,unitrate,f_securityname(scripcode) as securityname,";
                    lcQry = lcQry + " cm_desc,status,ebid,prevstatus2,totqty||'' totqty,";
                    lcQry = lcQry + " modify_rej_res,authorize_flag,createdby_branch,createdby_location,authorizeby_branch,";
                    lcQry = lcQry + " authorizeby_location,authorizeon,authorizeby,modify_flag,upload_flag,pr_exportid,";
                    lcQry = lcQry + " remarkcode,--rpledgentorname,demessageid,bennumber,pr_startdate,pr_enddate,\n";
                    lcQry = lcQry + " usrbrlocid,midname,lastname,grandfathername,custodianname,probability,custodian,--edemat,\n";
                    lcQry = lcQry + " a.cmcustodian,subfamily,familycode,wmcode,settorappdate,settlementcode,tradeexpirydate,";
                    lcQry = lcQry + " scripemailid,islocked,lockedby,lockedon,unlockedby,unlockedon,oldscrip,holding,--scripemailid,\n";
                    lcQry = lcQry + " ltpdate,vdmname,isrecalledmark,asondate,--dematmobileno,branchmobileno,\n";
                    lcQry = lcQry + "";
                    lcQry = lcQry + " branchphoneno,branchemailid,subcustodycode,mtf_branch,--wmname,lastbilldate,mnemoniccode,\n";
                    lcQry = lcQry + " partipantcode,employerid,fillerscriptcode,partypin,syscreatedby,syscreatedon,sysedit,--isinchanged,advise_id,\n";
                    lcQry = lcQry + " syscreatedby_location,sysedit_location,syscreatedby_branch,sysedit_branch,--syscreatedby_dept,sysedit_dept,\n";
                    lcQry = lcQry + " entities,advise_id,qrycode,kycverifiedon,kycverifiedby,programid,--fmp,\n";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + " f_curr_bal(c.isin,'" + loLdcommon.gcFirmnumber + "') as currbal ";
                    // The second half repeats the same three-table join over v_pr_details. The
                    // scrip and client placeholders therefore appear twice in the full query text.
                    lcQry = lcQry + " from v_pr_details a,subbroker b,scripmaster c where a.firmnumber=b.firmnumber and a.firmnumber=c.firmnumber and a.scripid=c.scripid and a.subbroker=b.subbrokercode " + lcFilter + lcBranchcondition + lcSubbranchcondition;
                    if (tlIgnoredate == false)
                    {
                        lcQry = lcQry + " and a.recorddate>=TO_DATE('" + tdStartdate.ToString("dd/MM/yyyy") + "', 'dd/mm/yyyy') ";
                        lcQry = lcQry + " and a.recorddate<=TO_DATE('" + tdEnddate.ToString("dd/MM/yyyy") + "', 'dd/mm/yyyy') ";
                    }
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                    if (tcRecordtype.Trim() == "RECALLED")
                    {
                        lcQry = lcQry + "";
                    }
                    else if (tcRecordtype.Trim() == "TRANSFEREDD")
                    {
                        lcQry = lcQry + "";
                    }
                    // As in the other branch, the combined rows are ordered by firmname, the first
                    // selected column.
                    lcQry = lcQry + " order by 1";
                    lcQry = lcQry + "";
                    lcQry = lcQry + "";
                }

                // BindByName makes ODP.NET match :scrip0, :client0 and so on by name. This is
                // needed because each placeholder appears in both union halves while only one
                // parameter object exists per name; binding by position would expect one value for
                // each occurrence.
                OracleCommand loCommand = new OracleCommand(lcQry, loLdcommon.gcConn);
                loCommand.BindByName = true;
                loCommand.Parameters.AddRange(loParams.ToArray());
                // The adapter is stored on loLdcommon, so the finally block can dispose it whether
                // Fill succeeds or throws.
                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                loRegister = new DataTable();
                // Fill runs the query and loads every row into loRegister. The column names come
                // from the select list aliases, such as prevstatus, prevstatus1 and currbal.
                loLdcommon.moDataadapter.Fill(loRegister);

                // The connection is closed right after loading. The finally block then disposes it
                // anyway.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                lcQry = null;
                // On success the message holds the row count, so a caller can show it even when
                // zero rows come back.
                loLdcommon.gcErrormessage = "Total No of Records Fetch " + loRegister.Rows.Count.ToString();
                return loRegister;
            }
            catch (Exception ex)
            {
                string lcLine = string.Empty;

                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, " line "))
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, " line ").Index > 0)
                    {
                        lcLine = ex.StackTrace.Substring(System.Text.RegularExpressions.Regex.Match(ex.StackTrace, " line ").Index + 6);
                    }
                }

                // The error message combines the exception text, the current method name and the
                // extracted line, and it replaces any earlier status message.
                loLdcommon.gcErrormessage = "Error System: " + ex.Message + System.Environment.NewLine +
                    "Error Function: " + System.Reflection.MethodBase.GetCurrentMethod().Name +
                    "\r\nError Line: " + lcLine;
                // The connection is closed before logging. The finally block still disposes it
                // afterwards.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                // The log entry receives the query text as far as it was built. It is empty when
                // the failure came before the query was started, and it is the full text when Fill
                // failed.
                loLdcommon.WriteToErrorLog("getMarginPledgeregister", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcQry);
                return null;
            }
            finally
            {
                // Runs on every exit path, including the early returns. Disposing and nulling
                // gcConn means loLdcommon has no connection after any call, so it must be given a
                // new one before the next call.
                if (loLdcommon.moDataadapter != null)
                    loLdcommon.moDataadapter.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }

        /// <summary>
        /// Splits the list on commas and adds one Varchar2 input parameter per item, named prefix
        /// plus index. It returns the matching placeholders joined by commas for use inside IN
        /// (...). Example: "'A', B" with prefix "client" returns ":client0,:client1" with values A
        /// and B.
        /// </summary>
        private static string BindList(string tcList, string tcPrefix, List<OracleParameter> loParams)
        {
            string[] laItems = tcList.Split(',');
            string[] laNames = new string[laItems.Length];
            for (int i = 0; i < laItems.Length; i++)
            {
                laNames[i] = ":" + tcPrefix + i;
                // Whitespace is trimmed first and then single quotes, so " 'A' " becomes A, but "'
                // A '" keeps its inner spaces. An empty item, such as the middle one in "A,,B",
                // still gets its own parameter.
                loParams.Add(new OracleParameter(tcPrefix + i, OracleDbType.Varchar2, laItems[i].Trim().Trim('\''), ParameterDirection.Input));
            }
            // The placeholder count always equals the number of parameters added in this call,
            // which keeps the IN list and the parameter collection in step.
            return string.Join(",", laNames);
        }
    }
}
