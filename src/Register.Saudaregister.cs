/*
 * Builds one large Oracle query over a firm's pending trades in vwwsaudapending and returns its
 * rows as a DataTable, or null when a check fails or an exception is thrown. getSaudaregister
 * takes all of its session state from the loLdcommon object: the open connection gcConn, firm
 * number, user id, branch id, sub-branch arrays, eight hierarchy flags and the security flag. It
 * writes gcErrormessage and moDataadapter back onto that object. The query text is a chain of WITH
 * clauses, then four union all branches (two built with tcCashsettlementfilter and two with
 * tcFosettlementfilter), closed by trailing conditions and one order by. After the fill, rows
 * whose periodcode is 'M' have two numeric columns rescaled in C#. The finally block disposes both
 * the adapter and the connection and sets them to null, so every call needs a freshly opened
 * gcConn.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;

namespace commonregister
{
    public partial class Register : BLL.BllDisposable
    {
        /// <summary>
        /// Takes two settlement filter fragments that are pasted verbatim into the SQL right after
        /// a firmnumber condition, so each must be empty or start with a connective such as ' and'.
        /// tnZeroBrokerage picks one of four sign tests on debitcost minus debitbrokerage, and any
        /// other value adds none. Returns null with gcErrormessage set when the connection is not
        /// open, when a 64-bit OS runs this as a 32-bit process, when both filters are empty, or
        /// when anything throws. Otherwise it returns the filled table.
        /// </summary>
        public DataTable getSaudaregister(int tnAngleselection, string tcCashsettlementfilter, string tcFosettlementfilter, DateTime tdTransactiondate, Ldcommon.ldclasslibrary loLdcommon, int tnZeroBrokerage)
        {
            // Built up only by appending, so it must start empty rather than null. The catch block
            // passes it to the error log, which therefore receives the partial text assembled up
            // to the failing step.
            string lcQuery = string.Empty;
            string lcBranch;
            string lcFilter;
            string lcHierarchyfilter;
            string lcSessionfilter;
            string lcBranchcodefilter;
            DataTable loDatatable;

            try
            {
                // The method never opens the connection itself, so the caller must hand it an open
                // gcConn. This early return still passes through finally, so the connection is
                // disposed and set to null even though it was not used here.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Failed to open connection ";
                    return null;
                }

                // Only one combination is rejected: a 32-bit process on a 64-bit operating system.
                // On a 32-bit OS the inner test is skipped and execution continues.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "Un supporting platform";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }

                // At least one filter must be supplied. If only one is empty, the blocks below
                // replace it with a default, so a caller can pass just the cash filter or just the
                // FO filter.
                if (string.IsNullOrEmpty(tcCashsettlementfilter) && string.IsNullOrEmpty(tcFosettlementfilter))
                {
                    loLdcommon.gcErrormessage = "Error @ getSaudaregister - Invalid Parameters ";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                if (string.IsNullOrEmpty(tcCashsettlementfilter))
                {
                    // Default cash filter: settlements whose stdate to enddate range, compared by
                    // whole day, contains today's date. It starts with ' and' so it can follow the
                    // firmnumber condition directly.
                    tcCashsettlementfilter = " and (settlementno,settlementtype) in (select settlementno,settlementtype from vwwsettlement where trunc(sysdate)>=trunc(stdate) and trunc(sysdate)<=trunc(enddate))";
                }

                if (string.IsNullOrEmpty(tcFosettlementfilter))
                {
                    // Default FO filter: the same date-range test as the cash default, but
                    // settlementno must also start with the character '1'. For example,
                    // settlementno '1023' qualifies and '2023' does not.
                    tcFosettlementfilter = " and (settlementno,settlementtype) in (select settlementno,settlementtype from vwwsettlement where trunc(sysdate)>=trunc(stdate) and trunc(sysdate)<=trunc(enddate) and settlementno like '1%')";
                }

                // These five fragments stay empty unless the branch logic below fills them. When
                // gcBranchid does not start with 'H', or is exactly 'HS99', they are appended as
                // empty strings and add no branch or session restriction beyond what the caller's
                // filters impose.
                lcBranch = "";
                lcFilter = "";
                lcHierarchyfilter = "";
                lcSessionfilter = "";
                lcBranchcodefilter = "";

                // Escaped once here and reused in every quoted literal below. Every firmnumber
                // comparison and the user id in the security subqueries use this same text.
                string lcFirmnumber = EscapeSqlLiteral(loLdcommon.gcFirmnumber);
                string lcUserid = EscapeSqlLiteral(loLdcommon.gcUserid);

                // Only the first character is checked. An empty gcBranchid makes Substring throw
                // ArgumentOutOfRangeException, and a null one throws NullReferenceException. Both
                // end in the catch block, which returns null.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "H")
                {
                    if (loLdcommon.gcBranchid != "HS99")
                    {
                        // When gnSubho equals 1, the fragments are built from the gaSubbranchho
                        // array, and lcHierarchyfilter may also be built. Any other value
                        // restricts everything to the single gcBranchcode in the else branch.
                        if (loLdcommon.gnSubho == 1)
                        {
                            int lnI;

                            // Short lists (75 entries or fewer), or any individual login, get the
                            // codes written inline. The same escaped code goes into all four
                            // fragments in the same order, so the four lists carry the same
                            // values.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                lcBranch = " where substr(trim(branch_code),0,1) in (";
                                lcSessionfilter = " and sessionno in(";
                                lcFilter = "(";
                                lcBranchcodefilter = " and branchcode in (";
                                for (lnI = 0; lnI <= loLdcommon.gaSubbranchho.Length - 1; lnI++)
                                {
                                    string lcSubbranch = EscapeSqlLiteral(loLdcommon.gaSubbranchho[lnI]);
                                    lcBranch = lcBranch + "'" + lcSubbranch + "'";
                                    lcSessionfilter = lcSessionfilter + "'" + lcSubbranch + "'";
                                    lcFilter = lcFilter + "'" + lcSubbranch + "'";
                                    lcBranchcodefilter = lcBranchcodefilter + "'" + lcSubbranch + "'";

                                    // Lookahead rule: a comma follows when a next element exists
                                    // and is not blank after Trim; otherwise all four lists are
                                    // closed and the loop stops. The first blank entry therefore
                                    // ends the list, and later entries are ignored. Example:
                                    // {"A","B"," ","C"} gives lcBranch ending in in ('A','B'), and
                                    // 'C' is never used. A null next element makes Trim throw.
                                    if (lnI + 1 <= loLdcommon.gaSubbranchho.Length - 1 && loLdcommon.gaSubbranchho[lnI + 1].Trim() != string.Empty)
                                    {
                                        lcBranch += ",";
                                        lcSessionfilter += ",";
                                        lcFilter += ",";
                                        lcBranchcodefilter += ",";
                                    }
                                    else
                                    {
                                        lcBranch += ")";
                                        lcSessionfilter += ")";
                                        lcFilter += ")";
                                        lcBranchcodefilter += ")";
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // Longer lists outside individual login take this path instead.
                                // Each fragment opens with a subquery that selects the firm number
                                // concatenated with the user id from dual, followed by union all.
                                // The sub-branch array contents are not written into these
                                // fragments.
                                lcBranch = " where substr(trim(branch_code),0,1) in (";
                                lcBranch = lcBranch + "select '" + lcFirmnumber + "'||'" + lcUserid + "'";
                                lcBranch += " from dual union all ";
                                lcSessionfilter = " and sessionno in(";
                                lcSessionfilter = lcSessionfilter + "select '" + lcFirmnumber + "'||'" + lcUserid + "'";
                                lcSessionfilter += " from dual union all ";
                                lcFilter = "(";
                                lcFilter = lcFilter + "select '" + lcFirmnumber + "'||'" + lcUserid + "'";
                                lcFilter += " from dual union all ";
                                lcBranchcodefilter = " and branchcode in (";
                                lcBranchcodefilter = lcBranchcodefilter + "select '" + lcFirmnumber + "'||'" + lcUserid + "'";
                                lcBranchcodefilter += " from dual union all ";
                            }

                            // The hierarchy subquery list is built only inside the gnSubho path,
                            // so with any other branch setup lcHierarchyfilter stays empty even
                            // when a flag is set. The subquery is chosen by the first true flag in
                            // this order: family, subfamily, dealer, current dealer, cross dealer,
                            // team leader, introducer. gnRelationshipfilter alone falls through to
                            // the branch lookup.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
                            {
                                lcHierarchyfilter += "(";
                                // Follows the same list rule as the sub-branch loop: entries are
                                // separated by commas until the next entry is missing or blank,
                                // then ')' closes the list and the loop ends. For {"C1","C2"} with
                                // gnFamilyfilter set, the result is ( select familycode ...
                                // clientcode='C1', select familycode ... clientcode='C2').
                                for (lnI = 0; lnI <= loLdcommon.gaSubbranchcode.Length - 1; lnI++)
                                {
                                    string lcSubbranchcode = EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnI]);
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcHierarchyfilter = lcHierarchyfilter + " select familycode from vwwfamily where clientcode='" + lcSubbranchcode + "'";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcHierarchyfilter = lcHierarchyfilter + " select subfamilycode from vwwsubfamily where parentclientcode='" + lcSubbranchcode + "'";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcHierarchyfilter = lcHierarchyfilter + " select dealercode from vwwdealer where parentclientcode='" + lcSubbranchcode + "'";
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcHierarchyfilter = lcHierarchyfilter + " select curdealercode from vwwcurdealer where parentclientcode='" + lcSubbranchcode + "'";
                                    }
                                    else if (loLdcommon.gnCrossdealerfilter == 1)
                                    {
                                        // For the cross dealer flag, the same vwwdealer select for
                                        // this code is written twice, joined by union all.
                                        lcHierarchyfilter = lcHierarchyfilter + " select dealercode from vwwdealer where parentclientcode='" + lcSubbranchcode + "' union all select dealercode from vwwdealer where parentclientcode='" + lcSubbranchcode + "'";
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcHierarchyfilter = lcHierarchyfilter + " select teamleadercode from vwwteamleader where parentclientcode='" + lcSubbranchcode + "'";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcHierarchyfilter = lcHierarchyfilter + " select introducercode from vwwintroducer where clientcode='" + lcSubbranchcode + "'";
                                    }
                                    else
                                    {
                                        // Reached when none of the seven flags tested above is
                                        // set, which inside this block means gnRelationshipfilter
                                        // was the flag that was on.
                                        lcHierarchyfilter = lcHierarchyfilter + " select branchcode from vwwbranch where clientcode='" + lcSubbranchcode + "'";
                                    }

                                    if (lnI + 1 <= loLdcommon.gaSubbranchcode.Length - 1 && loLdcommon.gaSubbranchcode[lnI + 1].Trim() != string.Empty)
                                    {
                                        lcHierarchyfilter += ",";
                                    }
                                    else
                                    {
                                        lcHierarchyfilter += ")";
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Single-branch form: every fragment becomes a one-element list
                            // holding the escaped gcBranchcode. For example, code 'B1' gives
                            // lcFilter ('B1') and lcSessionfilter ' and sessionno in('B1')'.
                            string lcBranchcode = EscapeSqlLiteral(loLdcommon.gcBranchcode);
                            lcBranch = " where substr(trim(branch_code),0,1) in ('" + lcBranchcode + "')";
                            lcSessionfilter = " and sessionno in('" + lcBranchcode + "')";
                            lcFilter = "('" + lcBranchcode + "')";
                            lcBranchcodefilter = " and branchcode in('" + lcBranchcode + "')";
                        }
                    }
                }

                // Computed from the flags alone, independent of the branch path above, so it can
                // be true while lcHierarchyfilter is still empty. When true, a fixed ' and( select
                // ... in( )' block is appended right after each vwwsaudapending source name, ahead
                // of the where that follows it.
                bool llHierarchyfilter = loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1;

                // First WITH clause: vwmirctl rows for this firm whose executiondate lies between
                // trunc(sysdate) and trunc(sysdate). Both bounds are the same instant, so only
                // rows stamped exactly at midnight of today qualify. The same bound pair recurs in
                // the strategyid, ordertag and intradaytag subqueries of every branch.
                lcQuery += "with titan_execution_temp as (select sellerlocation,buyerlocation, ordernumber,remarks,orderpolicy,cmdtransactionid from vwmirctl where firmnumber='" + lcFirmnumber + "' and executiondate>=trunc(sysdate) and executiondate<=trunc(sysdate))";
                // titan_execution keeps only those rows whose cmdtransactionid has a matching
                // transactionid in intraday.vwmettransaction for the firm. The coverorderpolicy,
                // sellerlocation and buyerlocation subqueries of every branch read from it by
                // order number.
                lcQuery += ",titan_execution as(select sellerlocation,buyerlocation,ordernumber,remarks,orderpolicy from titan_execution_temp a inner join intraday.vwmettransaction b on b.firmnumber='" + lcFirmnumber + "' and a.cmdtransactionid=b.transactionid)";
                // cteb and ctes total pending quantity per client, settlement, scrip, sauda type
                // and branch for scrip groups other than FO, split by buysell 'B' and 'S'. The
                // debitbrokerage expression in the cash branches looks up ctes by these same keys.
                lcQuery += ",cteb as(select clientcode,settlementno,scripcode,saudatype,buysell,branchcode,sum(quantity) quantity from vwwsaudapending where firmnumber='" + lcFirmnumber + "' and buysell='B' and scripgroup<>'" + "FO" + "'" + " group by clientcode,settlementno,scripcode,saudatype,buysell,branchcode)";
                lcQuery += ",ctes as(select clientcode,settlementno,scripcode,saudatype,buysell,branchcode,sum(quantity) quantity from vwwsaudapending where firmnumber='" + lcFirmnumber + "' and buysell='S' and scripgroup<>'" + "FO" + "'" + " group by clientcode,settlementno,scripcode,saudatype,buysell,branchcode)";
                // First union all branch, built from tcCashsettlementfilter. Its select list fixes
                // the names and positions of the combined result, because union all takes column
                // names from the first branch; the numeric indexes in the post-processing loop
                // count positions in this list. tradingamount is the negation of debit minus
                // credit, so debitvalue 100 and creditvalue 40 give -60.
                lcQuery += " select a.clientcode,dealingclientcode,a.scripcode,sectortype2 ssh,upsidecktsymbol upsh,a.settlementno,periodcode,quantity adjustedquantity,quantity,debitrate,creditrate,debitvalue,creditvalue,-(debitvalue-creditvalue) tradingamount,";
                // Columns the cash rows have no source for are filled with constants: zero
                // amounts, sysdate for the three dates, empty strings and 0 systemid. This lets
                // the branch line up position by position with the FO branches.
                lcQuery += " 0 settlementrate,0 settlementamount,sysdate settlementdate,sysdate voucherdate,sysdate payoutdate,saudatype,instrumentgroup,duedate expirydate,optiontype,strikeprice,brokragescheme,branchcodeorg,'' firmcode,'' logid,0 systemid ";
                // debitothercharges is debitcost minus debitbrokerage, so debitcost 500 and
                // debitbrokerage 20 give 480.
                lcQuery += ",debitcost,debitbrokerage,(debitcost-debitbrokerage) debitothercharges";
                lcQuery += ",b.orderpolicy";
                // Each of these correlated scalar subqueries must yield at most one row per
                // linkid. If vwmirctl holds two of today's rows for one order number, Oracle
                // raises ORA-01427 and the catch block returns null. No matching row gives null.
                lcQuery += ",(select cmdgrouporderid from vwmirctl where firmnumber='" + lcFirmnumber + "' and ordernumber=a.linkid and  executiondate>=trunc(sysdate) and executiondate<=trunc(sysdate)) strategyid";
                lcQuery += ",(select remarks from vwmirctl where firmnumber='" + lcFirmnumber + "' and ordernumber=a.linkid and  executiondate>=trunc(sysdate) and executiondate<=trunc(sysdate)) ordertag";
                lcQuery += ",(select forecasttype from vwmirctl where firmnumber='" + lcFirmnumber + "' and ordernumber=a.linkid and  executiondate>=trunc(sysdate) and executiondate<=trunc(sysdate)) intradaytag";
                // Matches remarks against the part of scripcode before '=COVER='. For
                // 'ABC=COVER=1', instr returns 4 and substr gives 'ABC'. When the marker is
                // absent, instr returns 0 and substr gets length -1 and returns null, so no
                // remarks value can equal it and coverorderpolicy is null.
                lcQuery += ",(select orderpolicy from titan_execution where ordernumber=a.linkid and remarks=substr(a.scripcode,1,instr(a.scripcode,'=COVER=')-1)) coverorderpolicy ";
                lcQuery += ",(select sellerlocation from titan_execution where ordernumber=a.linkid) sellerlocation";
                lcQuery += ",(select buyerlocation from titan_execution where ordernumber=a.linkid) buyerlocation";
                // Cash rows have no lot or strike data, so constants cast to number(9) and
                // number(18,4) occupy the lotsize and alphastrike positions. The casts give the
                // union matching data types in those columns.
                lcQuery += ",cast(1 as number(9)) lotsize,cast(null as number(18,4)) alphastrike,cast(null as number(18,4)) alphastrikediff";
                lcQuery += " from(";
                lcQuery += " select clientcode_main_filtered django_choice_field_0_placeholder settlementno,scripcode,duedate,instrumentgroup,optiontype,strikeprice,periodcode,sum(django_choice_field_0_placeholder debitrate,django_choice_field_0_placeholder creditrate,django_choice_field_0_placeholder debitvalue,django_choice_field_0_placeholder creditvalue,django_choice_field_0_placeholder tradingamount,sectortype2,upsidecktsymbol,saudatype,brokragescheme,linkid,debitcost,debitbrokerage from (";
                // clientdetail reads vwwsaudapending twice through union all, then joins vwwscrip
                // for sector and symbol columns. debitbrokerage is selltradedvalue minus the
                // summed debitrecievable from ctes for the same client, settlement, scrip, sauda
                // type and branch. nvl turns a missing ctes row into 0, so selltradedvalue 500
                // with no match gives 500, and with a sum of 480 gives 20.
                lcQuery += " select clientdetail.clientcode dealingclientcode,clientdetail.clientcode clientcode_main_filtered django_choice_field_0_placeholder settlementno,sectortype2,upsidecktsymbol,clientdetail.scripcode,duedate,instrumentgroup,guardianclientcode,optiontype,strikeprice,clientdetail.periodcode,lpad(sellquantity,15,'') django_choice_field_0_placeholder debitrate,lpad(buyquantity,15,'') django_choice_field_0_placeholder creditrate,lpad(selltradedvalue,15,'') django_choice_field_0_placeholder debitvalue,lpad(buytradedvalue,15,'') django_choice_field_0_placeholder creditvalue,lpad(buytradedvalue-selltradedvalue,15,'') django_choice_field_0_placeholder tradingamount,saudatype,brokragescheme,linkid,selltradedvalue debitcost,selltradedvalue-nvl((select sum(debitrecievable) from ctes where clientcode=clientdetail.clientcode and settlementno=clientdetail.settlementno and scripcode=clientdetail.scripcode and saudatype=clientdetail.saudatype and buysell='S' and branchcode=clientdetail.branchcode),0) debitbrokerage from(select clientcode,settlementno,scripcode,duedate,instrumentgroup,optiontype,strikeprice,periodcode,sellquantity,buyquantity,selltradedvalue,buytradedvalue,'N' saudatype,orderbrokragescheme brokragescheme,guardianclientcode,meorderid linkid,nvl(branchcode,orderbranchcode) branchcode from vwwsaudapending";
                // Hierarchy block for the first cash source. When any flag is set, this fixed text
                // goes between the view name and the where clause added next, and it holds no
                // codes of its own.
                if (llHierarchyfilter)
                {
                    lcQuery += " and(";
                    lcQuery += " select familycode from vwwfamily where clientcode in(";
                    lcQuery += " )";
                }
                // The caller's cash filter is pasted after the firm condition. Once this derived
                // table closes, lcBranch adds its own where on the first character of the trimmed
                // branch_code, followed by lcHierarchyfilter. Both are empty strings when the
                // branch logic set nothing.
                lcQuery = lcQuery + " where firmnumber='" + lcFirmnumber + "'" + tcCashsettlementfilter;
                lcQuery = lcQuery + ")" + lcBranch + lcHierarchyfilter;
                lcQuery += " union all";
                // Second cash source, for intraday rows. branchcode is taken from
                // intradaybranchcode and falls back to orderbranchcode when that is null; the
                // first source falls back from branchcode instead.
                lcQuery += " select clientcode,settlementno,scripcode,duedate,instrumentgroup,optiontype,strikeprice,periodcode,sellquantity,buyquantity,selltradedvalue,buytradedvalue,'N' saudatype,orderbrokragescheme brokragescheme,guardianclientcode,meorderid linkid,nvl(intradaybranchcode,orderbranchcode) branchcode from vwwsaudapending";
                if (llHierarchyfilter)
                {
                    lcQuery += " and(";
                    lcQuery += " select subfamilycode from vwwsubfamily where parentclientcode in(";
                    lcQuery += " )";
                }
                // Here the cash filter is appended with every 'django_choice_field_0_placeholder '
                // text (including its trailing space) removed, while the first source used the
                // filter unchanged. A caller filter without that text is appended as given.
                lcQuery = lcQuery + " and scripgroup='" + "INTRADAY" + "' and firmnumber='" + lcFirmnumber + "'" + tcCashsettlementfilter.Replace("django_choice_field_0_placeholder ", "");
                // This source gets lcHierarchyfilter and then lcFilter, the bare parenthesised
                // list, rather than lcBranch.
                lcQuery = lcQuery + " " + lcHierarchyfilter + " " + lcFilter;
                // The inner join with vwwscrip drops any pending row whose scrip has no master row
                // for this firm.
                lcQuery += " ) clientdetail inner join vwwscrip on vwwscrip.firmnumber='" + lcFirmnumber + "' and clientdetail.scripcode=vwwscrip.scripcode";
                lcQuery += ")django_choice_field_0_placeholder clientcode_main_filtered,settlementno,scripcode,duedate,instrumentgroup,optiontype,strikeprice,periodcode,sectortype2,upsidecktsymbol,saudatype,brokragescheme,linkid,debitcost,debitbrokerage";
                // The left outer join keeps trades with no vwworderbook entry; for those trades
                // b.orderpolicy is null.
                lcQuery += " ) a left outer join vwworderbook b on a.linkid=b.orderno and b.firmnumber='" + lcFirmnumber + "' ";
                lcQuery += " union all";
                // Second cash branch, with the same select list and sources as the first. Only the
                // fragment placement differs: lcHierarchyfilter goes inside the first source right
                // after the cash filter, with lcBranch outside it. The intraday source is closed
                // by ')' before lcHierarchyfilter and lcFilter. Any change to the select list must
                // be made in both cash branches to keep the union aligned.
                lcQuery += " select a.clientcode,dealingclientcode,a.scripcode,sectortype2 ssh,upsidecktsymbol upsh,a.settlementno,periodcode,quantity adjustedquantity,quantity,debitrate,creditrate,debitvalue,creditvalue,-(debitvalue-creditvalue) tradingamount,";
                lcQuery += " 0 settlementrate,0 settlementamount,sysdate settlementdate,sysdate voucherdate,sysdate payoutdate,saudatype,instrumentgroup,duedate expirydate,optiontype,strikeprice,brokragescheme,branchcodeorg,'' firmcode,'' logid,0 systemid ";
                lcQuery += ",debitcost,debitbrokerage,(debitcost-debitbrokerage) debitothercharges";
                lcQuery += ",b.orderpolicy";
                lcQuery += ",(select cmdgrouporderid from vwmirctl where firmnumber='" + lcFirmnumber + "' and ordernumber=a.linkid and  executiondate>=trunc(sysdate) and executiondate<=trunc(sysdate)) strategyid";
                lcQuery += ",(select remarks from vwmirctl where firmnumber='" + lcFirmnumber + "' and ordernumber=a.linkid and  executiondate>=trunc(sysdate) and executiondate<=trunc(sysdate)) ordertag";
                lcQuery += ",(select forecasttype from vwmirctl where firmnumber='" + lcFirmnumber + "' and ordernumber=a.linkid and  executiondate>=trunc(sysdate) and executiondate<=trunc(sysdate)) intradaytag";
                lcQuery += ",(select orderpolicy from titan_execution where ordernumber=a.linkid and remarks=substr(a.scripcode,1,instr(a.scripcode,'=COVER=')-1)) coverorderpolicy ";
                lcQuery += ",(select sellerlocation from titan_execution where ordernumber=a.linkid) sellerlocation";
                lcQuery += ",(select buyerlocation from titan_execution where ordernumber=a.linkid) buyerlocation";
                lcQuery += ",cast(1 as number(9)) lotsize,cast(null as number(18,4)) alphastrike,cast(null as number(18,4)) alphastrikediff";
                lcQuery += " from(";
                lcQuery += " select clientcode_main_filtered django_choice_field_0_placeholder settlementno,scripcode,duedate,instrumentgroup,optiontype,strikeprice,periodcode,sum(django_choice_field_0_placeholder debitrate,django_choice_field_0_placeholder creditrate,django_choice_field_0_placeholder debitvalue,django_choice_field_0_placeholder creditvalue,django_choice_field_0_placeholder tradingamount,sectortype2,upsidecktsymbol,saudatype,brokragescheme,linkid,debitcost,debitbrokerage from (";
                lcQuery += " select clientdetail.clientcode dealingclientcode,clientdetail.clientcode clientcode_main_filtered django_choice_field_0_placeholder settlementno,sectortype2,upsidecktsymbol,clientdetail.scripcode,duedate,instrumentgroup,guardianclientcode,optiontype,strikeprice,clientdetail.periodcode,lpad(sellquantity,15,'') django_choice_field_0_placeholder debitrate,lpad(buyquantity,15,'') django_choice_field_0_placeholder creditrate,lpad(selltradedvalue,15,'') django_choice_field_0_placeholder debitvalue,lpad(buytradedvalue,15,'') django_choice_field_0_placeholder creditvalue,lpad(buytradedvalue-selltradedvalue,15,'') django_choice_field_0_placeholder tradingamount,saudatype,brokragescheme,linkid,selltradedvalue debitcost,selltradedvalue-nvl((select sum(debitrecievable) from ctes where clientcode=clientdetail.clientcode and settlementno=clientdetail.settlementno and scripcode=clientdetail.scripcode and saudatype=clientdetail.saudatype and buysell='S' and branchcode=clientdetail.branchcode),0) debitbrokerage from(select clientcode,settlementno,scripcode,duedate,instrumentgroup,optiontype,strikeprice,periodcode,sellquantity,buyquantity,selltradedvalue,buytradedvalue,'N' saudatype,orderbrokragescheme brokragescheme,guardianclientcode,meorderid linkid,nvl(branchcode,orderbranchcode) branchcode from vwwsaudapending";
                if (llHierarchyfilter)
                {
                    lcQuery += " and(";
                    lcQuery += " select familycode from vwwfamily where clientcode in(";
                    lcQuery += " )";
                }
                lcQuery = lcQuery + " where firmnumber='" + lcFirmnumber + "'" + tcCashsettlementfilter + lcHierarchyfilter;
                lcQuery = lcQuery + " )" + lcBranch;
                lcQuery += " union all";
                lcQuery += " select clientcode,settlementno,scripcode,duedate,instrumentgroup,optiontype,strikeprice,periodcode,sellquantity,buyquantity,selltradedvalue,buytradedvalue,'N' saudatype,orderbrokragescheme brokragescheme,guardianclientcode,meorderid linkid,nvl(intradaybranchcode,orderbranchcode) branchcode  from vwwsaudapending";
                if (llHierarchyfilter)
                {
                    lcQuery += " and(";
                    lcQuery += " select subfamilycode from vwwsubfamily where parentclientcode in(";
                    lcQuery += " )";
                }
                lcQuery = lcQuery + " and scripgroup='" + "INTRADAY" + "' and firmnumber='" + lcFirmnumber + "'" + tcCashsettlementfilter.Replace("django_choice_field_0_placeholder ", "");
                lcQuery = lcQuery + ") " + lcHierarchyfilter + lcFilter;
                lcQuery += " ) clientdetail inner join vwwscrip on vwwscrip.firmnumber='" + lcFirmnumber + "' and clientdetail.scripcode=vwwscrip.scripcode";
                lcQuery += ")django_choice_field_0_placeholder clientcode_main_filtered,settlementno,scripcode,duedate,instrumentgroup,optiontype,strikeprice,periodcode,sectortype2,upsidecktsymbol,saudatype,brokragescheme,linkid,debitcost,debitbrokerage";
                lcQuery += " ) a left outer join vwworderbook b on a.linkid=b.orderno and b.firmnumber='" + lcFirmnumber + "' ";
                lcQuery += " union all";
                // First FO branch, built from tcFosettlementfilter. clientcode comes from
                // dealingclientcode, the settlement and voucher dates come from expirydate, and
                // saudatype comes from settlementtype. Instrument groups starting with FUT report
                // optiontype 'XX'. debitcost is debitrecievable, and both debitbrokerage and
                // debitothercharges are debitrecievable minus brokerage: 1000 and 30 give 970, so
                // here debitcost minus debitbrokerage equals brokerage.
                lcQuery += " select dealingclientcode clientcode,dealingclientcode,a.scripcode,sectortype2 ssh,upsidecktsymbol upsh,a.settlementno,periodcode,quantity adjustedquantity,quantity,debitrate,creditrate,debitvalue,creditvalue,-(debitvalue-creditvalue) tradingamount,";
                lcQuery += " 0 settlementrate,0 settlementamount,expirydate settlementdate,expirydate voucherdate,a.payoutdate,settlementtype saudatype,instrumentgroup,duedate expirydate,case when instrumentgroup like '" + "FUT" + "%' then '" + "XX" + "' else optiontype end optiontype,strikeprice,brokragescheme,branchcodeorg,'' firmcode,'' logid,0 systemid,debitrecievable debitcost,debitrecievable-brokerage debitbrokerage,debitrecievable-brokerage debitothercharges";
                lcQuery += ",b.orderpolicy";
                lcQuery += ",(select cmdgrouporderid from vwmirctl where firmnumber='" + lcFirmnumber + "' and ordernumber=a.linkid and  executiondate>=trunc(sysdate) and executiondate<=trunc(sysdate)) strategyid";
                lcQuery += ",(select remarks from vwmirctl where firmnumber='" + lcFirmnumber + "' and ordernumber=a.linkid and  executiondate>=trunc(sysdate) and executiondate<=trunc(sysdate)) ordertag";
                // Aliased forecasttype here but intradaytag in the cash branches. The combined
                // result uses the first branch's name, intradaytag.
                lcQuery += ",(select forecasttype from vwmirctl where firmnumber='" + lcFirmnumber + "' and ordernumber=a.linkid and  executiondate>=trunc(sysdate) and executiondate<=trunc(sysdate)) forecasttype";
                lcQuery += ",(select orderpolicy from titan_execution where ordernumber=a.linkid and remarks=substr(a.scripcode,1,instr(a.scripcode,'=COVER=')-1)) coverorderpolicy";
                lcQuery += ",(select sellerlocation from titan_execution where ordernumber=a.linkid) sellerlocation";
                lcQuery += ",(select buyerlocation from titan_execution where ordernumber=a.linkid) buyerlocation";
                // lotsize comes from vwwfogroup d, which is left-joined on scripcode and firm
                // after this branch's derived table.
                lcQuery += ",d.lotsize lotsize";
                // alphastrike is computed only for scrip codes whose fourth character is 'U' or
                // 'X'; every other code gets null from the else. The value is a scalar subquery
                // with its own WITH clauses, so it must return at most one row per trade row, or
                // Oracle raises an error that ends in the catch block.
                lcQuery += ",(case when substr(a.scripcode,4,1) in('U','X') then(";
                lcQuery += " with cte_option_chain_output as (";
                // cte_option_chain_output takes the firm's vwwbrandrate rows under the rateentryid
                // built from the firm number and the fixed suffix. It uses lag and lead over
                // strike price within each sector, instrument group and settlement date to attach
                // the neighbouring lower and higher strikes. The lowest strike has a null previous
                // strike and the highest a null next strike.
                lcQuery += " select a.sectorcode,a.instrumentgroup,a.duedate,settlementdate,cast(a.strikeprice as Integer) strikeprice,rate";
                lcQuery += ",lag(a.strikeprice,1)over(partition by a.sectorcode,a.instrumentgroup,a.settlementdate order by a.strikeprice) previousstrikeprice,lead(a.strikeprice,1)over(partition by a.sectorcode,a.instrumentgroup,a.settlementdate order by a.strikeprice) nextstrikeprice";
                lcQuery += " from vwwbrandrate a where rateentryid = '" + lcFirmnumber + "'||'U0000000000000'";
                lcQuery += " and instrumentgroup like substr(a.scripcode,4,3)||'%'";
                lcQuery += " and duedate=a.duedate";
                lcQuery += " and d.sectorcode=nvl((select d.cashsectorcode from vwwscrip d where d.firmnumber='" + lcFirmnumber + "' and d.scripcode=a.scripcode),(select sectorcode from vwwstitch where scripcodetitch=a.scripcode))";
                lcQuery += " and instrumentgroup=nvl((select substr(d.upsidecktsymbol,7,3) from vwwscrip d where d.firmnumber='" + lcFirmnumber + "' and d.scripcode=a.scripcode),(select instrumentgroup from vwwstitch where scripcodetitch=a.scripcode))";
                // Rate date selection: when to_char(sysdate,'D') is '7' the previous day is used,
                // when it is '1' the next day, and otherwise today. Which weekday maps to '1' and
                // '7' follows the session's NLS territory setting, so the chosen date depends on
                // that setting.
                lcQuery += " and settlementdate=(decode(to_char(sysdate, 'D'), '7', trunc(sysdate - 1), '1', trunc(sysdate + 1), trunc(sysdate)))";
                lcQuery += " ),cte_previous_indicator_output as (";
                // cte_previous_indicator_output reads the rows under the firm number with suffix
                // 'M' for the same rate date. It attaches the rate of the previous and next row,
                // ordered by strike price and then confighead descending.
                lcQuery += " select sectorcode,instrumentgroup,duedate,settlementdate,cast(strikeprice as Integer) strikeprice,rate,strikeprice";
                lcQuery += ",lag(rate,1)for update over(order by strikeprice,confighead desc) previous_rate,lead(rate,1)for update over(order by strikeprice,confighead desc) next_rate,confighead";
                lcQuery += " from vwwbrandrate where rateentryid='" + lcFirmnumber + "'||'M' and instrumentgroup=d.upsidecktsymbol and settlementdate=(decode(to_char(sysdate, 'D'), '7', trunc(sysdate - 1), '1', trunc(sysdate + 1), trunc(sysdate)))";
                lcQuery += " )";

                #region atm_iv_output
                // For each strike present in both lists, atm_iv takes the neighbouring strike
                // whose rate is nearer the chain rate. Chain rate 50, previous rate 47 and next
                // rate 55 give gaps 3 and 5, so previousstrikeprice wins; a tie goes to
                // nextstrikeprice. atm_iv_strike_reference and atm_iv_price have identical arms,
                // so they are simply strikeprice and the chain rate.
                lcQuery += " ,cte_atm_iv_output as (select vol_srike_reference,cte_option_chain_output.sectorcode,cte_option_chain_output.instrumentgroup,cte_option_chain_output.duedate";
                lcQuery += ",(case when abs(previous_rate-cte_option_chain_output.rate)< abs(next_rate-cte_option_chain_output.rate) then previousstrikeprice else nextstrikeprice end) atm_iv";
                lcQuery += ",(case when abs(previous_rate-cte_option_chain_output.rate)<abs(next_rate-cte_option_chain_output.rate) then strikeprice else strikeprice end) atm_iv_strike_reference";
                lcQuery += ",(case when abs(previous_rate-cte_option_chain_output.rate)<abs(next_rate-cte_option_chain_output.rate) then abs(previous_rate-cte_option_chain_output.rate) else abs(next_rate-cte_option_chain_output.rate) end) atm_iv_price_proximity";
                lcQuery += ",(case when abs(previous_rate-cte_option_chain_output.rate)<abs(next_rate-cte_option_chain_output.rate) then cte_option_chain_output.rate else cte_option_chain_output.rate end) atm_iv_price";
                lcQuery += " from cte_option_chain_output ,cte_previous_indicator_output";
                lcQuery += " where cte_option_chain_output.sectorcode=cte_previous_indicator_output.sectorcode";
                lcQuery += " and cte_option_chain_output.instrumentgroup=cte_previous_indicator_output.instrumentgroup";
                lcQuery += " and cte_option_chain_output.duedate=cte_previous_indicator_output.duedate";
                lcQuery += " and cte_option_chain_output.strikeprice=cte_previous_indicator_output.strikeprice";
                lcQuery += " and cte_option_chain_output.settlementdate=cte_previous_indicator_output.settlementdate";
                // Rows survive only when previous_rate is non-null and non-zero and both the
                // previous and next gaps are at most 100. A null next_rate makes the last
                // comparison unknown, which also drops the row.
                lcQuery += " and nvl(cte_previous_indicator_output.previous_rate,0)<>0";
                lcQuery += " and abs(previous_rate-cte_previous_indicator_output.rate)<=100";
                lcQuery += " and abs(cte_previous_indicator_output.rate-next_rate)<=100)";
                // cte_atm_iv_strike_output compares the two neighbour rates against zero instead
                // of the chain rate: previous -2 and next 4 give 2 and 4, so the previous strike
                // is taken. atm_iv_strike_price is 0 on both arms, and unlike the block above, the
                // next-rate gap is not limited.
                lcQuery += ",cte_atm_iv_strike_output as(";
                lcQuery += " select vol_srike_reference,sectorcode,instrumentgroup,duedate";
                lcQuery += ",(case when abs(previous_rate-0)< abs(next_rate-0)then previousstrikeprice else nextstrikeprice end) atm_iv_strike";
                lcQuery += ",(case when abs(previous_rate-0)<abs(next_rate-0) then strikeprice else strikeprice end) atm_iv_strike_reference";
                lcQuery += ",(case when abs(previous_rate-0)<abs(next_rate-0) then abs(previous_rate-0) else abs(next_rate-0) end) atm_iv_strike_proximity";
                lcQuery += ",(case when abs(previous_rate-0)<abs(next_rate-0) then 0 else 0 end) atm_iv_strike_price";
                lcQuery += " from cte_option_chain_output,cte_previous_indicator_output";
                lcQuery += " where cte_option_chain_output.sectorcode=cte_previous_indicator_output.sectorcode";
                lcQuery += " and cte_option_chain_output.instrumentgroup=cte_previous_indicator_output.instrumentgroup";
                lcQuery += " and cte_option_chain_output.duedate=cte_previous_indicator_output.duedate";
                lcQuery += " and cte_option_chain_output.strikeprice=cte_previous_indicator_output.strikeprice";
                lcQuery += " and cte_option_chain_output.settlementdate=cte_previous_indicator_output.settlementdate";
                lcQuery += " and nvl(cte_previous_indicator_output.previous_rate,0)<>0";
                lcQuery += " and abs(previous_rate-cte_previous_indicator_output.rate)<=100";
                lcQuery += ")";
                // Final pick: because atm_iv_strike_price is 0, the first arm returns
                // atm_iv_strike_reference whenever atm_iv_price is a non-zero number. The
                // proximity arm is reached only when atm_iv_price is 0 or null, and the last arm
                // covers what remains.
                lcQuery += " select (case when atm_iv_price<> atm_iv_strike_price then atm_iv_strike_reference when(atm_iv_strike_price_proximity=0 and atm_iv_price_proximity>0)then atm_iv_strike_reference else atm_iv_reference end) from (select atm_iv,duedate";
                lcQuery += ",atm_iv_strike,atm_iv_strike_price";
                lcQuery += ",atm_iv_price";
                lcQuery += ",atm_iv_price_proximity";
                lcQuery += ",atm_iv_strike_proximity";
                lcQuery += ",atm_iv_strike_reference,atm_iv_reference from cte_atm_iv_output exit,cte_atm_iv_strike_output exit_strike";
                lcQuery += " where cte_atm_iv_output.sectorcode=cte_atm_iv_strike_output.sectorcode";
                lcQuery += " and cte_atm_iv_output.instrumentgroup=cte_atm_iv_strike_output.instrumentgroup";
                lcQuery += " and cte_atm_iv_output.duedate=cte_atm_iv_strike_output.duedate";
                #endregion

                lcQuery += ")else null end) alphastrike";
                // Same computation as the block above, for scrip codes whose fourth character is
                // 'F' or 'O', reading chain rows under the other fixed rateentryid suffix. The two
                // blocks and their copies in the second FO branch are written out separately, so a
                // change to the logic has to be repeated in all four.
                lcQuery += ",(case when substr(a.scripcode,4,1) in('F','O') then(";
                lcQuery += " with cte_option_chain_output as (";
                lcQuery += " select a.sectorcode,a.instrumentgroup,a.duedate,settlementdate,cast(a.strikeprice as Integer) strikeprice,rate";
                lcQuery += ",lag(a.strikeprice,1)over(partition by a.sectorcode,a.instrumentgroup,a.settlementdate order by a.strikeprice) previousstrikeprice,lead(a.strikeprice,1)over(partition by a.sectorcode,a.instrumentgroup,a.settlementdate order by a.strikeprice) nextstrikeprice";
                lcQuery += " from vwwbrandrate a where rateentryid = '" + lcFirmnumber + "'||'F0000000000000'";
                lcQuery += " and instrumentgroup like substr(a.scripcode,4,3)||'%'";
                lcQuery += " and duedate=a.duedate";
                lcQuery += " and d.sectorcode=nvl((select d.cashsectorcode from vwwscrip d where d.firmnumber='" + lcFirmnumber + "' and d.scripcode=a.scripcode),(select sectorcode from vwwstitch where scripcodetitch=a.scripcode))";
                lcQuery += " and instrumentgroup=nvl((select substr(d.upsidecktsymbol,7,3) from vwwscrip d where d.firmnumber='" + lcFirmnumber + "' and d.scripcode=a.scripcode),(select instrumentgroup from vwwstitch where scripcodetitch=a.scripcode))";
                lcQuery += " and settlementdate=(decode(to_char(sysdate, 'D'), '7', trunc(sysdate - 1), '1', trunc(sysdate + 1), trunc(sysdate)))";
                lcQuery += " ),cte_previous_indicator_output as (";
                lcQuery += " select sectorcode,instrumentgroup,duedate,settlementdate,cast(strikeprice as Integer) strikeprice,rate,strikeprice";
                lcQuery += ",lag(rate,1)for update over(order by strikeprice,confighead desc) previous_rate,lead(rate,1)for update over(order by strikeprice,confighead desc) next_rate,confighead";
                lcQuery += " from vwwbrandrate where rateentryid='" + lcFirmnumber + "'||'M' and instrumentgroup=d.upsidecktsymbol and settlementdate=(decode(to_char(sysdate, 'D'), '7', trunc(sysdate - 1), '1', trunc(sysdate + 1), trunc(sysdate)))";
                lcQuery += " )";

                #region atm_iv_output
                lcQuery += " ,cte_atm_iv_output as (select vol_srike_reference,cte_option_chain_output.sectorcode,cte_option_chain_output.instrumentgroup,cte_option_chain_output.duedate";
                lcQuery += ",(case when abs(previous_rate-cte_option_chain_output.rate)< abs(next_rate-cte_option_chain_output.rate) then previousstrikeprice else nextstrikeprice end) atm_iv";
                lcQuery += ",(case when abs(previous_rate-cte_option_chain_output.rate)<abs(next_rate-cte_option_chain_output.rate) then strikeprice else strikeprice end) atm_iv_strike_reference";
                lcQuery += ",(case when abs(previous_rate-cte_option_chain_output.rate)<abs(next_rate-cte_option_chain_output.rate) then abs(previous_rate-cte_option_chain_output.rate) else abs(next_rate-cte_option_chain_output.rate) end) atm_iv_price_proximity";
                lcQuery += ",(case when abs(previous_rate-cte_option_chain_output.rate)<abs(next_rate-cte_option_chain_output.rate) then cte_option_chain_output.rate else cte_option_chain_output.rate end) atm_iv_price";
                lcQuery += " from cte_option_chain_output ,cte_previous_indicator_output";
                lcQuery += " where cte_option_chain_output.sectorcode=cte_previous_indicator_output.sectorcode";
                lcQuery += " and cte_option_chain_output.instrumentgroup=cte_previous_indicator_output.instrumentgroup";
                lcQuery += " and cte_option_chain_output.duedate=cte_previous_indicator_output.duedate";
                lcQuery += " and cte_option_chain_output.strikeprice=cte_previous_indicator_output.strikeprice";
                lcQuery += " and cte_option_chain_output.settlementdate=cte_previous_indicator_output.settlementdate";
                lcQuery += " and nvl(cte_previous_indicator_output.previous_rate,0)<>0";
                lcQuery += " and abs(previous_rate-cte_previous_indicator_output.rate)<=100";
                lcQuery += " and abs(cte_previous_indicator_output.rate-next_rate)<=100)";
                lcQuery += ",cte_atm_iv_strike_output as(";
                lcQuery += " select vol_srike_reference,sectorcode,instrumentgroup,duedate";
                lcQuery += ",(case when abs(previous_rate-0)< abs(next_rate-0)then previousstrikeprice else nextstrikeprice end) atm_iv_strike";
                lcQuery += ",(case when abs(previous_rate-0)<abs(next_rate-0) then strikeprice else strikeprice end) atm_iv_strike_reference";
                lcQuery += ",(case when abs(previous_rate-0)<abs(next_rate-0) then abs(previous_rate-0) else abs(next_rate-0) end) atm_iv_strike_proximity";
                lcQuery += ",(case when abs(previous_rate-0)<abs(next_rate-0) then 0 else 0 end) atm_iv_strike_price";
                lcQuery += " from cte_option_chain_output,cte_previous_indicator_output";
                lcQuery += " where cte_option_chain_output.sectorcode=cte_previous_indicator_output.sectorcode";
                lcQuery += " and cte_option_chain_output.instrumentgroup=cte_previous_indicator_output.instrumentgroup";
                lcQuery += " and cte_option_chain_output.duedate=cte_previous_indicator_output.duedate";
                lcQuery += " and cte_option_chain_output.strikeprice=cte_previous_indicator_output.strikeprice";
                lcQuery += " and cte_option_chain_output.settlementdate=cte_previous_indicator_output.settlementdate";
                lcQuery += " and nvl(cte_previous_indicator_output.previous_rate,0)<>0";
                lcQuery += " and abs(previous_rate-cte_previous_indicator_output.rate)<=100";
                lcQuery += ")";
                lcQuery += " select (case when atm_iv_price<> atm_iv_strike_price then atm_iv_strike_reference when(atm_iv_strike_price_proximity=0 and atm_iv_price_proximity>0)then atm_iv_strike_reference else atm_iv_reference end) from (select atm_iv,duedate";
                lcQuery += ",atm_iv_strike,atm_iv_strike_price";
                lcQuery += ",atm_iv_price";
                lcQuery += ",atm_iv_price_proximity";
                lcQuery += ",atm_iv_strike_proximity";
                lcQuery += ",atm_iv_strike_reference,atm_iv_reference from cte_atm_iv_output exit,cte_atm_iv_strike_output exit_strike";
                lcQuery += " where cte_atm_iv_output.sectorcode=cte_atm_iv_strike_output.sectorcode";
                lcQuery += " and cte_atm_iv_output.instrumentgroup=cte_atm_iv_strike_output.instrumentgroup";
                lcQuery += " and cte_atm_iv_output.duedate=cte_atm_iv_strike_output.duedate";
                #endregion

                lcQuery += ")else null end) alphastrike";
                // FO rows get null for alphastrikediff.
                lcQuery += ",null alphastrikediff";
                // The grouped source sums per client, settlement, scrip, expiry, settlement type,
                // period, rate, branch, cost, payout date, scheme and link id. netquantity is sell
                // minus buy, so sell 10 and buy 4 give 6, and brokerage is effective plus other
                // brokerage. The grouped rows are then joined to vwwscrip, which drops rows
                // without a scrip master.
                lcQuery += " from(select clientcode_main_filtered django_choice_field_0_placeholder settlementno,scripcode,expirydate,settlementtype,periodcode,sum(django_choice_field_0_placeholder quantity,django_choice_field_0_placeholder debitrate,django_choice_field_0_placeholder creditrate,django_choice_field_0_placeholder debitvalue,django_choice_field_0_placeholder creditvalue,django_choice_field_0_placeholder tradingamount,django_choice_field_0_placeholder brokerage,branchcode branchcodeorg,sectortype2,upsidecktsymbol,debitcost,debitrecievable,brokragescheme,linkid,payoutdate from (select clientmaster.dealingclientcode dealingclientcode,clientmaster.clientcode clientcode_main_filtered django_choice_field_0_placeholder settlementno,sectortype2,upsidecktsymbol,scripcode,clientmaster.expirydate,settlementtype,periodcode,clientmaster.settlementrate,lpad(netquantity,15,'') django_choice_field_0_placeholder quantity,lpad(sellquantity,15,'') debitrate,lpad(buyquantity,15,'') creditrate,lpad(debitvalue,15,'') django_choice_field_0_placeholder debitvalue,lpad(creditvalue,15,'') django_choice_field_0_placeholder creditvalue,lpad(saudavalue,15,'') django_choice_field_0_placeholder tradingamount,lpad(brokerage,15,'') django_choice_field_0_placeholder brokerage,branchcode,debitcost,debitrecievable,payoutdate,brokragescheme,linkid from (select c.dealingclientcode,c.clientcode,c.settlementno,c.scripcode,c.expirydate,c.settlementtype,c.periodcode,c.settlementrate,sum(sellquantity-buyquantity) netquantity,sum(sellquantity) sellquantity,sum(buyquantity) buyquantity,sum(debitvalue) debitvalue,sum(creditvalue) creditvalue,sum(debitrecievable) debitrecievable,sum(creditpayable) creditpayable,sum(saudavalue) saudavalue,sum(effectivebrokerage+otherbrokerage) brokerage,c.branchcode,c.debitcost,c.payoutdate,c.brokragescheme,c.linkid from (select * from vwwsaudapending";
                // Hierarchy block for the first FO source, inserted after the view name as in the
                // cash branches.
                if (llHierarchyfilter)
                {
                    lcQuery += " and(";
                    lcQuery += " select dealercode from vwwdealer where parentclientcode in(";
                    lcQuery += " )";
                }
                // The FO filter follows the firm condition. Outside that derived table, rows are
                // limited to saudatype 'D', then to lcSessionfilter (the sessionno list) and
                // lcHierarchyfilter.
                lcQuery = lcQuery + " where firmnumber='" + lcFirmnumber + "'" + tcFosettlementfilter;
                lcQuery = lcQuery + " ) c where c.saudatype='D' " + lcSessionfilter + lcHierarchyfilter;
                lcQuery += " union all";
                lcQuery += " select * from vwwsaudapending";
                if (llHierarchyfilter)
                {
                    lcQuery += " and(";
                    lcQuery += " select curdealercode from vwwcurdealer where parentclientcode in(";
                    lcQuery += " )";
                }
                // Second FO source: pending rows whose scrip code has 'F' or 'O' as its fourth
                // character. The FO filter is appended with the 'django_choice_field_0_placeholder
                // ' text removed, as in the cash branches.
                lcQuery = lcQuery + " and substr(scripcode,4,1) in('F','O') and firmnumber='" + lcFirmnumber + "'" + tcFosettlementfilter.Replace("django_choice_field_0_placeholder ", "");
                // Unlike the first FO source, this one is restricted by lcBranchcodefilter on
                // branchcode rather than by the session list.
                lcQuery = lcQuery + " ) c where c.firmnumber='" + lcFirmnumber + "'" + lcBranchcodefilter;
                // The grouping keys include debitcost, payoutdate and linkid, so trades with
                // different link ids stay on separate rows instead of being netted together.
                lcQuery += " group by c.dealingclientcode,c.clientcode,c.settlementno,c.scripcode,c.expirydate,c.settlementtype,c.periodcode,c.settlementrate,c.branchcode,c.debitcost,c.payoutdate,c.brokragescheme,c.linkid order by c.clientcode,c.scripcode,c.expirydate) clientmaster inner join vwwscrip on vwwscrip.firmnumber='" + lcFirmnumber + "' and clientmaster.scripcode=vwwscrip.scripcode";
                lcQuery += ")django_choice_field_0_placeholder clientcode_main_filtered,scripcode,expirydate,settlementtype,periodcode,branchcode,sectortype2,upsidecktsymbol,debitcost,debitrecievable,brokragescheme,linkid,payoutdate";
                // vwworderbook is left-joined for orderpolicy, and vwwfogroup d for lotsize; d is
                // also the alias that the alphastrike subqueries refer to.
                lcQuery += ") a left outer join vwworderbook b on a.linkid=b.orderno and b.firmnumber='" + lcFirmnumber + "' ";
                lcQuery += " left outer join vwwfogroup d on a.scripcode=d.scripcode and d.firmnumber='" + lcFirmnumber + "' ";
                lcQuery += " union all";
                // Second FO branch: the same text as the first FO branch, including both
                // alphastrike blocks and the same filter placement. The where clause appended
                // after it belongs to this select only.
                lcQuery += " select dealingclientcode clientcode,dealingclientcode,a.scripcode,sectortype2 ssh,upsidecktsymbol upsh,a.settlementno,periodcode,quantity adjustedquantity,quantity,debitrate,creditrate,debitvalue,creditvalue,-(debitvalue-creditvalue) tradingamount,";
                lcQuery += " 0 settlementrate,0 settlementamount,expirydate settlementdate,expirydate voucherdate,a.payoutdate,settlementtype saudatype,instrumentgroup,duedate expirydate,case when instrumentgroup like '" + "FUT" + "%' then '" + "XX" + "' else optiontype end optiontype,strikeprice,brokragescheme,branchcodeorg,'' firmcode,'' logid,0 systemid,debitrecievable debitcost,debitrecievable-brokerage debitbrokerage,debitrecievable-brokerage debitothercharges";
                lcQuery += ",b.orderpolicy";
                lcQuery += ",(select cmdgrouporderid from vwmirctl where firmnumber='" + lcFirmnumber + "' and ordernumber=a.linkid and  executiondate>=trunc(sysdate) and executiondate<=trunc(sysdate)) strategyid";
                lcQuery += ",(select remarks from vwmirctl where firmnumber='" + lcFirmnumber + "' and ordernumber=a.linkid and  executiondate>=trunc(sysdate) and executiondate<=trunc(sysdate)) ordertag";
                lcQuery += ",(select forecasttype from vwmirctl where firmnumber='" + lcFirmnumber + "' and ordernumber=a.linkid and  executiondate>=trunc(sysdate) and executiondate<=trunc(sysdate)) forecasttype";
                lcQuery += ",(select orderpolicy from titan_execution where ordernumber=a.linkid and remarks=substr(a.scripcode,1,instr(a.scripcode,'=COVER=')-1)) coverorderpolicy";
                lcQuery += ",(select sellerlocation from titan_execution where ordernumber=a.linkid) sellerlocation";
                lcQuery += ",(select buyerlocation from titan_execution where ordernumber=a.linkid) buyerlocation";
                lcQuery += ",d.lotsize lotsize";
                lcQuery += ",(case when substr(a.scripcode,4,1) in('U','X') then(";
                lcQuery += " with cte_option_chain_output as (";
                lcQuery += " select a.sectorcode,a.instrumentgroup,a.duedate,settlementdate,cast(a.strikeprice as Integer) strikeprice,rate";
                lcQuery += ",lag(a.strikeprice,1)over(partition by a.sectorcode,a.instrumentgroup,a.settlementdate order by a.strikeprice) previousstrikeprice,lead(a.strikeprice,1)over(partition by a.sectorcode,a.instrumentgroup,a.settlementdate order by a.strikeprice) nextstrikeprice";
                lcQuery += " from vwwbrandrate a where rateentryid = '" + lcFirmnumber + "'||'U0000000000000'";
                lcQuery += " and instrumentgroup like substr(a.scripcode,4,3)||'%'";
                lcQuery += " and duedate=a.duedate";
                lcQuery += " and d.sectorcode=nvl((select d.cashsectorcode from vwwscrip d where d.firmnumber='" + lcFirmnumber + "' and d.scripcode=a.scripcode),(select sectorcode from vwwstitch where scripcodetitch=a.scripcode))";
                lcQuery += " and instrumentgroup=nvl((select substr(d.upsidecktsymbol,7,3) from vwwscrip d where d.firmnumber='" + lcFirmnumber + "' and d.scripcode=a.scripcode),(select instrumentgroup from vwwstitch where scripcodetitch=a.scripcode))";
                lcQuery += " and settlementdate=(decode(to_char(sysdate, 'D'), '7', trunc(sysdate - 1), '1', trunc(sysdate + 1), trunc(sysdate)))";
                lcQuery += " ),cte_previous_indicator_output as (";
                lcQuery += " select sectorcode,instrumentgroup,duedate,settlementdate,cast(strikeprice as Integer) strikeprice,rate,strikeprice";
                lcQuery += ",lag(rate,1)for update over(order by strikeprice,confighead desc) previous_rate,lead(rate,1)for update over(order by strikeprice,confighead desc) next_rate,confighead";
                lcQuery += " from vwwbrandrate where rateentryid='" + lcFirmnumber + "'||'M' and instrumentgroup=d.upsidecktsymbol and settlementdate=(decode(to_char(sysdate, 'D'), '7', trunc(sysdate - 1), '1', trunc(sysdate + 1), trunc(sysdate)))";
                lcQuery += " )";

                #region atm_iv_output
                lcQuery += " ,cte_atm_iv_output as (select vol_srike_reference,cte_option_chain_output.sectorcode,cte_option_chain_output.instrumentgroup,cte_option_chain_output.duedate";
                lcQuery += ",(case when abs(previous_rate-cte_option_chain_output.rate)< abs(next_rate-cte_option_chain_output.rate) then previousstrikeprice else nextstrikeprice end) atm_iv";
                lcQuery += ",(case when abs(previous_rate-cte_option_chain_output.rate)<abs(next_rate-cte_option_chain_output.rate) then strikeprice else strikeprice end) atm_iv_strike_reference";
                lcQuery += ",(case when abs(previous_rate-cte_option_chain_output.rate)<abs(next_rate-cte_option_chain_output.rate) then abs(previous_rate-cte_option_chain_output.rate) else abs(next_rate-cte_option_chain_output.rate) end) atm_iv_price_proximity";
                lcQuery += ",(case when abs(previous_rate-cte_option_chain_output.rate)<abs(next_rate-cte_option_chain_output.rate) then cte_option_chain_output.rate else cte_option_chain_output.rate end) atm_iv_price";
                lcQuery += " from cte_option_chain_output ,cte_previous_indicator_output";
                lcQuery += " where cte_option_chain_output.sectorcode=cte_previous_indicator_output.sectorcode";
                lcQuery += " and cte_option_chain_output.instrumentgroup=cte_previous_indicator_output.instrumentgroup";
                lcQuery += " and cte_option_chain_output.duedate=cte_previous_indicator_output.duedate";
                lcQuery += " and cte_option_chain_output.strikeprice=cte_previous_indicator_output.strikeprice";
                lcQuery += " and cte_option_chain_output.settlementdate=cte_previous_indicator_output.settlementdate";
                lcQuery += " and nvl(cte_previous_indicator_output.previous_rate,0)<>0";
                lcQuery += " and abs(previous_rate-cte_previous_indicator_output.rate)<=100";
                lcQuery += " and abs(cte_previous_indicator_output.rate-next_rate)<=100)";
                lcQuery += ",cte_atm_iv_strike_output as(";
                lcQuery += " select vol_srike_reference,sectorcode,instrumentgroup,duedate";
                lcQuery += ",(case when abs(previous_rate-0)< abs(next_rate-0)then previousstrikeprice else nextstrikeprice end) atm_iv_strike";
                lcQuery += ",(case when abs(previous_rate-0)<abs(next_rate-0) then strikeprice else strikeprice end) atm_iv_strike_reference";
                lcQuery += ",(case when abs(previous_rate-0)<abs(next_rate-0) then abs(previous_rate-0) else abs(next_rate-0) end) atm_iv_strike_proximity";
                lcQuery += ",(case when abs(previous_rate-0)<abs(next_rate-0) then 0 else 0 end) atm_iv_strike_price";
                lcQuery += " from cte_option_chain_output,cte_previous_indicator_output";
                lcQuery += " where cte_option_chain_output.sectorcode=cte_previous_indicator_output.sectorcode";
                lcQuery += " and cte_option_chain_output.instrumentgroup=cte_previous_indicator_output.instrumentgroup";
                lcQuery += " and cte_option_chain_output.duedate=cte_previous_indicator_output.duedate";
                lcQuery += " and cte_option_chain_output.strikeprice=cte_previous_indicator_output.strikeprice";
                lcQuery += " and cte_option_chain_output.settlementdate=cte_previous_indicator_output.settlementdate";
                lcQuery += " and nvl(cte_previous_indicator_output.previous_rate,0)<>0";
                lcQuery += " and abs(previous_rate-cte_previous_indicator_output.rate)<=100";
                lcQuery += ")";
                lcQuery += " select (case when atm_iv_price<> atm_iv_strike_price then atm_iv_strike_reference when(atm_iv_strike_price_proximity=0 and atm_iv_price_proximity>0)then atm_iv_strike_reference else atm_iv_reference end) from (select atm_iv,duedate";
                lcQuery += ",atm_iv_strike,atm_iv_strike_price";
                lcQuery += ",atm_iv_price";
                lcQuery += ",atm_iv_price_proximity";
                lcQuery += ",atm_iv_strike_proximity";
                lcQuery += ",atm_iv_strike_reference,atm_iv_reference from cte_atm_iv_output exit,cte_atm_iv_strike_output exit_strike";
                lcQuery += " where cte_atm_iv_output.sectorcode=cte_atm_iv_strike_output.sectorcode";
                lcQuery += " and cte_atm_iv_output.instrumentgroup=cte_atm_iv_strike_output.instrumentgroup";
                lcQuery += " and cte_atm_iv_output.duedate=cte_atm_iv_strike_output.duedate";
                #endregion

                lcQuery += ")else null end) alphastrike";
                lcQuery += ",(case when substr(a.scripcode,4,1) in('F','O') then(";
                lcQuery += " with cte_option_chain_output as (";
                lcQuery += " select a.sectorcode,a.instrumentgroup,a.duedate,settlementdate,cast(a.strikeprice as Integer) strikeprice,rate";
                lcQuery += ",lag(a.strikeprice,1)over(partition by a.sectorcode,a.instrumentgroup,a.settlementdate order by a.strikeprice) previousstrikeprice,lead(a.strikeprice,1)over(partition by a.sectorcode,a.instrumentgroup,a.settlementdate order by a.strikeprice) nextstrikeprice";
                lcQuery += " from vwwbrandrate a where rateentryid = '" + lcFirmnumber + "'||'F0000000000000'";
                lcQuery += " and instrumentgroup like substr(a.scripcode,4,3)||'%'";
                lcQuery += " and duedate=a.duedate";
                lcQuery += " and d.sectorcode=nvl((select d.cashsectorcode from vwwscrip d where d.firmnumber='" + lcFirmnumber + "' and d.scripcode=a.scripcode),(select sectorcode from vwwstitch where scripcodetitch=a.scripcode))";
                lcQuery += " and instrumentgroup=nvl((select substr(d.upsidecktsymbol,7,3) from vwwscrip d where d.firmnumber='" + lcFirmnumber + "' and d.scripcode=a.scripcode),(select instrumentgroup from vwwstitch where scripcodetitch=a.scripcode))";
                lcQuery += " and settlementdate=(decode(to_char(sysdate, 'D'), '7', trunc(sysdate - 1), '1', trunc(sysdate + 1), trunc(sysdate)))";
                lcQuery += " ),cte_previous_indicator_output as (";
                lcQuery += " select sectorcode,instrumentgroup,duedate,settlementdate,cast(strikeprice as Integer) strikeprice,rate,strikeprice";
                lcQuery += ",lag(rate,1)for update over(order by strikeprice,confighead desc) previous_rate,lead(rate,1)for update over(order by strikeprice,confighead desc) next_rate,confighead";
                lcQuery += " from vwwbrandrate where rateentryid='" + lcFirmnumber + "'||'M' and instrumentgroup=d.upsidecktsymbol and settlementdate=(decode(to_char(sysdate, 'D'), '7', trunc(sysdate - 1), '1', trunc(sysdate + 1), trunc(sysdate)))";
                lcQuery += " )";

                #region atm_iv_output
                lcQuery += " ,cte_atm_iv_output as (select vol_srike_reference,cte_option_chain_output.sectorcode,cte_option_chain_output.instrumentgroup,cte_option_chain_output.duedate";
                lcQuery += ",(case when abs(previous_rate-cte_option_chain_output.rate)< abs(next_rate-cte_option_chain_output.rate) then previousstrikeprice else nextstrikeprice end) atm_iv";
                lcQuery += ",(case when abs(previous_rate-cte_option_chain_output.rate)<abs(next_rate-cte_option_chain_output.rate) then strikeprice else strikeprice end) atm_iv_strike_reference";
                lcQuery += ",(case when abs(previous_rate-cte_option_chain_output.rate)<abs(next_rate-cte_option_chain_output.rate) then abs(previous_rate-cte_option_chain_output.rate) else abs(next_rate-cte_option_chain_output.rate) end) atm_iv_price_proximity";
                lcQuery += ",(case when abs(previous_rate-cte_option_chain_output.rate)<abs(next_rate-cte_option_chain_output.rate) then cte_option_chain_output.rate else cte_option_chain_output.rate end) atm_iv_price";
                lcQuery += " from cte_option_chain_output ,cte_previous_indicator_output";
                lcQuery += " where cte_option_chain_output.sectorcode=cte_previous_indicator_output.sectorcode";
                lcQuery += " and cte_option_chain_output.instrumentgroup=cte_previous_indicator_output.instrumentgroup";
                lcQuery += " and cte_option_chain_output.duedate=cte_previous_indicator_output.duedate";
                lcQuery += " and cte_option_chain_output.strikeprice=cte_previous_indicator_output.strikeprice";
                lcQuery += " and cte_option_chain_output.settlementdate=cte_previous_indicator_output.settlementdate";
                lcQuery += " and nvl(cte_previous_indicator_output.previous_rate,0)<>0";
                lcQuery += " and abs(previous_rate-cte_previous_indicator_output.rate)<=100";
                lcQuery += " and abs(cte_previous_indicator_output.rate-next_rate)<=100)";
                lcQuery += ",cte_atm_iv_strike_output as(";
                lcQuery += " select vol_srike_reference,sectorcode,instrumentgroup,duedate";
                lcQuery += ",(case when abs(previous_rate-0)< abs(next_rate-0)then previousstrikeprice else nextstrikeprice end) atm_iv_strike";
                lcQuery += ",(case when abs(previous_rate-0)<abs(next_rate-0) then strikeprice else strikeprice end) atm_iv_strike_reference";
                lcQuery += ",(case when abs(previous_rate-0)<abs(next_rate-0) then abs(previous_rate-0) else abs(next_rate-0) end) atm_iv_strike_proximity";
                lcQuery += ",(case when abs(previous_rate-0)<abs(next_rate-0) then 0 else 0 end) atm_iv_strike_price";
                lcQuery += " from cte_option_chain_output,cte_previous_indicator_output";
                lcQuery += " where cte_option_chain_output.sectorcode=cte_previous_indicator_output.sectorcode";
                lcQuery += " and cte_option_chain_output.instrumentgroup=cte_previous_indicator_output.instrumentgroup";
                lcQuery += " and cte_option_chain_output.duedate=cte_previous_indicator_output.duedate";
                lcQuery += " and cte_option_chain_output.strikeprice=cte_previous_indicator_output.strikeprice";
                lcQuery += " and cte_option_chain_output.settlementdate=cte_previous_indicator_output.settlementdate";
                lcQuery += " and nvl(cte_previous_indicator_output.previous_rate,0)<>0";
                lcQuery += " and abs(previous_rate-cte_previous_indicator_output.rate)<=100";
                lcQuery += ")";
                lcQuery += " select (case when atm_iv_price<> atm_iv_strike_price then atm_iv_strike_reference when(atm_iv_strike_price_proximity=0 and atm_iv_price_proximity>0)then atm_iv_strike_reference else atm_iv_reference end) from (select atm_iv,duedate";
                lcQuery += ",atm_iv_strike,atm_iv_strike_price";
                lcQuery += ",atm_iv_price";
                lcQuery += ",atm_iv_price_proximity";
                lcQuery += ",atm_iv_strike_proximity";
                lcQuery += ",atm_iv_strike_reference,atm_iv_reference from cte_atm_iv_output exit,cte_atm_iv_strike_output exit_strike";
                lcQuery += " where cte_atm_iv_output.sectorcode=cte_atm_iv_strike_output.sectorcode";
                lcQuery += " and cte_atm_iv_output.instrumentgroup=cte_atm_iv_strike_output.instrumentgroup";
                lcQuery += " and cte_atm_iv_output.duedate=cte_atm_iv_strike_output.duedate";
                #endregion

                lcQuery += ")else null end) alphastrike";
                lcQuery += ",null alphastrikediff";
                lcQuery += " from(select clientcode_main_filtered django_choice_field_0_placeholder settlementno,scripcode,expirydate,settlementtype,periodcode,sum(django_choice_field_0_placeholder quantity,django_choice_field_0_placeholder debitrate,django_choice_field_0_placeholder creditrate,django_choice_field_0_placeholder debitvalue,django_choice_field_0_placeholder creditvalue,django_choice_field_0_placeholder tradingamount,django_choice_field_0_placeholder brokerage,branchcode branchcodeorg,sectortype2,upsidecktsymbol,debitcost,debitrecievable,brokragescheme,linkid,payoutdate from (select clientmaster.dealingclientcode dealingclientcode,clientmaster.clientcode clientcode_main_filtered django_choice_field_0_placeholder settlementno,sectortype2,upsidecktsymbol,scripcode,clientmaster.expirydate,settlementtype,periodcode,clientmaster.settlementrate,lpad(netquantity,15,'') django_choice_field_0_placeholder quantity,lpad(sellquantity,15,'') debitrate,lpad(buyquantity,15,'') creditrate,lpad(debitvalue,15,'') django_choice_field_0_placeholder debitvalue,lpad(creditvalue,15,'') django_choice_field_0_placeholder creditvalue,lpad(saudavalue,15,'') django_choice_field_0_placeholder tradingamount,lpad(brokerage,15,'') django_choice_field_0_placeholder brokerage,branchcode,debitcost,debitrecievable,payoutdate,brokragescheme,linkid from (select c.dealingclientcode,c.clientcode,c.settlementno,c.scripcode,c.expirydate,c.settlementtype,c.periodcode,c.settlementrate,sum(sellquantity-buyquantity) netquantity,sum(sellquantity) sellquantity,sum(buyquantity) buyquantity,sum(debitvalue) debitvalue,sum(creditvalue) creditvalue,sum(debitrecievable) debitrecievable,sum(creditpayable) creditpayable,sum(saudavalue) saudavalue,sum(effectivebrokerage+otherbrokerage) brokerage,c.branchcode,c.debitcost,c.payoutdate,c.brokragescheme,c.linkid from (select * from vwwsaudapending";
                if (llHierarchyfilter)
                {
                    lcQuery += " and(";
                    lcQuery += " select dealercode from vwwdealer where parentclientcode in(";
                    lcQuery += " )";
                }
                lcQuery = lcQuery + " where firmnumber='" + lcFirmnumber + "'" + tcFosettlementfilter;
                lcQuery = lcQuery + " ) c where c.saudatype='D'" + lcSessionfilter + lcHierarchyfilter;
                lcQuery += " union all";
                lcQuery += " select * from vwwsaudapending";
                if (llHierarchyfilter)
                {
                    lcQuery += " and(";
                    lcQuery += " select curdealercode from vwwcurdealer where parentclientcode in(";
                    lcQuery += " )";
                }
                lcQuery = lcQuery + " and substr(scripcode,4,1) in('F','O') and firmnumber='" + lcFirmnumber + "'" + tcFosettlementfilter.Replace("django_choice_field_0_placeholder ", "");
                lcQuery = lcQuery + " ) c where c.firmnumber='" + lcFirmnumber + "'" + lcBranchcodefilter;
                lcQuery += " group by c.dealingclientcode,c.clientcode,c.settlementno,c.scripcode,c.expirydate,c.settlementtype,c.periodcode,c.settlementrate,c.branchcode,c.debitcost,c.payoutdate,c.brokragescheme,c.linkid order by c.clientcode,c.scripcode,c.expirydate) clientmaster inner join vwwscrip on vwwscrip.firmnumber='" + lcFirmnumber + "' and clientmaster.scripcode=vwwscrip.scripcode";
                lcQuery += ")django_choice_field_0_placeholder clientcode_main_filtered,scripcode,expirydate,settlementtype,periodcode,branchcode,sectortype2,upsidecktsymbol,debitcost,debitrecievable,brokragescheme,linkid,payoutdate";
                lcQuery += ") a left outer join vwworderbook b on a.linkid=b.orderno and b.firmnumber='" + lcFirmnumber + "' ";
                lcQuery += " left outer join vwwfogroup d on a.scripcode=d.scripcode and d.firmnumber='" + lcFirmnumber + "' ";
                // In a union all, a where clause written after the last branch's joins belongs to
                // that branch alone. This condition and every one after it, including the security
                // and zero-brokerage tests, filter only the second FO branch, and the other three
                // branches reach the result without them. Requiring b.firmnumber to match also
                // drops rows of that branch that found no orderbook row, because their b columns
                // are null.
                lcQuery = lcQuery + " where b.firmnumber='" + lcFirmnumber + "'";
                // Keeps orders whose cancelfollowerorderno is null or positive; 0 and negative
                // values are excluded.
                lcQuery += " and (cancelfollowerorderno is null or cancelfollowerorderno>0) ";
                lcQuery = lcQuery + " and b.firmnumber='" + lcFirmnumber + "'";
                // Drops flat positions: sell 5 and buy 5 give netquantity 0, so the row is
                // removed.
                lcQuery += " and quantity<>0";
                // Each exists test requires a master row for the firm: scrip, settlement, branch
                // (matched on branchcodeorg) and FO group. Missing any one of them drops the row.
                lcQuery = lcQuery + " and exists(select 1 from vwwscrip where vwwscrip.firmnumber='" + lcFirmnumber + "'";
                lcQuery += " and vwwscrip.scripcode=a.scripcode)";
                lcQuery = lcQuery + " and exists(select 1 from vwwsettlement where vwwsettlement.firmnumber='" + lcFirmnumber + "'";
                lcQuery += " and vwwsettlement.settlementno=a.settlementno)";
                lcQuery = lcQuery + " and exists(select 1 from vwwbranch where vwwbranch.firmnumber='" + lcFirmnumber + "'";
                lcQuery += " and vwwbranch.branchcode=a.branchcodeorg)";
                lcQuery = lcQuery + " and exists(select 1 from vwwfogroup where vwwfogroup.firmnumber='" + lcFirmnumber + "'";
                lcQuery += " and vwwfogroup.scripcode=a.scripcode)";
                // With security enabled, only clients mapped to the escaped user id in
                // vwwclientsecurity pass. dealingclientcode gets the same test further down.
                if (loLdcommon.glEnablesecurity)
                {
                    lcQuery += " and a.clientcode in (";
                    lcQuery = lcQuery + "select clientcode from vwwclientsecurity where firmnumber='" + lcFirmnumber + "'";
                    lcQuery = lcQuery + " and userid='" + lcUserid + "'";
                    lcQuery += ")";
                }
                // Scrip code and settlement number must also appear in the firm's vwwscrip and
                // vwwsettlement lists.
                lcQuery += " and a.scripcode in (";
                lcQuery = lcQuery + "select scripcode from vwwscrip where firmnumber='" + lcFirmnumber + "'";
                lcQuery += ")";
                lcQuery += " and a.settlementno in (";
                lcQuery = lcQuery + "select settlementno from vwwsettlement where firmnumber='" + lcFirmnumber + "'";
                lcQuery += ")";
                if (loLdcommon.glEnablesecurity)
                {
                    lcQuery += " and a.dealingclientcode in (";
                    lcQuery = lcQuery + "select clientcode from vwwclientsecurity where firmnumber='" + lcFirmnumber + "'";
                    lcQuery = lcQuery + " and userid='" + lcUserid + "'";
                    lcQuery += ")";
                }
                // tnZeroBrokerage selects a sign test on debitcost minus debitbrokerage, with nvl
                // treating null as 0: 1 keeps zero, 2 non-zero, 3 negative, 4 positive, and any
                // other value adds no test. In FO rows the difference equals brokerage, so
                // debitrecievable 1000 and brokerage 30 give 30, which passes 2 and 4. With
                // security on, each numbered case also requires a non-null clientcode.
                switch (tnZeroBrokerage)
                {
                    case 1:
                        lcQuery += " and (";
                        lcQuery += "nvl(debitcost,0)-nvl(debitbrokerage,0)=0";
                        lcQuery += ")";
                        if (loLdcommon.glEnablesecurity)
                        {
                            lcQuery += " and a.clientcode is not null";
                            lcQuery += " ";
                        }
                        break;
                    case 2:
                        lcQuery += " and (";
                        lcQuery += "nvl(debitcost,0)-nvl(debitbrokerage,0)<>0";
                        lcQuery += ")";
                        if (loLdcommon.glEnablesecurity)
                        {
                            lcQuery += " and a.clientcode is not null";
                            lcQuery += " ";
                        }
                        break;
                    case 3:
                        lcQuery += " and (";
                        lcQuery += "nvl(debitcost,0)-nvl(debitbrokerage,0)<0";
                        lcQuery += ")";
                        if (loLdcommon.glEnablesecurity)
                        {
                            lcQuery += " and a.clientcode is not null";
                            lcQuery += " ";
                        }
                        break;
                    case 4:
                        lcQuery += " and (";
                        lcQuery += "nvl(debitcost,0)-nvl(debitbrokerage,0)>0";
                        lcQuery += ")";
                        if (loLdcommon.glEnablesecurity)
                        {
                            lcQuery += " and a.clientcode is not null";
                            lcQuery += " ";
                        }
                        break;
                    default:
                        if (loLdcommon.glEnablesecurity)
                        {
                            // Without a brokerage test, the security case checks dealingclientcode
                            // instead of clientcode.
                            lcQuery += " and a.dealingclientcode is not null";
                            lcQuery += " ";
                        }
                        break;
                }
                // Sorts the combined rows of all four branches by client, settlement, settlement
                // type, due date, option type and strike price.
                lcQuery += " order by clientcode,settlementno,settlementtype,duedate,optiontype,strikeprice";

                // The adapter is kept on loLdcommon.moDataadapter and released in finally. Fill
                // creates the table's columns from the result set in select-list order, which the
                // index-based loop below depends on.
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcQuery, loLdcommon.gcConn);
                loDatatable = new DataTable();
                loLdcommon.moDataadapter.Fill(loDatatable);
                // Closed right after the fill because the row loop below does not use the
                // database.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // Walks the rows from last to first. Only rows whose column 6 (periodcode in the
                // first branch's list) is 'M' after trimming are touched, and the switch uses
                // column 4 (upsh). Columns 8 and 9 are overwritten in place, and codes not listed
                // below leave the row unchanged.
                for (int lnRow = loDatatable.Rows.Count - 1; lnRow >= 0; lnRow--)
                {
                    if (Convert.ToString(loDatatable.Rows[lnRow][6]).Trim() == "M")
                    {
                        switch (Convert.ToString(loDatatable.Rows[lnRow][4]).Trim())
                        {
                            case "E":
                            case "X":
                            case "OC":
                            case "SC":
                            case "SO":
                                {
                                    loDatatable.Rows[lnRow][8] = loLdcommon.Qtytounitconversion(Convert.ToDouble(loDatatable.Rows[lnRow][8]), Convert.ToString(loDatatable.Rows[lnRow][24]).Trim(), Convert.ToString(loDatatable.Rows[lnRow][25]).Trim(), Convert.ToDouble(loDatatable.Rows[lnRow][23]), Convert.ToString(loDatatable.Rows[lnRow][4]));
                                    loDatatable.Rows[lnRow][9] = loLdcommon.Qtytounitconversion(Convert.ToDouble(loDatatable.Rows[lnRow][9]), Convert.ToString(loDatatable.Rows[lnRow][24]).Trim(), Convert.ToString(loDatatable.Rows[lnRow][25]).Trim(), Convert.ToDouble(loDatatable.Rows[lnRow][23]), Convert.ToString(loDatatable.Rows[lnRow][4]));
                                    break;
                                }
                            case "M":
                            case "OG":
                                {
                                    loDatatable.Rows[lnRow][8] = Convert.ToDouble(loDatatable.Rows[lnRow][8]) * Convert.ToDouble(loDatatable.Rows[lnRow][23]) / (Convert.ToDouble(loDatatable.Rows[lnRow][24]) * Convert.ToDouble(loDatatable.Rows[lnRow][25]));
                                    loDatatable.Rows[lnRow][9] = Convert.ToDouble(loDatatable.Rows[lnRow][9]) * Convert.ToDouble(loDatatable.Rows[lnRow][23]) / (Convert.ToDouble(loDatatable.Rows[lnRow][24]) * Convert.ToDouble(loDatatable.Rows[lnRow][25]));
                                    break;
                                }
                            case "U":
                                {
                                    // Like the 'M' case, with column 26 added to the numerator and
                                    // column 27 to the denominator: 10 × 2 × 3 / (1 × 4 × 5) gives
                                    // 3.
                                    loDatatable.Rows[lnRow][8] = Convert.ToDouble(loDatatable.Rows[lnRow][8]) * Convert.ToDouble(loDatatable.Rows[lnRow][23]) * Convert.ToDouble(loDatatable.Rows[lnRow][26]) / (Convert.ToDouble(loDatatable.Rows[lnRow][24]) * Convert.ToDouble(loDatatable.Rows[lnRow][25]) * Convert.ToDouble(loDatatable.Rows[lnRow][27]));
                                    loDatatable.Rows[lnRow][9] = Convert.ToDouble(loDatatable.Rows[lnRow][9]) * Convert.ToDouble(loDatatable.Rows[lnRow][23]) * Convert.ToDouble(loDatatable.Rows[lnRow][26]) / (Convert.ToDouble(loDatatable.Rows[lnRow][24]) * Convert.ToDouble(loDatatable.Rows[lnRow][25]) * Convert.ToDouble(loDatatable.Rows[lnRow][27]));
                                    break;
                                }
                        }
                    }
                }

                // From here on, the error log would receive a null query text.
                lcQuery = null;
                // gcErrormessage also carries the row count on success, with no separator, so 42
                // rows give 'Total Rows42'.
                loLdcommon.gcErrormessage = "Total Rows" + loDatatable.Rows.Count.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return loDatatable;
            }
            catch (Exception ex)
            {
                // Builds a short trace. If the stack trace contains whitespace, 'at', whitespace
                // at a position past 0, lcTrace is the text starting six characters after that
                // match's start; otherwise it stays empty.
                string lcTrace = string.Empty;
                if (Regex.IsMatch(ex.StackTrace, @"\sat\s"))
                {
                    if (Regex.Match(ex.StackTrace, @"\sat\s").Index > 0)
                    {
                        lcTrace = ex.StackTrace.Substring(Regex.Match(ex.StackTrace, @"\sat\s").Index + 6);
                    }
                }
                // The message has three lines: the exception message, the name of this method from
                // reflection, and the shortened trace.
                loLdcommon.gcErrormessage = "Error message : " + ex.Message + Environment.NewLine + "Error source : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "\r\nat : " + lcTrace;
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The log entry gets the fixed tag 'mediaengine', the full stack trace, the
                // composed message, the firm number, the user id joined directly to the login IP
                // address, and whatever query text had been built.
                loLdcommon.WriteToErrorLog("mediaengine", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcQuery);
                return null;
            }
            finally
            {
                // Runs after every return, including the early validation exits and the catch.
                // Both shared objects are disposed and set to null on loLdcommon, and the
                // null-conditional calls cover an adapter that was never created. The caller must
                // open a new connection before the next call.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
