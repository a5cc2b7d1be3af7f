/*
 * Builds and runs one Oracle query that returns stock register rows for the session firm over a
 * date range, as a DataTable. getStockregister first checks the connection, process bitness and
 * date order. It then turns the session's branch, sub-branch and role settings into access-scope
 * text and adds the caller's filter fragments. The query is two SELECTs with the same column list,
 * one per transaction table, joined by UNION. The shared ldclasslibrary object supplies the
 * connection, firm number and branch id, and it receives the status or error text. Its adapter and
 * connection are disposed and set to null when the call ends, so each call needs a freshly
 * assigned open connection.
 */
using BLL;
using System;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;
using System.Linq;
using Microsoft;
using Ldcommon;


namespace commonregister
{
    public partial class Register : BllDisposable
    {
        /// <summary>
        /// Returns null on every handled failure, with the reason in loLdcommon.gcErrormessage. The
        /// firm, branch, client, scrip, DP code and DP id arguments are not values but SQL text
        /// that follows a column name. For example, a tcBranchfilter of "IN ('B01')" becomes " AND
        /// (TB.wm_cbrnchcd_ca IN ('B01')) ". A tnEntire* flag of 0 lets its matching fragment
        /// apply. tnCorpreason 0 picks the shorter column set and the firm-matched joins; any other
        /// value picks the longer set.
        /// </summary>
        public DataTable getStockregister(string tcFirmfilter, int tnEntireclient, int tnEntireBranch, int tnEntiredp, string tcClientcode, string tcBranchfilter,
                                             string tcDpcode, string tcDpid, string tcPooltransaction, DateTime tdStartdate, DateTime tdEnddate, Ldcommon.ldclasslibrary loLdcommon, int tnCorpreason,
                                           int tnEntirescrip, string tcScripcode)
        {
            // Declared outside the try so the catch block can pass the query text built so far to
            // the error log.
            string lcSqlquery = string.Empty;
            string lcFirmfilter = string.Empty;
            string lcBranchfilter = string.Empty;
            string lcClientfilter = string.Empty;
            string lcDpfilter = string.Empty;
            string lcDpidfilter = string.Empty;
            try
            {
                // A closed connection is rejected before anything else. The finally block still
                // runs, so the connection object is disposed here too.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "System error occured/database server not connected";
                    return null;
                }
                // The bitness check applies only on a 64-bit OS, where a 32-bit process is
                // refused. On a 32-bit OS the check is skipped.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "Application is not running from a 64-bit process";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                // Equal start and end dates pass, which gives a single-day report.
                if (tdEnddate < tdStartdate)
                {
                    loLdcommon.gcErrormessage = "End date shouldn't be less than start date";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                // Both scope strings stay empty, adding no restriction, unless the branch id
                // starts with "B" and is not "B99999". An empty gcBranchid makes Substring throw,
                // which ends in the catch block and a null result.
                string lcBranchsqlfilter = string.Empty;
                string lcSubbranchsqlfilter = string.Empty;
                DataTable loDatatable;

                if (loLdcommon.gcBranchid.Substring(0, 1) == "B")
                {
                    if (loLdcommon.gcBranchid != "B99999")
                    {
                        // With gnSubho 1 the scope comes from the gaSubbranchho list. Otherwise it
                        // falls back to the single branch code.
                        if (loLdcommon.gnSubho == 1)
                        {
                            int i = 1;
                            
                                // Short lists (75 entries or fewer) and individual logins get a
                                // literal IN list. Longer lists use a subquery instead.
                                if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                                {
                                    lcBranchsqlfilter = " AND wm_wsubb_ca IN (";
                                    // A blank entry marks the end of the list. Example:
                                    // {"B01","B02",""} gives 'B01', then ", " because B02 is not
                                    // blank, then 'B02', then ")" and a break on the blank entry.
                                    // The result is " AND wm_wsubb_ca IN ('B01', 'B02')".
                                    for (i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                                    {
                                        lcBranchsqlfilter = lcBranchsqlfilter + "'" + loLdcommon.gaSubbranchho[i] + "'";
                                        if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty)
                                            {
                                                lcBranchsqlfilter = lcBranchsqlfilter + ", ";
                                            }
                                            else
                                            {
                                                lcBranchsqlfilter = lcBranchsqlfilter + ")";
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            lcBranchsqlfilter = lcBranchsqlfilter + ")";
                                        }
                                    }
                                    // Any one of the eight role flags adds an OR group over
                                    // gaSubbranchcode. The else-if chain decides which single
                                    // column is used when several flags are set. The order is
                                    // family, sub-family, dealer, current dealer, cross dealer,
                                    // team leader, then introducer. The final else branch
                                    // (wm_crmnd_ca) is reached only when the relationship flag is
                                    // the one that is set.
                                    if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
                                    {
                                        lcSubbranchsqlfilter = lcSubbranchsqlfilter + " AND (";
                                        // Uses the same end-of-list rule as the branch list but
                                        // joins entries with OR. Example with the dealer flag and
                                        // {"D1","D2"}: " AND ( wm_dlr_ca= 'D1' OR  wm_dlr_ca=
                                        // 'D2')". The last entry closes the group because i+1
                                        // passes the array end.
                                        for (i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                        {
                                            if (loLdcommon.gnFamilyfilter == 1)
                                            {
                                                lcSubbranchsqlfilter = lcSubbranchsqlfilter + " wm_fmly_ca= '" + loLdcommon.gaSubbranchcode[i] + "'";
                                            }
                                            else if (loLdcommon.gnSubFamilyfilter == 1)
                                            {
                                                lcSubbranchsqlfilter = lcSubbranchsqlfilter + " wm_sbfmly_ca= '" + loLdcommon.gaSubbranchcode[i] + "'";
                                            }
                                            else if (loLdcommon.gnDealerfilter == 1)
                                            {
                                                lcSubbranchsqlfilter = lcSubbranchsqlfilter + " wm_dlr_ca= '" + loLdcommon.gaSubbranchcode[i] + "'";
                                            }
                                            else if (loLdcommon.gnCurDealerfilter == 1)
                                            {
                                                lcSubbranchsqlfilter = lcSubbranchsqlfilter + " wm_dlrcurnt_ca= '" + loLdcommon.gaSubbranchcode[i] + "'";
                                            }
                                            else if (loLdcommon.gnCrossdealerfilter == 1)
                                            {
                                                // Cross dealer needs both the original and the
                                                // current dealer column to equal the same code.
                                                lcSubbranchsqlfilter = lcSubbranchsqlfilter + " wm_dlr_ca= '" + loLdcommon.gaSubbranchcode[i] + "' AND wm_dlrcurnt_ca='" + loLdcommon.gaSubbranchcode[i] + "'";
                                            }
                                            else if (loLdcommon.gnTeamleaderfilter == 1)
                                            {
                                                lcSubbranchsqlfilter = lcSubbranchsqlfilter + " wm_tlr_ca= '" + loLdcommon.gaSubbranchcode[i] + "'";
                                            }
                                            else if (loLdcommon.gnIntroducerfilter == 1)
                                            {
                                                lcSubbranchsqlfilter = lcSubbranchsqlfilter + " wm_intrd_ca= '" + loLdcommon.gaSubbranchcode[i] + "'";
                                            }
                                            else
                                            {
                                                lcSubbranchsqlfilter = lcSubbranchsqlfilter + " wm_crmnd_ca= '" + loLdcommon.gaSubbranchcode[i] + "'";
                                            }
                                            // A blank next entry closes the group early and stops
                                            // the loop. The remaining entries are ignored.
                                            if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                            {
                                                if (loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                                {
                                                    lcSubbranchsqlfilter = lcSubbranchsqlfilter + " OR ";
                                                }
                                                else
                                                {
                                                    lcSubbranchsqlfilter = lcSubbranchsqlfilter + ")";
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                lcSubbranchsqlfilter = lcSubbranchsqlfilter + ")";
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // For long lists the allowed branches come from tbbbranch_pk
                                    // rows of the session firm whose wm_crmndby_ca is the user id.
                                    // gaSearchCondition is then appended as it stands.
                                    lcBranchsqlfilter = " AND wm_wsubb_ca IN (";
                                    lcBranchsqlfilter = lcBranchsqlfilter + " SELECT wm_cbrnchcd_ca FROM  tbbbranch_pk WHERE wm_cfirmno_ca='" + loLdcommon.gcFirmnumber + "'  and wm_crmndby_ca in ('" + loLdcommon.gcUserid + "'))";
                                    lcBranchsqlfilter += loLdcommon.gaSearchCondition;
                                }
                            }
                        else
                        {
                            // Without gnSubho the user is limited to the one branch in
                            // gcBranchcode.
                            lcBranchsqlfilter = " AND wm_wsubb_ca='" + loLdcommon.gcBranchcode + "'";
                        }
                    }
                }

                
                // Each caller fragment is wrapped in parentheses and starts with AND, so it can
                // sit directly after the fixed WHERE conditions. Null or empty fragments are
                // skipped.
                if (!string.IsNullOrEmpty(tcFirmfilter))
                {
                    lcFirmfilter = lcFirmfilter + " AND (TB.wm_cfirmno_ca " + tcFirmfilter + ") ";
                }
                if (tnEntireBranch == 0)
                {
                    if (!string.IsNullOrEmpty(tcBranchfilter))
                    {
                        lcBranchfilter = lcBranchfilter + " AND (TB.wm_cbrnchcd_ca " + tcBranchfilter + ") ";
                    }
                }
                if (tnEntireclient == 0)
                {
                    if (!string.IsNullOrEmpty(tcClientcode))
                    {
                        lcClientfilter = lcClientfilter + " AND (TL.wm_ccd_ca " + tcClientcode + ") ";
                    }
                }
                if (tnEntirescrip == 0)
                {
                    if (!string.IsNullOrEmpty(tcScripcode))
                    {
                        // The scrip condition is added to lcClientfilter, so it reaches the query
                        // together with the client condition.
                        lcClientfilter = lcClientfilter + " AND (TC.wm_cscrip_ca " + tcScripcode + ") ";
                    }
                }
                if (tnEntiredp == 0)
                {
                    // Unlike the checks above, this uses Trim(). A null tcDpcode or tcDpid
                    // therefore throws and ends in the catch block.
                    if (tcDpcode.Trim() != string.Empty)
                    {
                        lcDpfilter = lcDpfilter + " and (TL.wm_cdpcode_ca " + tcDpcode + ") ";
                    }
                }
                // The single tnEntiredp flag controls both the DP code and the DP id condition.
                if (tnEntiredp == 0)
                {
                    if (tcDpid.Trim() != string.Empty)
                    {
                        lcDpidfilter = lcDpidfilter + " and (TL.wm_cdpid_ca " + tcDpid + ") ";
                    }
                }
                // Both halves of the UNION must list the same number of columns in the same order
                // with compatible types. Any column added here must be added in the second half
                // too.
                lcSqlquery = "SELECT TA.wm_cfirmno_ca,TA.wm_cbrnchcd_ca,CAST(DECRYPTBRSTR(TD.wm_cname_ca) as varchar2(250)) as wm_cname_ca,";
                lcSqlquery += "TB.wm_cisin_ca,TL.wm_ccd_ca,TC.wm_cscrip_ca,TF.wm_csregmst_ca,";
                // Quantities are rounded to 3 decimals and cast to NUMBER(27,3), so both halves
                // return the same precision.
                lcSqlquery += "CAST(ROUND(TL.wm_nbegbal_nu,3) AS NUMBER(27,3)) AS wm_nbegbal_nu,";
                lcSqlquery += "CAST(ROUND(TL.wm_ncrstk_nu,3) AS NUMBER(27,3)) AS wm_ncrstk_nu,";
                lcSqlquery += "CAST(ROUND(TL.wm_ndbstk_nu,3) AS NUMBER(27,3)) AS wm_ndbstk_nu,";
                lcSqlquery += "CAST(ROUND(TL.wm_ncrstkp_nu,3) AS NUMBER(27,3)) AS wm_ncrstkp_nu,";
                lcSqlquery += "CAST(ROUND(TL.wm_ndbstkp_nu,3) AS NUMBER(27,3)) AS wm_ndbstkp_nu,";
                lcSqlquery += "CAST(ROUND(TL.wm_nendbal_nu,3) AS NUMBER(27,3)) AS wm_nendbal_nu,";
                lcSqlquery += "CAST(ROUND(TL.wm_ncrstkf_nu,3) AS NUMBER(27,3)) AS wm_ncrstkf_nu,";
                lcSqlquery += "CAST(ROUND(TL.wm_ndbstkf_nu,3) AS NUMBER(27,3)) AS wm_ndbstkf_nu,";
                lcSqlquery += "CAST(ROUND(TL.wm_ncrstkin_nu,3) AS NUMBER(27,3)) AS wm_ncrstkin_nu,";
                lcSqlquery += "CAST(ROUND(TL.wm_ndbstkin_nu,3) AS NUMBER(27,3)) AS wm_ndbstkin_nu,";
                lcSqlquery += "CAST(ROUND(TL.wm_ncrstkt_nu,3) AS NUMBER(27,3)) AS wm_ncrstkt_nu,";
                lcSqlquery += "CAST(ROUND(TL.wm_ndbstkt_nu,3) AS NUMBER(27,3)) AS wm_ndbstkt_nu, "; 
                lcSqlquery += "CAST(TL.wm_cdpcode_ca as varchar2(50)) as wm_cdpcode_ca,CAST(TL.wm_cdpid_ca as varchar2(50)) as wm_cdpid_ca,";
                lcSqlquery += "CAST(TL.wm_cpooltran_ca as varchar2(50)) as wm_cpooltran_ca,CAST(ROUND(NVL(TL.wm_nbillqty_nu,0),3) AS NUMBER(27,3)) as wm_nbillqty_nu,"; 
                // tnCorpreason picks the tail of the column list. 0 adds scrip name, closed status
                // and closed date. Any other value adds category, branch, face value and address
                // columns.
                if (tnCorpreason == 0)
                {
                    // The status is 'CLOSE' only when the end balance is below zero, with null
                    // counted as 0. Example: -5 gives CLOSE and keeps wm_dclosed_dt, while 0 or
                    // null gives PENDING with a null date.
                    lcSqlquery += "CAST(TM.wm_cscripname_ca as varchar2(150)) as wm_cscripname_ca,CASE WHEN nvl(TL.wm_nendbal_nu,0)<0 THEN CAST('CLOSE' as varchar2(100)) ELSE CAST('PENDING' as varchar2(100)) END AS wm_cclosedstatus_ca,";
                    lcSqlquery += "CASE WHEN nvl(TL.wm_nendbal_nu,0)<0 THEN TL.wm_dclosed_dt ELSE null END AS wm_dclosed_dt ";
                }
                else
                {
                    lcSqlquery += "TM.wm_cscripcatname_ca,TG.wm_cbranch_ca,TM.wm_cscripname_ca,";
                    lcSqlquery += "CAST(ROUND(TM.wm_nfacevalue_nu,2) AS NUMBER(27,2)) AS wm_nfacevalue_nu,";
                    lcSqlquery += "TP.wm_scripopenqty,TP.wm_scripopenamount,CAST(ROUND(TL.wm_ncrstkr_nu,3) AS NUMBER(27,3)) AS wm_ncrstkr_nu,";
                    lcSqlquery += "CAST(ROUND(TL.wm_ndbstkr_nu,3) AS NUMBER(27,3)) AS wm_ndbstkr_nu,";
                    lcSqlquery += "TQ.wm_pandematdp_ca,TR.wm_padd1m_ca,TR.wm_padd2m_ca,TE.wm_ccity_ca,TE.wm_cpincode_ca ";
                }
                // The first half reads tbsbo_settoccur_trn; the second half reads
                // tbhbofmsettoccur_trn with the same joins.
                lcSqlquery += "FROM tbsbo_settoccur_trn TL ";
                lcSqlquery += " INNER JOIN tbbscrip_mast TC ON TL.wm_cscripid_ca = TC.wm_cscripid_ca and TL.wm_cstatcde_ca = TC.wm_cstatcde_ca";
                lcSqlquery += " INNER JOIN tbbscripcat_mast TM ON TM.wm_cscripcatid_ca = TC.wm_cscripcatid_ca";
                lcSqlquery += " INNER JOIN tbbtrasfragent_mast TF ON TF.wm_ctfagncd_ca = TL.wm_ctfcode_ca and TF.wm_cfirmno_ca = TL.wm_cfirmno_ca ";
                lcSqlquery += " INNER JOIN tbbisin_mast TB ON TL.wm_sisinid_ca = TB.wm_sisinid_ca and ";
                lcSqlquery += "TL.wm_cfirmno_ca = TB.wm_cfirmno_ca and TL.wm_cstatcde_ca = TB.wm_cstatcde_ca";
                // A DP master row must match both the DP id and the tracking date. The row's
                // status code must also be one flagged 'Y' in tbbstatusname_mast.
                lcSqlquery += " INNER JOIN tbbdp_mast TE ON TL.wm_cdpid_ca = TE.wm_cdpid_ca and TL.wm_dusrtrckdt_dt = TE.wm_dusrtrckdt_dt ";
                lcSqlquery += " and TL.wm_cstatcde_ca in(select wm_cstatcde_ca from tbbstatusname_mast WHERE wm_cstatus_ca='Y') ";
                lcSqlquery += " INNER JOIN tbwclient_details TD ON TL.wm_ccd_ca = TD.wm_cclientcode_ca ";
                // The client join is narrower when tnCorpreason is 0, matching on sbriid and firm.
                // Otherwise it matches on the status code.
                if (tnCorpreason == 0)
                {
                    lcSqlquery += " and TL.wm_sbriid_ca = TD.wm_sbriid_ca AND TL.wm_cfirmno_ca = TD.wm_cfirmno_ca ";
                }
                else
                {
                    lcSqlquery += " AND TL.wm_cstatcde_ca=TD.wm_cstatcde_ca ";
                }
                // The branch join also matches the firm only when tnCorpreason is 0.
                if (tnCorpreason == 0)
                {
                    lcSqlquery += " INNER JOIN tbbbranch_pk TG ON TD.wm_cfirmno_ca=TG.wm_cfirmno_ca AND TD.wm_cbranchcd_ca=TG.wm_cbrnchcd_ca ";
                }
                else
                {
                    lcSqlquery += " INNER JOIN tbbbranch_pk TG ON  TD.wm_cbranchcd_ca=TG.wm_cbrnchcd_ca ";
                }
                // TA is the branch tree under gcBranchid, built by CONNECT BY from child
                // wm_cbrnchid_ca to parent code. Oracle applies UNION and MINUS left to right. The
                // non-SYSADM root branches added by the second SELECT are therefore removed again
                // by the MINUS unless their code is gcBranchid. The net set is gcBranchid and its
                // descendants.
                lcSqlquery += " INNER JOIN (";
                lcSqlquery += " SELECT wm_cbrnchcd_ca,wm_cfirmno_ca FROM tbbbranch_pk START WITH wm_cbrnchcd_ca='" + loLdcommon.gcBranchid + "'";
                lcSqlquery += " CONNECT BY PRIOR wm_cbrnchcd_ca= wm_cbrnchid_ca";
                lcSqlquery += " UNION";
                lcSqlquery += " SELECT wm_cbrnchcd_ca,wm_cfirmno_ca FROM tbbbranch_pk WHERE wm_cbrnchid_ca IS NULL AND wm_cstusrid_ca<>'SYSADM'";
                lcSqlquery += " MINUS";
                lcSqlquery += " SELECT wm_cbrnchcd_ca,wm_cfirmno_ca FROM tbbbranch_pk WHERE wm_cbrnchid_ca IS NULL AND wm_cbrnchcd_ca<> '" + loLdcommon.gcBranchid + "'";
                lcSqlquery += " ) TA ON TG.wm_cfirmno_ca=TA.wm_cfirmno_ca AND TG.wm_cbrnchcd_ca=TA.wm_cbrnchcd_ca";
                lcSqlquery += " INNER JOIN tbbfirm_mast TFM ON TA.wm_cfirmno_ca=TFM.wm_cfirmno_ca";
                // BETWEEN includes both end dates. .NET writes the month abbreviation using the
                // current culture, and Oracle reads 'Mon' using the session date language, so the
                // two must agree.
                lcSqlquery += " WHERE TL.wm_dactusdt_dt BETWEEN ";
                lcSqlquery += "to_date('" + tdStartdate.ToString("dd/MMM/yyyy") + "',\'dd/Mon/yyyy\')";
                lcSqlquery += " AND to_date('" + tdEnddate.ToString("dd/MMM/yyyy") + "',\'dd/Mon/yyyy\')";
                // Rows from firms whose wm_cbillethrunsebi_ca is not 'N' are left out.
                lcSqlquery += " AND TFM.wm_cbillethrunsebi_ca = 'N'";
                // The fragments are appended in a fixed order. Each one starts with AND, so their
                // order does not change the result.
                lcSqlquery += lcFirmfilter + lcBranchfilter + lcClientfilter + lcDpfilter + lcDpidfilter + lcBranchsqlfilter + lcSubbranchsqlfilter;
                // Whatever the caller's firm fragment says, rows are always limited to the session
                // firm number.
                lcSqlquery += " AND TL.wm_cfirmno_ca = '" + loLdcommon.gcFirmnumber + "'";
                // UNION, not UNION ALL, so identical rows within or across the two halves appear
                // only once.
                lcSqlquery += " UNION";
                lcSqlquery += " SELECT TA.wm_cfirmno_ca,TA.wm_cbrnchcd_ca,CAST(DECRYPTBRSTR(TD.wm_cname_ca) as varchar2(250)) as wm_cname_ca,";
                lcSqlquery += "TB.wm_cisin_ca,TL.wm_ccd_ca,TC.wm_cscrip_ca,TF.wm_csregmst_ca,";
                lcSqlquery += "CAST(ROUND(TL.wm_nbegbal_nu,3) AS NUMBER(27,3)) AS wm_nbegbal_nu,";
                lcSqlquery += "CAST(ROUND(TL.wm_ncrstk_nu,3) AS NUMBER(27,3)) AS wm_ncrstk_nu,";
                lcSqlquery += "CAST(ROUND(TL.wm_ndbstk_nu,3) AS NUMBER(27,3)) AS wm_ndbstk_nu,";
                lcSqlquery += "CAST(ROUND(TL.wm_ncrstkp_nu,3) AS NUMBER(27,3)) AS wm_ncrstkp_nu,";
                lcSqlquery += "CAST(ROUND(TL.wm_ndbstkp_nu,3) AS NUMBER(27,3)) AS wm_ndbstkp_nu,";
                lcSqlquery += "CAST(ROUND(TL.wm_nendbal_nu,3) AS NUMBER(27,3)) AS wm_nendbal_nu,";
                lcSqlquery += "CAST(ROUND(TL.wm_ncrstkf_nu,3) AS NUMBER(27,3)) AS wm_ncrstkf_nu,";
                lcSqlquery += "CAST(ROUND(TL.wm_ndbstkf_nu,3) AS NUMBER(27,3)) AS wm_ndbstkf_nu,";
                lcSqlquery += "CAST(ROUND(TL.wm_ncrstkin_nu,3) AS NUMBER(27,3)) AS wm_ncrstkin_nu,";
                lcSqlquery += "CAST(ROUND(TL.wm_ndbstkin_nu,3) AS NUMBER(27,3)) AS wm_ndbstkin_nu,";

                lcSqlquery += "CAST(ROUND(TL.wm_ncrstkt_nu,3) AS NUMBER(27,3)) AS wm_ncrstkt_nu,";
                lcSqlquery += "CAST(ROUND(TL.wm_ndbstkt_nu,3) AS NUMBER(27,3)) AS wm_ndbstkt_nu, ";
                lcSqlquery += "CAST(TL.wm_cdpcode_ca as varchar2(50)) as wm_cdpcode_ca,CAST(TL.wm_cdpid_ca as varchar2(50)) as wm_cdpid_ca,";
                lcSqlquery += "CAST(TL.wm_cpooltran_ca as varchar2(50)) as wm_cpooltran_ca,CAST(ROUND(NVL(TL.wm_nbillqty_nu,0),3) AS NUMBER(27,3)) as wm_nbillqty_nu,";
                // This branch must produce the same columns as the first half's matching branch
                // for the UNION to be valid.
                if (tnCorpreason == 0)
                {
                    lcSqlquery += "TM.wm_cscripname_ca,CASE WHEN nvl(TL.wm_nendbal_nu,0)<0 THEN CAST('CLOSE' as varchar2(100)) ELSE CAST('PENDING' as varchar2(100)) END AS wm_cclosedstatus_ca,";
                    lcSqlquery += "CASE WHEN nvl(TL.wm_nendbal_nu,0)<0 THEN TL.wm_dclosed_dt ELSE null END AS wm_dclosed_dt ";
                }
                else
                {
                    lcSqlquery += "TM.wm_cscripcatname_ca,TG.wm_cbranch_ca,TM.wm_cscripname_ca,";
                    lcSqlquery += "CAST(ROUND(TM.wm_nfacevalue_nu,2) AS NUMBER(27,2)) AS wm_nfacevalue_nu,";
                    lcSqlquery += "TP.wm_scripopenqty,TP.wm_scripopenamount,CAST(ROUND(TL.wm_ncrstkr_nu,3) AS NUMBER(27,3)) AS wm_ncrstkr_nu,";
                    lcSqlquery += "CAST(ROUND(TL.wm_ndbstkr_nu,3) AS NUMBER(27,3)) AS wm_ndbstkr_nu,";
                    lcSqlquery += "TQ.wm_pandematdp_ca,TR.wm_padd1m_ca,TR.wm_padd2m_ca,TE.wm_ccity_ca,TE.wm_cpincode_ca ";
                }
                // This second transaction table is filtered by exactly the same fragments and date
                // range as the first.
                lcSqlquery += "FROM tbhbofmsettoccur_trn TL ";
                lcSqlquery += " INNER JOIN tbbscrip_mast TC ON TL.wm_cscripid_ca = TC.wm_cscripid_ca and TL.wm_cstatcde_ca = TC.wm_cstatcde_ca";
                lcSqlquery += " INNER JOIN tbbscripcat_mast TM ON TM.wm_cscripcatid_ca = TC.wm_cscripcatid_ca";
                lcSqlquery += " INNER JOIN tbbtrasfragent_mast TF ON TF.wm_ctfagncd_ca = TL.wm_ctfcode_ca and TF.wm_cfirmno_ca = TL.wm_cfirmno_ca ";
                lcSqlquery += " INNER JOIN tbbisin_mast TB ON TL.wm_sisinid_ca = TB.wm_sisinid_ca and ";
                lcSqlquery += "TL.wm_cfirmno_ca = TB.wm_cfirmno_ca and TL.wm_cstatcde_ca = TB.wm_cstatcde_ca";
                lcSqlquery += " INNER JOIN tbbdp_mast TE ON TL.wm_cdpid_ca = TE.wm_cdpid_ca and TL.wm_dusrtrckdt_dt = TE.wm_dusrtrckdt_dt ";
                lcSqlquery += " and TL.wm_cstatcde_ca in(select wm_cstatcde_ca from tbbstatusname_mast WHERE wm_cstatus_ca='Y') ";
                lcSqlquery += " INNER JOIN tbwclient_details TD ON TL.wm_ccd_ca = TD.wm_cclientcode_ca ";
                if (tnCorpreason == 0)
                {
                    lcSqlquery += " and TL.wm_sbriid_ca = TD.wm_sbriid_ca AND TL.wm_cfirmno_ca = TD.wm_cfirmno_ca ";
                }
                else
                {
                    lcSqlquery += " AND TL.wm_cstatcde_ca=TD.wm_cstatcde_ca ";
                }
                if (tnCorpreason == 0)
                {
                    lcSqlquery += " INNER JOIN tbbbranch_pk TG ON TD.wm_cfirmno_ca=TG.wm_cfirmno_ca AND TD.wm_cbranchcd_ca=TG.wm_cbrnchcd_ca ";
                }
                else
                {
                    lcSqlquery += " INNER JOIN tbbbranch_pk TG ON  TD.wm_cbranchcd_ca=TG.wm_cbrnchcd_ca ";
                }
                lcSqlquery += " INNER JOIN (";
                lcSqlquery += " SELECT wm_cbrnchcd_ca,wm_cfirmno_ca FROM tbbbranch_pk START WITH wm_cbrnchcd_ca='" + loLdcommon.gcBranchid + "'";
                lcSqlquery += " CONNECT BY PRIOR wm_cbrnchcd_ca= wm_cbrnchid_ca";
                lcSqlquery += " UNION";
                lcSqlquery += " SELECT wm_cbrnchcd_ca,wm_cfirmno_ca FROM tbbbranch_pk WHERE wm_cbrnchid_ca IS NULL AND wm_cstusrid_ca<>'SYSADM'";
                lcSqlquery += " MINUS";
                lcSqlquery += " SELECT wm_cbrnchcd_ca,wm_cfirmno_ca FROM tbbbranch_pk WHERE wm_cbrnchid_ca IS NULL AND wm_cbrnchcd_ca<>'" + loLdcommon.gcBranchid + "'";
                lcSqlquery += " ) TA ON TG.wm_cfirmno_ca=TA.wm_cfirmno_ca AND TG.wm_cbrnchcd_ca=TA.wm_cbrnchcd_ca";
                lcSqlquery += " INNER JOIN tbbfirm_mast TFM ON TA.wm_cfirmno_ca=TFM.wm_cfirmno_ca";
                lcSqlquery += " WHERE TL.wm_dactusdt_dt BETWEEN ";
                lcSqlquery += "to_date('" + tdStartdate.ToString("dd/MMM/yyyy") + "',\'dd/Mon/yyyy\')";
                lcSqlquery += " AND to_date('" + tdEnddate.ToString("dd/MMM/yyyy") + "',\'dd/Mon/yyyy\')";
                lcSqlquery += " AND TFM.wm_cbillethrunsebi_ca = 'N'";
                lcSqlquery += lcFirmfilter + lcBranchfilter + lcClientfilter + lcDpfilter + lcDpidfilter + lcBranchsqlfilter + lcSubbranchsqlfilter;
                lcSqlquery += " AND TL.wm_cfirmno_ca = '" + loLdcommon.gcFirmnumber + "'";
                // The adapter is kept on the shared object so the finally block can dispose it.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlquery, loLdcommon.gcConn);
                loDatatable = new DataTable();
                // The connection is already open at this point, so Fill uses it as it is. It is
                // closed explicitly just below.
                loLdcommon.moDataadapter.Fill(loDatatable);
                loDatatable.TableName = "Table";
                // On success gcErrormessage carries the row count rather than an error.
                loLdcommon.gcErrormessage = "FillRecords() : End filling DataRecord(s) into moDatatable.Rows.Count = " + loDatatable.Rows.Count.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                lcSqlquery = null;
                // DefaultView.ToTable returns a new table built from the view. No sort or row
                // filter is set, so it holds the same rows.
                return loDatatable.DefaultView.ToTable();
            }
            catch (Exception ex)
            {
                string lcLineNumber = string.Empty;
                if (Regex.IsMatch(ex.StackTrace, @":line (\d+)$"))
                {
                    if (Regex.Match(ex.StackTrace, @":line (\d+)$").Index > 0)
                    {
                        lcLineNumber = ex.StackTrace.Substring(ex.StackTrace.IndexOf(":line", 0) + 6);
                    }
                }
                // The logged message joins the exception text with this method's name and the
                // extracted line number.
                loLdcommon.gcErrormessage = "Error occurred: " + ex.Message + System.Environment.NewLine + "Error in " + MethodBase.GetCurrentMethod().Name + ":line " + lcLineNumber;
                // The query text logged here is whatever had been built when the exception
                // happened, which may be empty or partial.
                loLdcommon.WriteToErrorLog("14-STOCK-REPORT", ex.StackTrace, loLdcommon.gcErrormessage, tcFirmfilter, "DP", lcSqlquery);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
                // This runs after every return above, including the early validation returns. The
                // caller's connection object is always disposed and set to null, so it must be
                // replaced before the next call.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
