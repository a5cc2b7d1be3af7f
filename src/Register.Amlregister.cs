/*
 * Runs one large Oracle query that returns a report of firm records as a DataTable. It uses the
 * connection and the user and branch settings held on the shared ldclasslibrary object.
 * getAmlregister first checks that the connection is open and the process is 64-bit. It then
 * builds branch restriction fragments from the caller's branch and sub-branch settings, and turns
 * the pipe-separated branch, region and zone filters into named bind parameters through
 * BindInList. The query text is put together by concatenation, the parameters are attached to an
 * OracleDataAdapter, and the table is filled. On every exit, early returns included, the adapter
 * and connection on the shared object are disposed and set to null, and the outcome is reported
 * through gcErrormessage.
 */
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using Ldcommon;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Globalization;

namespace commonregister
{
    public partial class Register : BLL.BllDisposable
    {
        /// <summary>
        /// Returns the filled table, or null after writing the reason into
        /// loLdcommon.gcErrormessage. Each tnEntire flag set to 0 applies the matching
        /// pipe-separated filter string, and any other value ignores it.
        /// </summary>
        public DataTable getAmlregister(int tnAngleselection, DateTime tdTodaydate, ldclasslibrary loLdcommon, int tnEntirebranch, string tcBranchfilter, int tnEntireregion, string tcRegionfilter, int tnEntirezone, string tcZonefilter)
        {
            // Declared outside the try so the catch block can pass whatever query text has been
            // built so far to the error log.
            string lcSql = String.Empty;
            try
            {
                // This early return still runs the finally block, so gcConn is disposed and nulled
                // even though it was never used.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Database connection is not open.";
                    return null;
                }

                // The bitness check only applies on a 64-bit operating system. On a 32-bit system
                // the method goes on regardless of process bitness.
                if (Environment.Is64BitOperatingSystem) { if (!Environment.Is64BitProcess) { loLdcommon.gcErrormessage = "This tool requires application runs in 64bit mode."; if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); } return null; } }

                // Three fragments of the same restriction, written against the branch, subbranch
                // and FIRMM/FIRMD aliases. Only lcBranchWhere is appended to the query, at the
                // Branch join.
                string lcBranchWhere = "";
                string lcBranchJoin = "";
                string lcCondition = "";

