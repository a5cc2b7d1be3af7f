#region Import directives

using BLL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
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

                if(Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = "System process cannot be proceeded.Object variable or With block variable not set.Contact your system provider";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    return null;
                }

                String lcbranchwhere = "", lcsubbranchwhere = ""; DataTable tmpTable;
                List<Oracle.ManagedDataAccess.Client.OracleParameter> loParameters = new List<Oracle.ManagedDataAccess.Client.OracleParameter>();

                if (loLdcommon.gcBranchid.Substring(0, 1) == "H" && loLdcommon.gcBranchid != "HO")
                {
                    if (loLdcommon.gnSubho == 1)
                    {
                        int lncnt = 1;
                        if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                        {
                            lcbranchwhere = " branchho in (";
                            lncnt = 0;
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
                                        lcbranchwhere = lcbranchwhere + " '')";
                                        break;
                                    }
                                }
                            }

                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 ||
                                loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
                            {
                                lncnt = 0;
                                lcsubbranchwhere = lcsubbranchwhere + " subbranch in (";
                                for (lncnt = 0; lncnt <= loLdcommon.gaSubbranchcode.Length - 1; lncnt++)
                                {
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcsubbranchwhere = lcsubbranchwhere + " and da.familyname in ('" + loLdcommon.gaSubbranchcode[lncnt] + "', ";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcsubbranchwhere = lcsubbranchwhere + " and da.subfamilyname in ('" + loLdcommon.gaSubbranchcode[lncnt] + "', ";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcsubbranchwhere = lcsubbranchwhere + " and da.dealer in ('" + loLdcommon.gaSubbranchcode[lncnt] + "', ";
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcsubbranchwhere = lcsubbranchwhere + " and da.cudealer in ('" + loLdcommon.gaSubbranchcode[lncnt] + "', ";
                                    }
                                    else if (loLdcommon.gnCrossdealerfilter == 1)
                                    {
                                        lcsubbranchwhere = lcsubbranchwhere + " and da.dealer in ('" + loLdcommon.gaSubbranchcode[lncnt] + "') or da.cudealer in ('" + loLdcommon.gaSubbranchcode[lncnt] + "', ";
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcsubbranchwhere = lcsubbranchwhere + " and da.teamleader in ('" + loLdcommon.gaSubbranchcode[lncnt] + "', ";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcsubbranchwhere = lcsubbranchwhere + " and da.introducer in ('" + loLdcommon.gaSubbranchcode[lncnt] + "', ";
                                    }
                                    else
                                    {
                                        lcsubbranchwhere = lcsubbranchwhere + " and da.relationship in ('" + loLdcommon.gaSubbranchcode[lncnt] + "', ";
                                    }

                                    if ((lncnt + 1) <= (loLdcommon.gaSubbranchcode.Length - 1))
                                    {
                                        if (loLdcommon.gaSubbranchcode[(lncnt + 1)].Trim() != string.Empty)
                                        {
                                            lcsubbranchwhere = lcsubbranchwhere + "";
                                        }
                                        else
                                        {
                                            lcsubbranchwhere = lcsubbranchwhere + " '')";
                                            break;
                                        }
                                    }
                                }
                            }        
                        }
                        else
                        {
                            lcbranchwhere = " (select branch,branchho,branchheadprojmaster,subbranch,firmnumber,email,mobile from divmaster where status=1 ";
                            lcbranchwhere = lcbranchwhere + " and firmnumber=:pfirmnumber and username=:puserid ) ";
                            lcbranchwhere = lcbranchwhere + "and branch=da.branch ";
                            loParameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("puserid", (object)loLdcommon.gcUserid ?? DBNull.Value));

                        }                  
                    }
                    else
                    {
                        lcbranchwhere = "  subbranch  in (  select * from (select subbranch from divmaster where status=1 and  branchho=:pbranchcode ) ) ";
                        loParameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pbranchcode", (object)loLdcommon.gcBranchcode ?? DBNull.Value));
                        
                    }
                }
                loParameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pfirmnumber", (object)loLdcommon.gcFirmnumber ?? DBNull.Value));

                 #region Contingent Report 
                 lcSql = string.Empty;
            
                lcSql = lcSql + " select quoteid,loanno,custname,chassisno,enginenumber,branch,subbranch,branchho,to_char(da.regn_date,'dd/mm/yyyy') regn_date,(case when to_number(to_char(sysdate,'dd'))>to_number(to_char(regn_date,'dd')) ";
                lcSql = lcSql + " then add_months(trunc(regn_date,'mm')+4,1) else add_months(trunc(regn_date,'mm')+4,0) end) poarerespond, ";
                lcSql = lcSql + " to_char(da.hp_termination,'dd/mm/yyyy') hp_termination,(case when to_number(to_char(sysdate,'dd'))>to_number(to_char(regn_date,'dd')) then add_months(trunc(hp_termination,'mm')+4,1) else add_months(trunc(hp_termination,'mm')+4,0) end) poarequotation, ";
                lcSql = lcSql + " familyname,dealer,cudealer,subfamilyname,cu_subfamilyname,da.sfincrispeech,(case when sysdate>add_months(trunc(regn_date,'mm'),2) then 'Due' else 'OverDue' end) poastatus, ";
                lcSql = lcSql + " (case when to_number(to_char(sysdate,'dd'))>to_number(to_char(regn_date,'dd')) then add_months(trunc(regn_date,'mm')+4,1)-1 else add_months(trunc(regn_date,'mm')+4,0)-1 end)-trunc(sysdate) dueindays ";
                lcSql = lcSql + " from homsweb.da_vw_registration da where da.status in (1,6)  and da.rcptstatus=1 and bfwflag in(0,1,2)  ";
                lcSql = lcSql + " and (case when da.modeofentry=5 then 'REC' else 'NOR' end)='NOR' ";
                lcSql = lcSql + " and da.agreementdate>=add_months(sysdate, -12) ";
                lcSql = lcSql + " and da.firmnumber=:pfirmnumber ";
                lcSql = lcSql + "  and da.dealer in (select dm.dealer from da_dealermaster dm inner join productmaster pm on pm.productgroup=dm.familyname  ";
                lcSql = lcSql + "  left outer join firmusers fu on fu.dealer=dm.dealer where dm.firmnumber=:pfirmnumber) ";
                lcSql = lcSql + " and to_date(to_char(da.regn_date,'dd/mm/yyyy'),'dd/mm/yyyy') >= add_months(trunc(to_date('" + tdTransactiondate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy')),-12) and " + lcbranchwhere;
                lcSql = lcSql + " case when dueindays<=0 then 'Negative PledgeOverdue Below 15 Days' ";
                lcSql = lcSql + " when dueindays>=1 and dueindays<=15 then 'Negative Pledge Due Within 15 Days' ";
                lcSql = lcSql + " when dueindays>=16 and dueindays<=30 then 'Negative Pledge Due Within 16 to 30 Days' ";
                lcSql = lcSql + " when dueindays>=31 and dueindays<=60 then 'Negative Pledge Due Within 31 to 60 Days' else 'Negative Pledge Due Within 61 to 120 Days' end reminder ";
                lcSql = lcSql + " union all ";
                lcSql = lcSql + " select * from ( ";
                lcSql = lcSql + " select da.*, ";
                lcSql = lcSql + " (case when (sf_efkr<>0 or sf_installment<>0) then efkr+sf_efkr else 0 end) effectivekmrun_installment, ";
                lcSql = lcSql + " round(round(da.effectivekmrun/30.42,0)+round((current_date-chassisdate),0),0) effectivekmrun_60, ";
                lcSql = lcSql + " nvl(sf_efkr,0) sf_efkr,round(sf_efkr/30.42,0) sf_efkr_60, nvl(sf_installment,0) sf_installment ";
                lcSql = lcSql + " from ( ";
                lcSql = lcSql + " select quoteid,loanno,custname,chassisno,enginenumber,branch,subbranch,branchho,to_char(regn_date,'dd/mm/yyyy') regn_date,";
                lcSql = lcSql + " poarerespond,to_char(hp_termination,'dd/mm/yyyy') hp_termination,poarequotation, ";
                lcSql = lcSql + " familyname,dealer,cudealer,subfamilyname,cu_subfamilyname,sfincrispeech,poastatus,dueindays,reminder, ";
                lcSql = lcSql + " installmentstatus,custmobile,ioname,to_char(round((sysdate-chassisdate)/30.42,0)) modelage, ";
                lcSql = lcSql + " to_number(case when nvl(totkmrun,0)=0 then nvl(custexpkm,0) else totkmrun end) effectivekmrun,chassisdate ";
                lcSql = lcSql + " from da where reminder in ('Negative PledgeOverdue Below 15 days')  ";
                lcSql = lcSql + " ) da ";
                lcSql = lcSql + " left outer join ( ";
                lcSql = lcSql + " select distinct da.loanno s_loanno,sum(sch.efkr) sf_efkr,sum(sch.installmentamount) sf_installment ";
                lcSql = lcSql + " from tmp_reffkr_daschedule  sch ";
                lcSql = lcSql + " left outer join da da on sch.loanno=da.loanno and sch.quoteid=da.quoteid ";
                lcSql = lcSql + "select distinct branchho,branch,subbranch,quoteid,loanno,custname,chassisno,enginenumber,regn_date,poarerespond,hp_termination,poarequotation,familyname, ";
                lcSql = lcSql + " dealer,cudealer,subfamilyname,cu_subfamilyname,schemename,custmobile ioname ";
                lcSql = lcSql + " select * from ( ";
                lcSql = lcSql + " with ldetails as (selecT distinct branch ao_branch,subbranch ao_subbranch,quoteid ao_quoteid,loanno ao_loanno,custname ao_custname,chassisno ao_chassisno,enginenumber ao_enginenumber,regn_date ao_regn_date,poarerespond ao_poarerespond,hp_termination ao_hp_termination,poarequotation ao_poarequotation from loandetails) ";
                lcSql = lcSql + " select  distinct ao_branch,ao_subbranch,ao_quoteid,ao_loanno,ao_custname,ao_chassisno,ao_enginenumber,ao_regn_date,ao_poarerespond,ao_hp_termination,ao_poarequotation,ao_agrno, ";
                lcSql = lcSql + " ao_subfamilyname,ao_cu_subfamilyname,ao_familyname,ao_dealer,ao_cudealer,ao_glno,ao_rccategory,ao_nonstandardflag,ao_schemename,ao_aostatus,ao_executivename,ao_executiveaoname, ";
                lcSql = lcSql + " ao_executivemobileno,ao_dealer_name,ao_dealersalesmanno,ao_executiveyesnoname,(case when ao_enquirydate is null then '' else ao_enquirydate end) ao_enquirydate,ao_creditapplicable,ao_creditamount,ao_advanceproductcategory, ";
                lcSql = lcSql + " ao_installmentdate,ao_installmentamount,ao_prepaidgraceperiod,ao_refund,ao_installmentno,ao_installmentreceivable,ao_installmentreceived,ao_balinstallment, ";
                lcSql = lcSql + " ao_dadealamount,ao_daqualifier,(case when ao_inflowing is null then 'No' else ao_inflowing end) ao_inflowing from ldetails ";
                lcSql = lcSql + " left outer join (select branch ao1_branch,subbranch ao1_subbranch,quoteid ao1_quoteid,loanno ao1_loanno, ";
                lcSql = lcSql + " custname ao1_custname,chassisno ao1_chassisno,enginenumber ao1_enginenumber,regn_date ao1_regn_date,poarerespond ao1_poarerespond,hp_termination ao1_hp_termination,poarequotation ao1_poarequotation,agrno ao_agrno, ";
                lcSql = lcSql + " subfamilyname ao_subfamilyname,cu_subfamilyname ao_cu_subfamilyname,familyname ao_familyname,dealer ao_dealer,cudealer ao_cudealer,glno ao_glno,rccategory ao_rccategory, ";
                lcSql = lcSql + " nonstandardflag ao_nonstandardflag,schemename ao_schemename,aostatus ao_aostatus,executivename ao_executivename,executiveaoname ao_executiveaoname, ";
                lcSql = lcSql + " executivemobileno ao_executivemobileno,dealer_name ao_dealer_name,dealersalesmanno ao_dealersalesmanno,executiveyesnoname ao_executiveyesnoname,(case when enquirydate is null then '' else enquirydate end) ao_enquirydate, ";
                lcSql = lcSql + " creditapplicable ao_creditapplicable,creditamount ao_creditamount,advanceproductcategory ao_advanceproductcategory,installmentdate ao_installmentdate,installmentamount ao_installmentamount, ";
                lcSql = lcSql + " prepaidgraceperiod ao_prepaidgraceperiod,refund ao_refund,installmentno ao_installmentno,installmentreceivable ao_installmentreceivable,installmentreceived ao_installmentreceived,balinstallment ao_balinstallment, ";
                lcSql = lcSql + " dadealamount ao_dadealamount,daqualifier ao_daqualifier from (select ld.* from virtualview_ro_da_activeinprocess ld where ld.aostatus in ('PENDING ATC') and ld.firmnumber=:pfirmnumber and ld.contractstatus in (1,6)) ";
                lcSql = lcSql + " left outer join (Select loanno s1_loanno, installmentamount s1_installmentamount from tmp_reffkr_daschedule where firmnumber='202' and installmentno=1) s1 on s1.s1_loanno=da.loanno ";
                lcSql = lcSql + " left outer join (Select loanno s2_loanno, installmentamount s2_installmentamount from tmp_reffkr_daschedule where firmnumber='202' and installmentno=2) s2 on s2.s2_loanno=da.loanno ";
                lcSql = lcSql + " left outer join (Select loanno s3_loanno, installmentamount s3_installmentamount from tmp_reffkr_daschedule where firmnumber='202' and installmentno=3) s3 on s3.s3_loanno=da.loanno ";
                lcSql = lcSql + " left outer join (Select loanno s4_loanno, installmentamount s4_installmentamount from tmp_reffkr_daschedule where firmnumber='202' and installmentno=4) s4 on s4.s4_loanno=da.loanno ";
                lcSql = lcSql + " left outer join (Select loanno s5_loanno, installmentamount s5_installmentamount from tmp_reffkr_daschedule where firmnumber='202' and installmentno=5) s5 on s5.s5_loanno=da.loanno ";
                lcSql = lcSql + " left outer join (Select loanno s6_loanno, installmentamount s6_installmentamount from tmp_reffkr_daschedule where firmnumber='202' and installmentno=6) s6 on s6.s6_loanno=da.loanno ";
                lcSql = lcSql + " left outer join (Select loanno s7_loanno, installmentamount s7_installmentamount from tmp_reffkr_daschedule where firmnumber='202' and installmentno=7) s7 on s7.s7_loanno=da.loanno ";
                lcSql = lcSql + " left outer join (Select loanno s8_loanno, installmentamount s8_installmentamount from tmp_reffkr_daschedule where firmnumber='202' and installmentno=8) s8 on s8.s8_loanno=da.loanno ";
                lcSql = lcSql + " left outer join (Select loanno s9_loanno, installmentamount s9_installmentamount from tmp_reffkr_daschedule where firmnumber='202' and installmentno=9) s9 on s9.s9_loanno=da.loanno ";
                lcSql = lcSql + " left outer join (Select loanno s10_loanno, installmentamount s10_installmentamount from tmp_reffkr_daschedule where firmnumber='202' and installmentno=10) s10 on s10.s10_loanno=da.loanno ";
                lcSql = lcSql + " left outer join (Select loanno s11_loanno, installmentamount s11_installmentamount from tmp_reffkr_daschedule where firmnumber='202' and installmentno=11) s11 on s11.s11_loanno=da.loanno ";
                lcSql = lcSql + " left outer join (Select loanno s12_loanno, installmentamount s12_installmentamount from tmp_reffkr_daschedule where firmnumber='202' and installmentno=12) s12 on s12.s12_loanno=da.loanno ";
                lcSql = lcSql + " left outer join (Select loanno s13_loanno, installmentamount s13_installmentamount from tmp_reffkr_daschedule where firmnumber='202' and installmentno=13) s13 on s13.s13_loanno=da.loanno ";
                lcSql = lcSql + " left outer join (Select loanno s14_loanno, installmentamount s14_installmentamount from tmp_reffkr_daschedule where firmnumber='202' and installmentno=14) s14 on s14.s14_loanno=da.loanno ";
                lcSql = lcSql + " left outer join (Select loanno s15_loanno, installmentamount s15_installmentamount from tmp_reffkr_daschedule where firmnumber='202' and installmentno=15) s15 on s15.s15_loanno=da.loanno ";
                lcSql = lcSql + " left outer join (Select loanno s16_loanno, installmentamount s16_installmentamount from tmp_reffkr_daschedule where firmnumber='202' and installmentno=16) s16 on s16.s16_loanno=da.loanno ";
                lcSql = lcSql + " left outer join (Select loanno s17_loanno, installmentamount s17_installmentamount from tmp_reffkr_daschedule where firmnumber='202' and installmentno=17) s17 on s17.s17_loanno=da.loanno ";
                lcSql = lcSql + " ) on ao1_quoteid=ao_quoteid left outer join ";
                lcSql = lcSql + " (select distinct quoteid instr_quoteid,(case when sfincrispeech>0 then 'Yes' else 'No' end) ao_inflowing  ";
                lcSql = lcSql + " from tmp_reffkr ) on instr_quoteid=ao_quoteid left outer join ";
                lcSql = lcSql + " (select * from (select (case when SUBSTR(FILEPATH,0,3)='OLD' then '' else SUBSTR(FILEPATH,0,3) end) contractnoquote,(case when SUBSTR(FILEPATH,0,3)='OLD' then '' else SUBSTR(FILEPATH,0,3) end) contractnoloan,path_id,filepath from epz_thirpc_contractfile) ctr ";
                lcSql = lcSql + " where path_id=1 and contractnoquote=(case when instr(ctr.filepath, '-RFD')>0 then substr(ctr.filepath,0,12) else ao_quoteid end) ";
                lcSql = lcSql + " ) on path_id=1 and contractnoquote=(case when instr(ao_quoteid, '-RFD')>0 then substr(ao_quoteid,0,12) else ao_quoteid end) order by ao_loanno asc) ";
                lcSql = lcSql + " xtmp where length(nvl(ao_custname,0))<>0 ";  

                #endregion

                Oracle.ManagedDataAccess.Client.OracleDataAdapter loDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loDataadapter.SelectCommand.BindByName = true;
                loDataadapter.SelectCommand.Parameters.AddRange(loParameters.ToArray());
                loLdcommon.moDataadapter = loDataadapter;
                tmpTable = new System.Data.DataTable();
                loLdcommon.moDataadapter.Fill(tmpTable);

                if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();

                lcSql = null;
                loLdcommon.gcErrormessage = " Total number of records loaded " + tmpTable.Rows.Count.ToString();

                return tmpTable;
            }
            catch (Exception ex)
            {
                string lnerr_occured_Row_index = string.Empty;
                if (Regex.IsMatch(ex.StackTrace, "line "))
                {
                    if (Regex.Match(ex.StackTrace, "line ").Index > 0)
                    {
                        lnerr_occured_Row_index = ex.StackTrace.Substring((Regex.Match(ex.StackTrace, "line ").Index + 6));
                    }
                }

                loLdcommon.gcErrormessage = "Error Getting Datas in Function: NegativePladegePoarecobreakup" + ex.Message + Environment.NewLine + "Error Occured Function:" + System.Reflection.MethodBase.GetCurrentMethod().Name + " Error Occured Ln No: " + lnerr_occured_Row_index;
                if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();

                loLdcommon.WriteToErrorLog("DA Register Service Reports ", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);

                return null;
            }
            finally
            {
                if (loLdcommon.moDataadapter != null) loLdcommon.moDataadapter.Dispose(); //Dispose data adapter opened for executing the query
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose(); //Dispose connection
                loLdcommon.gcConn = null;
            }
        }
        #endregion
    }
}
