/*
 * Builds a three-part Oracle query and reads the rows of all three parts into one DataTable, using
 * the connection, adapter and firm number that the caller's ldclasslibrary object holds. The parts
 * cover active orders still within their validity window, today's placed sell bids for the firm,
 * and requests to release withheld bills. The method reports through that same object:
 * gcErrormessage carries a row count on success or the error text on failure. Whatever the
 * outcome, the shared connection is disposed and set to null.
 */
using System;
using System.Data;
using System.Reflection;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;
using Ldcommon;

namespace commonregister
{
    public partial class Register : BLL.BllDisposable
    {
        /// <summary>
        /// Returns the filled table, or null on failure. The caller must pass an open gcConn, and
        /// must set up a new connection before the next call because the finally block disposes it.
        /// </summary>
        public DataTable getMutualfundNotionalregister(int tnAngleselection, ldclasslibrary loLdcommon)
        {
            // Declared outside the try so that the catch block can pass the query text to the
            // error log.
            string lcUnionqy = string.Empty;
            try
            {

                //Connection state check
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Db Connect failed";
                    // The finally block still runs on this early return, so the connection is
                    // disposed here too.
                    return null;
                }

                // The process fails this check only when the OS is 64-bit and the process is
                // 32-bit. A 32-bit OS skips the check entirely.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "Server needs to be deployed on x64 ";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }

                lcUnionqy = string.Empty;
                // The FOLIO_DT select list has no FROM in the source, so it stays out of the command.
                /*
                lcUnionqy = "select CUSTCODE, RTRIM (ltrim(RETURN_PAYMENT_ACCTNO))||'/'||";
                lcUnionqy = lcUnionqy + "('DT: '||to_char(TRAN_DATE,'dd')||'/'||to_char(TRAN_DATE,'mm')||'/'||to_char(TRAN_DATE,'yyyy')||'  '||";
                // A brul_termno of 0 shows ONLINE in place of the terminal, branch and user
                // details.
                lcUnionqy = lcUnionqy + "to_char(SYSTEM_TIMESTAMP,'hh:mi:ss')||' '||case when brul_termno=0 then ' | TT: ONLINE'";
                lcUnionqy = lcUnionqy + "else ' | TT: '||rtrim(trim(terminal))||' | BR/USR: '||RTRIM(trim(sauda_date))||' / '||rtrim(trim(USERID))";
                lcUnionqy = lcUnionqy + "end||case when TRAN_CODE='MRD' then ' | RED: '";
                // The mask renders amounts with grouping and two decimals, for example 1234.5 as
                // "1,234.50" and 0.5 as "0.50". The trims strip the blank that to_char reserves
                // for the sign.
                lcUnionqy = lcUnionqy + "when (TRAN_CODE='MRP' AND REFERENCE!='IPO PAYMENT') then ' | PAY: ' end||(ltrim(rtrim(to_char(case when TRAN_CODE='MRD' then SCRIP_QTY else TRAN_AMT end,'999,999,999,990.99'))))) FOLIO_DT,";
                */
                lcUnionqy = lcUnionqy + "select 'ZODN2','DND '||ORDER_NO||'-'|| ORDERVALIDITY||'/'||QTYTYPE COLUMN12,'DND '||ORDER_NO||'-'|| ORDERVALIDITY  COLUMN13,'' COLUMN14,CUSTCODE,overdue_amount,ORDER_VALIDITY,COM_ODWORDER_FLAG FROM(";
                lcUnionqy = lcUnionqy + " select RTRIM(LTRIM(ODWORDER.CUSTCODE)) CUSTCODE,ORDER_NO, overdue_amount,DECODE(ORDERVALIDITY,'I','IOC','F','FILL OR KILL') ORDERVALIDITY,";
                // For QTYTYPE M, the label shows the larger of minfillqty and the used amount. For
                // example, minfillqty 5 and used 8 gives sign(-3) = -1, so it shows 8. Equal
                // values, or a type other than D or M, fall through to the fixed text.
                lcUnionqy = lcUnionqy + " decode(odwoqty,NULL,'',DECODE(QTYTYPE,'D','DISCLOSED QTY ',(CASE WHEN QTYTYPE='M' AND (sign(minfillqty-nvl(USED_OTWODAYS_LIMIT_AMOUNT,'0'))=-1) THEN 'MF BAL QTY/3rdPartyCID: '||NVL(USED_OTWODAYS_LIMIT_AMOUNT,0)";
                lcUnionqy = lcUnionqy + " when qtytype='M' and (sign(minfillqty-nvl(USED_OTWODAYS_LIMIT_AMOUNT,'0'))=1) THEN  'MF BAL QTY/3rdPartyCID: '|| minfillqty else 'MF BAL QTY/3rdPartyCID:0.0 (# Dems are not in proper sequence) ' END) ))||round(odwoqty,2) QTYTYPE,";
                lcUnionqy = lcUnionqy + " ORDERVALIDITY ORDER_VALIDITY,com_odworder_flag from V_WO_CLIENTS_ORDER_WITH_USERID_BR ODWORDER WHERE okcxltrplflg !='D' AND STATUS='ACTIVE'";
                // When tshhmmss is null, the order counts as valid until 23:59:59 on its
                // from-date. An order whose time is before OBTAIN_SYSDATETIM is dropped.
                lcUnionqy = lcUnionqy + " AND (CASE WHEN tshhmmss IS NOT NULL THEN TO_DATE(ORDAUTH_ODWFROMTIME ||(tshhmmss)) ELSE TO_DATE(ORDAUTH_ODWFROMTIME||'23:59:59','DD-MM-YYYY HH24:MI:SS') END >= OBTAIN_SYSDATETIM)";
                lcUnionqy = lcUnionqy + " ORDER BY DECODE(QTYTYPE,NULL,'',ROUND(sign(round(TO_DATE(ORDAUTH_ORDOWTIME,'HH24:MI:SS')-OBTAIN_SYSDATETIM,3)),2)) DESC,ROUND(TO_DATE(ORDAUTH_ORDOWTIME,'HH24:MI:SS')-OBTAIN_SYSDATETIM,2) ASC,COM_ODWORDER_FLAG DESC,to_date(ORDAUTH_ODWFROMTIME) ASC,to_date(ORDAUTH_ODWFROMTIME||tshhmmss) ASC,ORDER_NO";
                // Only orders that appear in one of the four unioned order lists below are kept.
                lcUnionqy = lcUnionqy + ") ORDERTABLE WHERE ORDER_NO IN ((select max(order_no) from ORDAUTH_LOG where    apparea='AA' and CLTORD_STAT = 3 HAVING SUM(CASE";
                lcUnionqy = lcUnionqy + " WHEN (apparea='AA' and apprstatus='PENDING' AND (tempcxl='N' or (tempcxl='Y' AND lastactiontu='N'))) OR (RAGRSW_ACTION IN ('L','D','E','S')";
                // A sum of 0 keeps an order only if none of its ORDAUTH_LOG rows matches a pending
                // condition.
                lcUnionqy = lcUnionqy + " AND RAGRSW_FLAG='PENDING') or (bill_flag='1' and apparea!='AA') THEN 1 ELSE 0 END)=0  GROUP BY ORDER_NO) union all SELECT distinct ";
                lcUnionqy = lcUnionqy + " order_no  FROM   HTDFORM_NET WHERE  RAGRSW_FLAG = 'PENDING' or (BILL_FLAG='1' and apparea!='AA' and CLTORD_STAT<>2)";
                lcUnionqy = lcUnionqy + " UNION  ALL ";
                lcUnionqy = lcUnionqy + " SELECT distinct  backoffice_num     FROM   wo_orderstatus  WHERE  order_status = 'INITIATED' AND apparea = 'B2' ";
                lcUnionqy = lcUnionqy + " UNION  ALL ";
                lcUnionqy = lcUnionqy + " SELECT distinct  order_no   FROM   HTDFORM_NET    WHERE  (attchecker1 = 'Y' OR wo_sauda_done = 0) ";
                lcUnionqy = lcUnionqy + " AND order_source = 'INTERNET' and dp_id is null and order_validity_time_stamp >= OBTAIN_SYSDATETIM) ";
                // Positions 3, 4 and 2 refer to COLUMN13, COLUMN14 and COLUMN12. The marker at the
                // end separates this first section from the next.
                lcUnionqy = lcUnionqy + " ORDER BY 3 ASC,4 ASC,2 ASC, to_date(ORDER_VALIDITY,'dd/mm/yyyy') ASC, case when COM_ODWORDER_FLAG='ONTO.COM' then '1' else '0' end asc,overdue_amount asc |*^*|";
                // Second section: one row per grouped sell bid, labelled with its DP and client
                // number.
                lcUnionqy = lcUnionqy + "SELECT '','- PLACED SELL ORDERS - DP : '||DP_ID||'CLTID. : '||CMBP_ID_DPCLTNO COLUMN2,CMBP_ID_DPCLTNO,DP_ID,''  FROM( ";
                lcUnionqy = lcUnionqy + " SELECT T1.PROCESS_DATE, ORDER_NO, T1.CMBP_ID_DPCLTNO, TRDSELL, BS, COLTNO, QTY_REQUIRED,DP_ID,to_date(format_date('dd/mm/yyyy','ddmmyy',ORDERVALIDITY_DATE)) ORDERVALIDITY_DATE  FROM TKIIQS_SELL_BIDS_NET T1 JOIN TKIIQS_COLLATERAL_SELL_BIDS_NET T2 ON T1.BS = T2.BIDS_SEQNO ";
                // Keeps bids processed today whose validity date has not passed and which are not
                // cancelled.
                lcUnionqy = lcUnionqy + " WHERE T1.PROCESS_DATE = TRUNC(SYSDATE) and T1.ORDERVALIDITY IN ('N','D','I','F') AND T1.ORDERVALIDITY_DATE - TRUNC(SYSDATE) >= 0 AND T1.BS_Status <> 'CXLED' ";
                lcUnionqy = lcUnionqy + " GROUP BY T1.PROCESS_DATE, ORDER_NO, T1.CMBP_ID_DPCLTNO, TRDSELL, BS, COLTNO, QTY_REQUIRED,DP_ID,T1.ORDERVALIDITY,T1.ORDERVALIDITY_DATE  ";
                // The :firmnumber placeholder is bound in the loop from gcFirmnumber.
                lcUnionqy = lcUnionqy + " HAVING MAX(T1.FIRM_NUMBER) = :firmnumber ) ";
                // Third section: withheld bills whose release is requested, with the scrip,
                // settlement, side, quantity and reason in one text column.
                lcUnionqy = lcUnionqy + " |*^*| select '','- REQUEST FOR RELEASE OF WITHHELD BILL(s)' COLUMN2, scripname||'  -  '||SETT_NO||'/'||SETT_TYPE||'  /  '||BUY_SELL||'  /  '||BILL_QTY||'    Reason: '||WITHHELD_REASON COLUMN3 ";
                lcUnionqy = lcUnionqy + " FROM HTDFORM A WHERE (((NVL(A.STATUS,'x')='Y' and exch_bnk_flg=0) OR ((A.P_C_FLAG='H' AND A.STATUS='Y' AND A.EXCH_BNK_FLG>0)))) AND SETT_TYPE NOT LIKE 'M%'  and (A.STT=0 AND APP_AREA IN ('IK','IR','IA','IS','AS') AND (LOADPROCESSED='Y' OR (LOADPROCESSED='N' AND FLPFLAG='W') OR (LOADPROCESSED='N' AND trim(flpflag) is null)))  ";
                lcUnionqy = lcUnionqy + " OR  ((A.STT=0 AND APP_AREA IN ('IK','IR','IA','IS','AS') AND (LOADPROCESSED='Y' OR (LOADPROCESSED='N' AND FLPFLAG='W') OR (LOADPROCESSED='N' AND trim(flpflag) is null)))) ";
                // Matches each bill's order number joined with its reference against the highest
                // such value per order in grb_log for today's cdate range.
                lcUnionqy = lcUnionqy + " and a.order_no||trim(a.reference) in (select max(nvl(order_no,0)||nvl(reference,0)) from grb_log where cdate>=to_char(sysdate,'dd-mon-yyyy')";
                lcUnionqy = lcUnionqy + " and cdate<to_char(sysdate+1,'dd-mon-yyyy') group by order_no)";


                // Starts empty. Each section's Fill appends rows, matching columns by name and
                // adding any new column names.
                DataTable loDt = new DataTable();
                // The three sections, split at the |*^*| markers, fill the one table in turn.
                foreach (string lcSection in lcUnionqy.Split("|*^*|"))
                {
                    // The previous section's adapter is disposed before a new one replaces it.
                    loLdcommon.moDataadapter?.Dispose();
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcSection, loLdcommon.gcConn);
                    // Only the second section contains the placeholder, so only its command
                    // receives the parameter.
                    if (lcSection.Contains(":firmnumber")) loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("firmnumber", loLdcommon.gcFirmnumber));
                    loLdcommon.moDataadapter.Fill(loDt);
                }