                // Branch restriction is built only for branch ids starting with "2" other than
                // 200900999. For every other id the fragments stay empty, and the Branch join gets
                // no extra condition.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "2")
                {
                    if (loLdcommon.gcBranchid != "200900999")
                    {
                        if (loLdcommon.gnSubho == 1)
                        {
                            int lnRepeat = 1;
                            // Lists of up to 75 sub-branches, or an individual login, are written
                            // out as an explicit OR chain. Longer lists switch to an EXISTS lookup
                            // against the subbranch table, keyed by firm number and user id.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                lcBranchWhere = "("; lcBranchJoin = "("; lcCondition = "(";

                                // The first blank entry ends the chain. For {"A","B",""} the
                                // result is "( (branch.branchcode='A') or
                                // (branch.branchcode='B'))": "or" is added after A because B is
                                // non-blank, and the loop breaks after B because the next entry is
                                // blank.
                                for (lnRepeat = 0; lnRepeat <= loLdcommon.gaSubbranchho.Length - 1; lnRepeat++)
                                {
                                    lcBranchWhere += " (branch.branchcode='" + loLdcommon.gaSubbranchho[lnRepeat] + "')";
                                    lcBranchJoin += " (subbranch.branchcode='" + loLdcommon.gaSubbranchho[lnRepeat] + "')";
                                    lcCondition += " (FIRMM.BRANCH='" + loLdcommon.gaSubbranchho[lnRepeat] + "')";
                                    // Checks that the next index exists before reading it, so the
                                    // last element never reads past the array.
                                    if (lnRepeat + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[lnRepeat + 1].Trim() != String.Empty)
                                        {
                                            lcBranchWhere = lcBranchWhere + " or";
                                            lcBranchJoin = lcBranchJoin + " or";
                                            lcCondition = lcCondition + " or";
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }
                                lcBranchWhere = lcBranchWhere + ")";
                                lcBranchJoin = lcBranchJoin + ")";
                                lcCondition = lcCondition + ")";

                                String lcFamily = "";

                                // The column is chosen by the first flag set, in the else-if order
                                // below. The final else (firmdp.browntpbr) is reached when only
                                // the relationship flag is 1.
                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
                                {
                                    lcFamily += " (";
                                    for (lnRepeat = 0; lnRepeat <= loLdcommon.gaSubbranchcode.Length - 1; lnRepeat++)
                                    {
                                        if (loLdcommon.gnFamilyfilter == 1) { lcFamily = lcFamily + " (F.FIRMBRANCH='" + loLdcommon.gaSubbranchcode[lnRepeat] + "') or"; }
                                        else if (loLdcommon.gnSubFamilyfilter == 1) { lcFamily = lcFamily + " (FIRMD.branch='" + loLdcommon.gaSubbranchcode[lnRepeat] + "') or"; }
                                        else if (loLdcommon.gnDealerfilter == 1) { lcFamily = lcFamily + " (FIRMD.revdealerbr='" + loLdcommon.gaSubbranchcode[lnRepeat] + "') or"; }
                                        else if (loLdcommon.gnCurDealerfilter == 1) { lcFamily = lcFamily + " (FIRMD.curdealerbr='" + loLdcommon.gaSubbranchcode[lnRepeat] + "') or"; }
                                        else if (loLdcommon.gnCrossdealerfilter == 1) { lcFamily = lcFamily + " (FIRMD.revdealerbr='" + loLdcommon.gaSubbranchcode[lnRepeat] + "' or FIRMD.branch='" + loLdcommon.gaSubbranchcode[lnRepeat] + "') or"; }
                                        else if (loLdcommon.gnTeamleaderfilter == 1) { lcFamily = lcFamily + " (FIRMD.teamleaderbr='" + loLdcommon.gaSubbranchcode[lnRepeat] + "') or"; }
                                        else if (loLdcommon.gnIntroducerfilter == 1) { lcFamily = lcFamily + " (FIRMD.introducerbr='" + loLdcommon.gaSubbranchcode[lnRepeat] + "') or"; }
                                        else { lcFamily = lcFamily + " (firmdp.browntpbr='" + loLdcommon.gaSubbranchcode[lnRepeat] + "') or"; }
                                        if (lnRepeat + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[lnRepeat + 1].Trim() != String.Empty)
                                            {
                                                lcFamily = lcFamily + " or";
                                            }
                                            else
                                            {
                                                lcFamily = lcFamily + ")";
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                lcBranchWhere = "(";
                                // Restricts branches to those linked in the subbranch table to
                                // this firm number and user id, instead of listing each code.
                                lcBranchWhere = lcBranchWhere + " exists(select branchcode from subbranch where subbranch.branchcode = branch.branchcode and subbranch.subbrcode='" + loLdcommon.gcFirmnumber + "' and subbranch.userid='" + loLdcommon.gcUserid + "'))";
                                lcBranchWhere = lcBranchWhere + " and branch.branchcode=branch.branchcode";

                                lcBranchJoin = "(";
                                lcBranchJoin = lcBranchJoin + " exists(select branchcode from subbranch where subbranch.branchcode = subbranch.branchcode and subbranch.subbrcode='" + loLdcommon.gcFirmnumber + "' and subbranch.userid='" + loLdcommon.gcUserid + "'))";
                                lcBranchJoin = lcBranchJoin + " and subbranch.branchcode=subbranch.branchcode";

                                lcCondition = "(";
                                lcCondition = lcCondition + " exists(select branchcode from subbranch where subbranch.branchcode = firmm.branch and subbranch.subbrcode='" + loLdcommon.gcFirmnumber + "' and subbranch.userid='" + loLdcommon.gcUserid + "'))";
                                lcCondition = lcCondition + " and firmm.branch=firmm.branch";
                            }
                        }
                        else
                        {
                            // A user who is not a sub-head-office user is restricted to the single
                            // branch in gcBranchcode.
                            lcBranchWhere = " branch.branchcode='" + loLdcommon.gcBranchcode + "' ";
                            lcBranchJoin = " subbranch.branchcode='" + loLdcommon.gcBranchcode + "' ";
                            lcCondition = " FIRMD.BRANCH='" + loLdcommon.gcBranchcode + "' ";
                        }
                    }
                }


                //FilterZoneRegion
                List<OracleParameter> laFilterParams = new List<OracleParameter>();
                // All three filters share laFilterParams, so their placeholder numbers run on from
                // one another. For example, branch "'A'|'B'" then region "'R'" give :fb0, :fb1 and
                // :fr2.
                String lcFilterBranch = String.Empty;
                if (tnEntirebranch == 0)
                {
                    // The IN list holds only bind placeholders. The filter values travel as
                    // OracleParameter objects, not as query text.
                    lcFilterBranch = " and branch.branchcode in ( " + BindInList(tcBranchfilter, "fb", laFilterParams) + ")";
                }

                String lcFilterRegion = String.Empty;
                if (tnEntireregion == 0)
                {
                    lcFilterRegion = " and branch.regcode in ( " + BindInList(tcRegionfilter, "fr", laFilterParams) + ")";
                }

                String lcFilterZone = String.Empty;
                if (tnEntirezone == 0)
                {
                    lcFilterZone = " and branch.zonecode in ( " + BindInList(tcZonefilter, "fz", laFilterParams) + ")";
                }

                lcSql = string.Empty;
                // Everything from here builds the select list. Aliases such as x, fOt, f1, firmd2,
                // intro and fin_pteb2u are defined by the joins further down.
                lcSql += "Select sk1,C.CHEQUE,AMSSKEYC,''||'D-' sk5,x.SK,x.sk14, FIRMD2.newic ";
                lcSql += ",f1.FIRMNAME,f1.MASTER,fOt.ASSETTYPE,fOt.ASSETNO,fOt.ORDERACCDATE ";
                // When FIRMMP status is 3, the result is 26 if f1.CANCEL is before sysdate (sign
                // -1). Otherwise it is firmd.statusact, which is also what a null CANCEL gives.
                // Any other FIRMMP status is returned unchanged.
                lcSql += ",decode(firmmp.statusact,3,decode(sign(f1.CANCEL-sysdate),-1,26,firmd.statusact),firmmp.statusact) statusact";
                lcSql += ",logActivation.decision appdecision,x.clearatob,x.clearatoba,x.atob,x.statusact statusactivation,x.RECYCLECOUNT,C.ISCLEAR";
                if (tdTodaydate != null)
                {
                    // The date is formatted with the invariant culture so the month abbreviation
                    // is in English whatever the server locale. groupcode2 is filled only for
                    // packages that expired before that date.
                    lcSql += ",case when firmd.packageexpirydate<'" + tdTodaydate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "' THEN NVL(BMGROUPNEW,'OTHERS') ELSE null end groupcode2 ";
                }
                lcSql += ",bmg.bmgroup groupcode";
                lcSql += ",bmg.bmgroup groupbranch";

                lcSql += ",X.LASTSUBACTDATE";
                lcSql += ",intro.INTRODUCERBR,intro.INTRODUCER";
                lcSql += ",X.COUNT1";
                // WIC_CHEQUE comes from the W2 join below, which lists a firm's cheques whose
                // description matches the same pattern.
                lcSql += ",CASE WHEN WIC_CHEQUE LIKE '%DCG-003%' THEN 'Check' ELSE NULL END AS CHEQUE2";
                lcSql += ",X.newDate";
                // Codes '01' and '96' map to 'PROBA-noFA'. Any other value, null included, falls
                // through both DECODEs to 'PROBA-FA'.
                lcSql += ",Decode(proba_cd,'01','PROBA-noFA',Decode(proba_cd,'96','PROBA-noFA','PROBA-FA')) as introducingsource";
                lcSql += ",firmm.bmid";
                lcSql += ",null as bmname";
                if (tdTodaydate != null)
                {
                    // Marks a row 'AtoBPending' only when clearatob is empty and newDate is on or
                    // after the given date.
                    lcSql += ",case when x.clearatob is null and x.newDate >= '" + tdTodaydate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "' THEN 'AtoBPending' ELSE null end groupcode3 ";
                }
                lcSql += ",case when x.clearatoba is null then '' when x.clearatoba = '' then '' else 'Y' end as ATOBA";
                lcSql += ",case when x.clearatob is null then '' when x.clearatob = '' then '' when x.clearatob is not null and x.clearatob < '1 Jan 2019' then '' else 'Y' end as ATOB";
                lcSql += ",x.approvedbill";
                // cr_mode '1' and '2' get labels, and any other value, null included, becomes
                // 'UnknownCrMode'.
                lcSql += ",DECODE(x.cr_mode, '1', 'Amsline', '2', 'PapperForm', 'UnknownCrMode') cr_mode";
                lcSql += ",x.clearpnp, x.clearpnpreject";
                lcSql += ",firmd2.newic, firmd2.addrzipc";

                lcSql += ",intro.FIRMTEAM";

                lcSql += ",DECODE(fin_pteb2u.pteb2u,'true','B2u','false','b1u','') as b2u";

                lcSql += " from ";
                lcSql += "( ";
                // The base row set x comes from ams, restricted to amsdesc 0 and SEQNUM 100. Every
                // other table is joined onto these rows.
                lcSql += " Select ams.privateno sk1,AMSDESC,SEQNUM,AMSKEY1,AMSKEY2,AMSKEY3,AMSKEY4,AMSKEY5,AMSKEY6,AMSKEY7,AMSKEY8,AMSKEY9,AMSKEY10,AMSSKEYC,SK,sk14,clearatob,clearatoba,atob,statusact,RECYCLECOUNT,LASTSUBACTDATE,COUNT1,newDate,approvedbill,cr_mode,clearpnp,clearpnpreject,col_size ";
                lcSql += " from ams where amsdesc=0 and SEQNUM=100";
                lcSql += " )x LEFT JOIN ";
                lcSql += "(SELECT ASSETTYPE,ASSETNO,ORDERACCDATE,FIRMNUMBER,MASTER FROM FIRMOTHER ";
                lcSql += " WHERE ORDERACCDATE IS NOT NULL ) ";
                // Since every x row has SEQNUM 100, this CASE takes its first branch and joins on
                // sk1 directly. The same holds for the firmd join below.
                lcSql += " fOt ON fOt.Firmnumber = case when seqnum=100 then sk1 else SUBSTR(x.sk1,0,9) end ";

                lcSql += " LEFT JOIN  firmother f1 ON f1.firmnumber = x.sk1";
                lcSql += " LEFT JOIN FIRMOTHER3 FOT3 ON FOT3.firmnumber = x.sk1";

                lcSql += " JOIN firmd ON firmd.firmnumber = case when seqnum=100 then sk1 else Substr(x.sk1,0,9) end";
                lcSql += " left join FIRMD FIRMD2 on FIRMD2.FIRMNUMBER=fOt.MASTER";
                // Inner join, so firms whose FIRMD branch has no Branch row are dropped. This is
                // also where the branch restriction built above is applied.
                lcSql += " JOIN Branch On Firmd.Branch=Branch.Branchcode" + (lcBranchWhere != "" ? " and " + lcBranchWhere : "");
                lcSql += " left JOIN firmm ON firmm.branchcode = " ;
                // For the four listed branch codes, firmm is matched on firmd.branch. For all
                // others it is matched on the first nine characters of sk1, since Oracle treats
                // SUBSTR position 0 as 1.
                lcSql += " case when firmd.branch in ('800689301','320913503','330913501','650913501') then firmd.branch else Substr(x.sk1,0,9) end";

                lcSql += " left join regions r on branch.regcode = r.regcode";
                lcSql += " left join zones z on branch.zonecode = z.zonecode";
                // Inner join: rows whose branch bmid has no bmgroup entry are excluded from the
                // result.
                lcSql += " inner join bmgroup bmg on bmg.bmid = BRANCH.bmid";


                lcSql += " left join  CHEQUE C on C.FIRMNUMBER=x.sk1 and C.CANCEL is null";
                // LISTAGG used as an analytic function repeats the aggregated list on every cheque
                // row of a firm. DISTINCT collapses these to one row per firm, so the join does
                // not multiply x rows.
                lcSql += " LEFT JOIN (SELECT distinct firmnumber, LISTAGG(cheqno, ', ') WITHIN GROUP(ORDER BY cheqno) OVER(PARTITION BY firmnumber) AS WIC_CHEQUE";
                // A cheque counts when its debit was never cancelled, or was cancelled on or after
                // the given date.
                lcSql += " FROM gtee_cheque where description like '%DCG-003%' and cancel is null AND (canceldebit is null or canceldebit  >= '" + tdTodaydate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "')) W2";
                lcSql += " ON W2.firmnumber = x.sk1";
                lcSql += " left join FIRMMP On FIRMMP.FIRMNUMBER=x.sk1";
                lcSql += " left join STATUSACTIVATION statusd ON firmd.statusact = statusd.statusact";
                lcSql += " left join STATUSACTIVATION statusdmp ON firmmp.statusact = statusdmp.statusact";
                // Matches only when amskey3 resolves to null (the value 'ALL') and amskey2,
                // left-padded with zeros to col_size, equals VARIABLE. For example, amskey2 42
                // with col_size 5 matches VARIABLE '00042'.
                lcSql += " left JOIN SALEREGNBLDOWNER ON decode(seqnum,300,'SBCC',decode(x.amskey3,'ALL',null, lpad(TO_CHAR(x.amskey3),X.col_size, '0'))) is null";
                lcSql += " and decode(seqnum,300,'SBCC',decode(x.amskey2,'ALL',null, lpad(TO_CHAR(x.amskey2),X.col_size, '0')))";
                lcSql += " = SALEREGNBLDOWNER.VARIABLE";
                lcSql += " LEFT JOIN (SELECT CODE, DECISION, WHENAPPROVED FROM ODSENT ODSENT WHERE ODSENT.BC IS NULL AND ODSENT.STTLC_LTR_DELIVERED IS NULL)logActivation ON decode(seqnum,100,'',substr(amsdesc,0,9)) = logActivation.CODE";

                lcSql += " LEFT JOIN (SELECT FIRMNUMBER FROM FIRMOTHER WHERE ORDERACCDATE IS NOT NULL AND CANCEL IS NULL) newDate on newDate.firmnumber = x.sk1";

                //Introducing agency
                lcSql += " LEFT JOIN ";
                // The intro subquery produces one row per FINPROD code that has an accepted
                // EVALSCORE entry, with its team, introducer branch and introducer. It is joined
                // back on the first nine characters of AMSDESC.
                lcSql += " (";
                lcSql += " SELECT FINPROD.CODE AS FIRMNUMBER, FINPROD.USERCODE AS COLLATERALTYPE,";
                lcSql += " FINPROD.TEAM AS FIRMTEAM";

                lcSql += " ,logActivation.INTRODUCERBR AS INTRODUCERBR,";
                lcSql += " logActivation.UNDERBR  AS INTRODUCER";

                lcSql += " , 'Proba' || logActivation.UNDERBR AS  proba_cd" ;
                lcSql += " , (select t.Institution from traceintroducer t where t.tncode = '01' and t.effectivedate <= logActivation.WHENINSERTED and logActivation.WHENINSERTED < t.expirydate and logActivation.UNDERBR = t.underbr) as namecurdealer1";

                lcSql += " ,CASE";
                // 'PROBA-FA' needs a non-blank feedback reference and an UNDERBR that starts with
                // 96, or one that starts with 01 together with one of the three listed institution
                // names. Other referenced rows go to 'Other-FA', and rows without a reference go
                // to 'PROBA'.
                lcSql += " WHEN(EVALFEEDBACK.YOURREF <> ' ' and EVALFEEDBACK.YOURREF is not null) and (logActivation.UNDERBR like '96%' or (logActivation.UNDERBR like '01%' and Instt.name in ('PPD Daerah Sumber','Kajimatlaki Prod','Jabatan Pendidikan Negeri')))  Then 'PROBA-FA'";
                lcSql += " WHEN(EVALFEEDBACK.YOURREF <> ' ' and EVALFEEDBACK.YOURREF is not null) and (logActivation.UNDERBR not like '96%' or (logActivation.UNDERBR not like '01%' and Instt.name not in ('PPD Daerah Sumber','Kajimatlaki Prod','Jabatan Pendidikan Negeri')))  Then 'Other-FA'";
                lcSql += " ELSE 'PROBA'";
                lcSql += " END INTRODUCINGSOURCE";
                lcSql += " FROM FINPROD FINPROD";
                lcSql += " INNER JOIN" ;
                lcSql += " (SELECT CODE, INITEV FROM ODSENT WHERE DESCRIP='EVALSCORE' AND DECISION='A' AND BC IS NULL";
                lcSql += " AND STTLC_LTR_DELIVERED IS NULL) ODSENT";
                lcSql += " ON FINPROD.CODE = ODSENT.CODE LEFT JOIN INSTT ON ODSENT.INITEV=INSTT.INSTTCODE";
                lcSql += " LEFT JOIN" ;
                lcSql += " (SELECT FIRMNUMBER, FIRSTAPP FROM CREDITNOTE WHERE CANCEL IS NULL) CREDITNOTE";
                lcSql += " ON FINPROD.CODE = CREDITNOTE.FIRMNUMBER";
                lcSql += " LEFT JOIN" ;
                lcSql += " (SELECT FIRMNUMBER, YOURREF, WHENINSERTED FROM EVALFEEDBACK WHERE APPLYURID IS NOT NULL AND CANCEL IS NULL)" ;
                lcSql += " EVALFEEDBACK ON FINPROD.CODE = EVALFEEDBACK.FIRMNUMBER";
                // Feedback is matched only when it was inserted on the same calendar day as
                // INITEV, because both sides are truncated to the day.
                lcSql +=" and TRUNC(EVALFEEDBACK.WHENINSERTED) = TRUNC(ODSENT.INITEV) ";
                lcSql +=" left join"  ;
                lcSql +=" (select logActivation.underbr as camuserid, logActivation.code as ocode, logActivation.decision as odecision, logActivation.whenapproved as whenapproved, logActivation.whendecided as whendecided, logActivation.whenadded as whenadded, logActivation.whennexteval as whennexteval, logActivation.URID as URID, logActivation.MUEBILL as MUEBILL";
                lcSql +=",uh.INTRODUCERBR, logActivation.underbr, uh.COUNTRY, logActivation.WHENINSERTED ";
                lcSql +=" from ODSENT logActivation left join UNDERWRITERH uh ON logActivation.underbr = uh.firmnumber";
                lcSql +=" where logActivation.descrip = 'ACTIVATION'";
                lcSql +=" and logActivation.bc is null and logActivation.sttlc_ltr_delivered is null";
                // Comparing yyyymmdd strings orders the same way as comparing dates, so this keeps
                // activations inserted on or after the given day.
                lcSql +=" and to_char(logActivation.WHENINSERTED,'yyyymmdd') >= '20190901'";

                lcSql +=" ) logActivation on logActivation.ocode = FINPROD.CODE) intro on intro.FIRMNUMBER = substr(AMSDESC,0,9)"

                    + " left join FINPRODFACILITEM FINPRODFACILITEM on FINPRODFACILITEM.CODE=x.sk1"

                    + " LEFT JOIN FINPRODFACILITEM DRP1 ON FINPRODFACILITEM.CODE=DRP1.CODE AND DRP1.VARIABLE='1-14'"
                    + " LEFT JOIN documentalert1 da ON da.firmnumber = x.sk1"
                    + " left join FINPRODCOLL1 FINPRODCOLL1 on FINPRODCOLL1.firmnumber=x.sk1"
                    + " left join FINPRODFACIL FINPRODFACIL on FINPRODFACIL.CODE=x.sk1 and (FINPRODFACIL.inspeccode in ('992','970') or FINPRODFACIL.commonfacilitytype in ('2320','2121') or FINPRODFACIL.generalfacilitytype in ('2320','2121')) and FINPRODFACIL.definuse=1 and FINPRODFACIL.userchar5 is not null and FINPRODFACIL.userchar5 not like '00000000%' ";
                // Inner join: firms with no FIRMD row keyed directly by sk1 are removed, even if
                // the earlier firmd join matched.
                lcSql = lcSql + " inner JOIN FIRMD FIRMD3 ON FIRMD3.FIRMNUMBER=x.sk1"

                    + " left join FINPRODCLOSEDT fclosedt on fclosedt.firmnumber=x.sk1"

                    + " left join "
                    + " ( "
                    + " select CODE,WHENADDED from odsent where descrip = 'FAPACK' and decision = 'A'"
                    + " )odsent633 "
                    + " on odsent633.code = substr(x.amsdesc,0,9)";

                // pnpstatus marks firms whose PNP has been cleared. pnpstatus2 marks firms that
                // were rejected and not yet cleared.
                lcSql = lcSql + " left join (select firmnumber from firmoriturn where pnpcleardate is not null) pnpstatus ";
                lcSql = lcSql + " on pnpstatus.firmnumber = x.sk1";
                lcSql = lcSql + " left join (select firmnumber from firmoriturn where pnpcleardate is null and rejectedby is not null) pnpstatus2 ";
                lcSql = lcSql + " on pnpstatus2.firmnumber = x.sk1";

                lcSql += "  LEFT JOIN FIRMOTHER3 ON firmother3.FIRMNUMBER = x.SK1";

                // ROW_NUMBER ranks each firm's firmother3 rows by newest pteprocessdt, and the
                // join keeps only rnk 1, so each firm contributes one row. pteb2u is the 50th
                // character of the FINPROD value of an ODSENT row with decision 'D'.
                lcSql = lcSql + " left join (select firmother3.FIRMNUMBER, substr(a.FINPROD,50,1) pteb2u ,ROW_NUMBER()OVER(PARTITION BY firmother3.FIRMNUMBER ORDER BY firmother3.pteprocessdt desc) rnk from firmother3 left join odsent a"
                              + " on firmother3.FIRMNUMBER = a.code and a.descrip like ('%FINPROD%') and a.decision = 'D' and firmother3.pteb2upproval = a.decision)fin_pteb2u"
                              + " on fin_pteb2u.firmnumber = x.sk1 and fin_pteb2u.rnk = 1";

                if (tdTodaydate != null)
                {
                    // The WHERE clause, the region/zone/branch filters and the status conditions
                    // are only added inside this block.
                    lcSql += " where NVL(branch.xchannel, '0')<> '000'";

                    // The same flags that built the fragments above decide whether they are
                    // appended here. When a flag is non-zero its fragment was never built.
                    if (tnEntirebranch == 0)
                    {
                        lcSql += lcFilterBranch;
                    }

                    if (tnEntireregion == 0)
                    {
                        lcSql += lcFilterRegion;
                    }

                    if (tnEntirezone == 0)
                    {
                        lcSql += lcFilterZone;
                    }

                    lcSql += " and branch.regcode <> '020' ";

                    // Keeps FIRMMP status 3 with a package expiring on or after the date. It also
                    // keeps FIRMMP status 3 or 41 where FIRMD status is neither 3 nor 26, and
                    // status 3 with a FIRMD status date after the date, plus plan code 'U'.
                    lcSql = lcSql + " and ((FIRMMP.STATUSACT='3' and FIRMD.PACKAGEEXPIRYDATE>='" + tdTodaydate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "') or ((FIRMMP.STATUSACT='3' or FIRMMP.STATUSACT='41')and FIRMD.STATUSACT<>3 and FIRMD.STATUSACT<>26)"
                    + " or (FIRMMP.STATUSACT='41' and FIRMD.STATUSACT<>3 and FIRMD.STATUSACT<>26)"
                    + " or (FIRMMP.STATUSACT='3' and FIRMD.STATUSACT<>3 and FIRMD.FIRMSTATUSDATE>'" + tdTodaydate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "')) "
                    + " or (FIRMMP.PLANCODE='U')";
                }
                lcSql += " order by sk1";
                // The adapter is stored on the shared object so the finally block can dispose it
                // whether or not Fill succeeds.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                // Binding by name matches the parameters to the :fb/:fr/:fz placeholders from
                // BindInList by their names instead of by their position in the text.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                foreach (OracleParameter loParam in laFilterParams)
                {
                    loLdcommon.moDataadapter.SelectCommand.Parameters.Add(loParam);
                }
                DataTable lotable = new DataTable();
                // The connection is already open here, and Fill leaves an already open connection
                // open, so it is closed explicitly just below.
                int lnRowcount = loLdcommon.moDataadapter.Fill(lotable);

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // On success gcErrormessage carries the row count, so callers read this field
                // after both success and failure.
                loLdcommon.gcErrormessage = "Total rows loaded: " + lotable.Rows.Count.ToString();
                return lotable;
            }
            catch (Exception ex)
            {
                String lcStacktrace = String.Empty;
                // Keeps the stack trace text from the slash that follows the first "/Views/"
                // match. If there is no match, or the match is at position 0, the text stays
                // empty.
                if (Regex.IsMatch(ex.StackTrace, "/Views/"))
                {
                    if (Regex.Match(ex.StackTrace, "/Views/").Index > 0)
                        lcStacktrace = ex.StackTrace.Substring(Regex.Match(ex.StackTrace, "/Views/").Index + 6);
                }
                // The message combines the exception text, the current method name and the trimmed
                // stack trace text.
                loLdcommon.gcErrormessage = "Internal Server Error:" + ex.Message + Environment.NewLine + "Class method:" + MethodBase.GetCurrentMethod().Name + "Error Line: " + lcStacktrace;
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // The SQL built so far is logged with the error. It may be empty or partial if the
                // failure came before the query was complete.
                loLdcommon.WriteToErrorLog("reports/aml", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);
                return null;
            }
            finally
            {
                // Runs on every exit, so callers must assign a new gcConn to loLdcommon before
                // calling any method that needs a connection again.
                if (loLdcommon.moDataadapter != null)
                {
                    loLdcommon.moDataadapter.Dispose();
                    loLdcommon.moDataadapter = null;
                }
                if (loLdcommon.gcConn != null)
                {
                    loLdcommon.gcConn.Dispose();
                    loLdcommon.gcConn = null;
                }
            }
        }

        /// <summary>
        /// Turns a '|'-separated list into named parameters added to laParams and returns their
        /// placeholders. For example, "'A''B'|12" with prefix "fb" on an empty list adds fb0 =
        /// "A'B" and fb1 = 12, and returns ":fb0,:fb1".
        /// </summary>
        private static string BindInList(string tcFilter, string tcPrefix, List<OracleParameter> laParams)
        {
            // A null filter is treated as an empty string, which splits into one empty item.
            // Decimal.Parse then throws FormatException on it, and the caller's catch handles
            // that.
            string[] laItems = (tcFilter ?? String.Empty).Split('|');
            string[] laNames = new string[laItems.Length];
            for (int lnItem = 0; lnItem < laItems.Length; lnItem++)
            {
                string lcItem = laItems[lnItem].Trim();
                object loValue;
                // The length check keeps a lone quote from being taken as a quoted value. "''"
                // becomes an empty string.
                if (lcItem.Length >= 2 && lcItem.StartsWith("'") && lcItem.EndsWith("'"))
                {
                    loValue = lcItem.Substring(1, lcItem.Length - 2).Replace("''", "'");
                }
                else
                {
                    // Unquoted items must be numbers. NumberStyles.Number accepts a sign and
                    // thousands separators, so "1,000" binds as 1000.
                    loValue = Decimal.Parse(lcItem, NumberStyles.Number, CultureInfo.InvariantCulture);
                }
                // Names are numbered by the list's current size, so several calls sharing one list
                // never produce the same name.
                string lcName = tcPrefix + laParams.Count.ToString(CultureInfo.InvariantCulture);
                laParams.Add(new OracleParameter(lcName, loValue));
                laNames[lnItem] = ":" + lcName;
            }
            return String.Join(",", laNames);
        }
    }
}
