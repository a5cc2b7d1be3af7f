/*
 * Loads a negative-pledge pending report from Oracle into a DataTable and works out each
 * registration's response date, quotation date, due or overdue status and days left. The shared
 * ldclasslibrary object supplies the open connection, the firm, branch and user context, and the
 * filter flags, and it carries the result message back. A branch restriction and an optional
 * dealer-group restriction are built as SQL fragments with named bind parameters, then added to
 * the end of a fixed query. The adapter is kept on that shared object so the finally block can
 * dispose it along with the connection.
 */
#region Import directives

using BLL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Linq.Expressions;
using Ldcommon;
using System.Diagnostics;

#endregion
namespace commonregister
{
    public partial class Register : BllDisposable
    {
        #region  Negative Pledge Pending Report without back Date

        /// <summary>
        /// Returns the filled table, or null when the connection is not open, when a 32-bit process
        /// runs on a 64-bit OS, or when any exception occurs. In every case gcErrormessage explains
        /// the outcome, and gcConn is null afterwards, so a fresh connection must be assigned
        /// before the next call.
        /// </summary>
        public DataTable NegativePledgePoarecobreakup(int tnAngleselection, DateTime tdTransactiondate, ldclasslibrary loLdcommon)
        {
            string lcSql = string.Empty;
            try
            {
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Database conection is closed.";
                    return null;
                }

                // A 32-bit process on a 64-bit OS is refused before any SQL is built; the
                // connection is closed here, and the finally block still disposes it.
                if(Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = "System process cannot be proceeded.Object variable or With block variable not set.Contact your system provider";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    return null;
                }

                String lcbranchwhere = "", lcsubbranchwhere = ""; DataTable tmpTable;
                List<Oracle.ManagedDataAccess.Client.OracleParameter> loParameters = new List<Oracle.ManagedDataAccess.Client.OracleParameter>();

                // Only head-office branch ids other than "HO" get a branch restriction. An empty
                // gcBranchid makes Substring throw, which ends in the catch block and returns
                // null.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "H" && loLdcommon.gcBranchid != "HO")
                {
                    if (loLdcommon.gnSubho == 1)
                    {
                        int lncnt = 1;
                        // Lists of up to 75 sub-branch heads, or an individual login, become
                        // inline bind lists; longer lists switch to a per-user exists lookup
                        // against divmaster.
                        if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                        {
                            lcbranchwhere = " and branchho in (";
                            // Each entry gets its own placeholder, and the loop stops once the
                            // next entry is blank. For {"A","B",""} this gives " and branchho in
                            // (:pbranchho0, :pbranchho1,  '')". The first entry is always bound,
                            // and an empty array leaves only "( '')".
                            for (lncnt = 0; lncnt <= loLdcommon.gaSubbranchho.Length - 1; lncnt++)
                            {
                                lcbranchwhere = lcbranchwhere + ":pbranchho" + lncnt + ", ";
                                loParameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pbranchho" + lncnt, (object)loLdcommon.gaSubbranchho[lncnt] ?? DBNull.Value));

                                if ((lncnt + 1) <= (loLdcommon.gaSubbranchho.Length - 1))
                                {
                                    if (loLdcommon.gaSubbranchho[(lncnt + 1)].Trim() != string.Empty)
                                    {
                                        lcbranchwhere = lcbranchwhere + "";
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }
                            // The trailing empty literal closes the list that each step leaves
                            // ending in a comma.
                            lcbranchwhere = lcbranchwhere + " '')";

                            // Only the first set flag in the order family, subfamily, dealer,
                            // current dealer, cross dealer, team leader, introducer decides the
                            // column; relationship is the fallback.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 ||
                                loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
                            {
                                lcsubbranchwhere = lcsubbranchwhere + " and (";
                                for (lncnt = 0; lncnt <= loLdcommon.gaSubbranchcode.Length - 1; lncnt++)
                                {
                                    // Each code is bound once by name. With BindByName, the
                                    // cross-dealer form can use the same placeholder twice.
                                    loParameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("psubbranch" + lncnt, (object)loLdcommon.gaSubbranchcode[lncnt] ?? DBNull.Value));
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcsubbranchwhere = lcsubbranchwhere + " da.familyname in (:psubbranch" + lncnt + ", ";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcsubbranchwhere = lcsubbranchwhere + " da.subfamilyname in (:psubbranch" + lncnt + ", ";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcsubbranchwhere = lcsubbranchwhere + " da.dealer in (:psubbranch" + lncnt + ", ";
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcsubbranchwhere = lcsubbranchwhere + " da.cudealer in (:psubbranch" + lncnt + ", ";
                                    }
                                    else if (loLdcommon.gnCrossdealerfilter == 1)
                                    {
                                        lcsubbranchwhere = lcsubbranchwhere + " da.dealer in (:psubbranch" + lncnt + ") or da.cudealer in (:psubbranch" + lncnt + ", ";
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcsubbranchwhere = lcsubbranchwhere + " da.teamleader in (:psubbranch" + lncnt + ", ";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcsubbranchwhere = lcsubbranchwhere + " da.introducer in (:psubbranch" + lncnt + ", ";
                                    }
                                    else
                                    {
                                        lcsubbranchwhere = lcsubbranchwhere + " da.relationship in (:psubbranch" + lncnt + ", ";
                                    }

                                    // Between entries, " '') or" closes the current in-list. For
                                    // dealer codes {"D1","D2"} the result is " and ( da.dealer in
                                    // (:psubbranch0,  '') or da.dealer in (:psubbranch1,  ''))".
                                    if ((lncnt + 1) <= (loLdcommon.gaSubbranchcode.Length - 1))
                                    {
                                        if (loLdcommon.gaSubbranchcode[(lncnt + 1)].Trim() != string.Empty)
                                        {
                                            lcsubbranchwhere = lcsubbranchwhere + " '') or";
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }
                                lcsubbranchwhere = lcsubbranchwhere + " ''))";
                            }        
                        }
                        else
                        {
                            // The correlated exists keeps rows whose branch is mapped to this user
                            // and firm in active divmaster rows. Its pfirmnumber is bound once,
                            // further down, for every path.
                            lcbranchwhere = " and exists (select branch,branchho,branchheadprojmaster,subbranch,firmnumber,email,mobile from divmaster where status=1 ";
                            lcbranchwhere = lcbranchwhere + " and firmnumber=:pfirmnumber and username=:puserid ";
                            lcbranchwhere = lcbranchwhere + "and branch=da.branch ) ";
                            loParameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("puserid", (object)loLdcommon.gcUserid ?? DBNull.Value));

                        }                  
                    }
                    else
                    {
                        // Without the sub-head-office flag, rows are limited to the sub-branches
                        // that divmaster lists under the current branch code.
                        lcbranchwhere = " and subbranch  in (  select * from (select subbranch from divmaster where status=1 and  branchho=:pbranchcode ) ) ";
                        loParameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pbranchcode", (object)loLdcommon.gcBranchcode ?? DBNull.Value));
                        
                    }
                }
                // Added on every path because the main query always uses :pfirmnumber, twice, and
                // the exists clause may use it again.
                loParameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pfirmnumber", (object)loLdcommon.gcFirmnumber ?? DBNull.Value));

                 #region Contingent Report 
                 lcSql = string.Empty;
            
                // poarerespond is the 5th of the registration month, pushed one month later when
                // today's day of month is past the registration day. Example: regn_date 12 Mar
                // with today the 20th gives 1 Mar + 4 = 5 Mar, plus one month = 5 Apr; with today
                // the 10th it stays 5 Mar.
                lcSql = lcSql + " select quoteid,loanno,custname,chassisno,enginenumber,branch,subbranch,branchho,to_char(da.regn_date,'dd/mm/yyyy') regn_date,(case when to_number(to_char(sysdate,'dd'))>to_number(to_char(regn_date,'dd')) ";
                lcSql = lcSql + " then add_months(trunc(regn_date,'mm')+4,1) else add_months(trunc(regn_date,'mm')+4,0) end) poarerespond, ";
                // poarequotation uses the same rule on hp_termination, but the month shift still
                // depends on regn_date's day.
                lcSql = lcSql + " to_char(da.hp_termination,'dd/mm/yyyy') hp_termination,(case when to_number(to_char(sysdate,'dd'))>to_number(to_char(regn_date,'dd')) then add_months(trunc(hp_termination,'mm')+4,1) else add_months(trunc(hp_termination,'mm')+4,0) end) poarequotation, ";
                // OverDue once the current time passes two months after the first of the
                // registration month.
                lcSql = lcSql + " familyname,dealer,cudealer,subfamilyname,cu_subfamilyname,da.sfincrispeech,(case when sysdate>add_months(trunc(regn_date,'mm'),2) then 'OverDue' else 'Due' end) poastatus, ";
                // Days from today to the day before poarerespond. With poarerespond 5 Apr and
                // today 1 Apr, the result is 4 Apr - 1 Apr = 3.
                lcSql = lcSql + " (case when to_number(to_char(sysdate,'dd'))>to_number(to_char(regn_date,'dd')) then add_months(trunc(regn_date,'mm')+4,1)-1 else add_months(trunc(regn_date,'mm')+4,0)-1 end)-trunc(sysdate) dueindays ";
                // Keeps status 1 or 6, receipted rows and bfwflag 0 to 2, and drops entries made
                // in mode 5.
                lcSql = lcSql + " from homsweb.da_vw_registration da where da.status in (1,6)  and da.rcptstatus=1 and bfwflag in(0,1,2)  ";
                lcSql = lcSql + " and (case when da.modeofentry=5 then 'REC' else 'NOR' end)='NOR' ";
                lcSql = lcSql + " and da.agreementdate>=add_months(sysdate, -12) ";
                lcSql = lcSql + " and da.firmnumber=:pfirmnumber ";
                // Dealers must appear in the firm's dealer master with a family that matches a
                // product group.
                lcSql = lcSql + "  and da.dealer in (select dm.dealer from da_dealermaster dm inner join productmaster pm on pm.productgroup=dm.familyname  ";
                lcSql = lcSql + "  left outer join firmusers fu on fu.dealer=dm.dealer where dm.firmnumber=:pfirmnumber) ";
                // The transaction date is written into the SQL text as dd/MM/yyyy to match the
                // to_date mask, keeping registrations from twelve months before it. The branch and
                // dealer fragments are added last.
                lcSql = lcSql + " and to_date(to_char(da.regn_date,'dd/mm/yyyy'),'dd/mm/yyyy') >= add_months(trunc(to_date('" + tdTransactiondate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy')),-12) " + lcbranchwhere + lcsubbranchwhere;

                #endregion

                Oracle.ManagedDataAccess.Client.OracleDataAdapter loDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSql, loLdcommon.gcConn);
                // Binding by name is needed because parameters are added in a different order from
                // where they appear in the SQL, and some names repeat.
                loDataadapter.SelectCommand.BindByName = true;
                loDataadapter.SelectCommand.Parameters.AddRange(loParameters.ToArray());
                // Storing the adapter on the shared object lets the finally block dispose it.
                loLdcommon.moDataadapter = loDataadapter;
                tmpTable = new System.Data.DataTable();
                loLdcommon.moDataadapter.Fill(tmpTable);

                if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();

                lcSql = null;
                // On success gcErrormessage carries the loaded row count, not an error.
                loLdcommon.gcErrormessage = " Total number of records loaded " + tmpTable.Rows.Count.ToString();

                return tmpTable;
            }
            catch (Exception ex)
            {
                string lcErrorline = string.Empty;
                // Takes the rest of the stack trace from just past the first "line " match as the
                // location text; it stays empty when there is no match or the match is at index 0.
                if (Regex.IsMatch(ex.StackTrace, "line "))
                {
                    if (Regex.Match(ex.StackTrace, "line ").Index > 0)
                    {
                        lcErrorline = ex.StackTrace.Substring((Regex.Match(ex.StackTrace, "line ").Index + 6));
                    }
                }

                loLdcommon.gcErrormessage = "Error Getting Datas in Function: NegativePladegePoarecobreakup" + ex.Message + Environment.NewLine + "Error Occured Function:" + System.Reflection.MethodBase.GetCurrentMethod().Name + " Error Occured Ln No: " + lcErrorline;
                if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();

                // The log includes the SQL text built so far, so a failing query can be inspected.
                loLdcommon.WriteToErrorLog("DA Register Service Reports ", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);

                return null;
            }
            finally
            {
                // Runs on every exit, including the early returns. It disposes whatever adapter is
                // held on the shared object and disposes and clears the connection.
                if (loLdcommon.moDataadapter != null) loLdcommon.moDataadapter.Dispose(); //Dispose data adapter opened for executing the query
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose(); //Dispose connection
                loLdcommon.gcConn = null;
            }
        }
        #endregion
    }
}