                // Runs only after all three sections have filled without error.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                lcUnionqy = null;
                // On success the message field holds the total row count across all sections, for
                // example "Count is:12".
                loLdcommon.gcErrormessage = "Count is:" + loDt.Rows.Count;


                return loDt;

            }
            catch (Exception ex)
            {
                string lcStacktrace = string.Empty;
                // The stack text is trimmed to start six characters after the first " at ". If no
                // match is found, or the match is at index 0, the text stays empty.
                if (Regex.IsMatch(ex.StackTrace, @" at ") == true)
                {
                    if (Regex.Match(ex.StackTrace, @" at ").Index > 0)
                    {
                        lcStacktrace = ex.StackTrace.Substring(Regex.Match(ex.StackTrace, @" at ").Index + 6);
                    }
                }
                // The message combines the exception text, this method's name and the trimmed
                // stack text.
                loLdcommon.gcErrormessage = "Error Message : " + ex.Message + System.Environment.NewLine + "Source : " + MethodBase.GetCurrentMethod().Name + " line number : " + lcStacktrace;
                // Closed here before logging. The finally block then disposes the connection as
                // well.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // Logs the query text as built at the moment of failure, along with the firm, and
                // the user ID joined to the login IP.
                loLdcommon.WriteToErrorLog("mutualfundregisterreport()", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcUnionqy);
                return null;
            }
            finally
            {
                // Runs on every path, including the early returns and the catch. The adapter and
                // connection are released and cleared so that no later use goes through the
                // disposed objects.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                // Leaves gcConn null for the caller, so a new connection must be assigned before
                // the next call.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }

        }


    }//class closed
}//namespace commonregister
