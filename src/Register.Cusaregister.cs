/*
 * Builds one Oracle query that lists payout rows of trade type QPO for one firm within a date
 * range, runs it on the caller's open connection and returns the rows as a DataTable. The method
 * first rejects a closed connection or a 32-bit process on a 64-bit system. It then builds branch
 * and hierarchy filter fragments from the login fields and flags on loLdcommon, and product and
 * client filters from comma-separated inputs. Two SELECTs, one over pholdingsdetail and one over
 * qpancakedetail, are joined with UNION. When tnShowincomplete is 1, a third arm adds payouts that
 * match neither detail table. Error text, the adapter and the connection all pass through
 * loLdcommon, and the finally block disposes and nulls both the adapter and the connection, so
 * every call uses up the connection it was given.
 */
using System;
using System.Linq;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.Text.RegularExpressions;
using BLL;

namespace commonregister
{
    public partial class Register : BllDisposable
    {
        /// <summary>
        /// Returns the filled table on success and null on any failure; gcErrormessage holds either
        /// a row count or the error text. Both dates are inclusive. tcScripfilter and
        /// tcClientfilter are comma-separated lists, where null or empty means no filter. Only a
        /// tnShowincomplete value of 1 adds unmatched payouts.
        /// </summary>
        public DataTable getCusaregister(int tnAngleselection, Ldcommon.ldclasslibrary loLdcommon, DateTime tdStartdate, DateTime tdEnddate, string tcScripfilter,string tcClientfilter, int tnShowincomplete)
        {
            // Declared outside the try so that the catch can pass the partly built query text to
            // the error log.
            string lcSqlstr = string.Empty;
            try
            {
                // The method never opens the connection itself. Even this early return runs the
                // finally block, which disposes gcConn and sets it to null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "PS-3: Connection Not Open";
                    return null;
                }

                // The bitness check runs only on a 64-bit system, where a 32-bit process is
                // refused. On a 32-bit system it is skipped.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "You are not using 64 Bit Application";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                String lcBranchfilter = "", lcHierarchyfilter = "";
                // Branch filtering applies only when gcBranchid starts with "A" and is not exactly
                // "A1". Otherwise both fragments stay empty and the query has no branch
                // restriction. An empty gcBranchid makes Substring throw, which ends in the catch
                // with a null result.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "A")
                {
                    if (loLdcommon.gcBranchid != "A1")
                    {
                        // When gnSubho is 1, the sub-branch array drives the filter. Any other
                        // value restricts the query to the single code in gcBranchcode.
                        if (loLdcommon.gnSubho == 1)
                        {
                            // Both loops below share this counter, and each one resets it to 0.
                            int i = 1;
                            // A list of up to 75 sub-branches, or an individual login of any size,
                            // becomes an explicit IN list with an optional hierarchy group. Longer
                            // lists fall to the NOT IN subquery further down.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                lcBranchfilter = " and c.branchcode in ( ";
                                // Entries are joined with commas until the first blank entry,
                                // which closes the list and stops the loop; the last entry closes
                                // it too. For example, {"X","Y",""} and {"X","Y"} give
                                // " and c.branchcode in ( 'X'  ,'Y'  )".
                                for (i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                                {
                                    lcBranchfilter = lcBranchfilter + "'" + EscapeSqlLiteral(loLdcommon.gaSubbranchho[i]) + "'  ";
                                    if ((i + 1) <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty)
                                        {
                                            lcBranchfilter += ",";
                                        }
                                        else
                                        {
                                            lcBranchfilter += ")";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcBranchfilter += ")";
                                    }
                                }
                                // The hierarchy group is built only when at least one of these
                                // eight flags is 1. The chain below tests the flags in a fixed
                                // order, so the first flag that is set picks the column for every
                                // entry. For example, with gnDealerfilter and gnTeamleaderfilter
                                // both 1, every term uses b.dealercode.
                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
                                {
                                    lcHierarchyfilter += " and ( ";
                                    for (i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                    {
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcHierarchyfilter = lcHierarchyfilter + " b.equitycode='" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + "'  ";
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcHierarchyfilter = lcHierarchyfilter + " b.subequitycode='" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + "'  ";
                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcHierarchyfilter = lcHierarchyfilter + " b.dealercode='" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + "'  ";
                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            lcHierarchyfilter = lcHierarchyfilter + " b.currentexecutivecode='" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + "'  ";
                                        }
                                        else if (loLdcommon.gnCrossdealerfilter == 1)
                                        {
                                            // Each entry matches either dealercode or
                                            // currentexecutivecode. The bare "or" between the pair
                                            // is safe because the whole group sits inside the "(
                                            // ... )" opened above, so the terms still join the
                                            // query with a single "and".
                                            lcHierarchyfilter = lcHierarchyfilter + " b.dealercode='" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + "' or  b.currentexecutivecode='" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + "'  ";
                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcHierarchyfilter = lcHierarchyfilter + " b.teamlead='" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + "'  ";
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcHierarchyfilter = lcHierarchyfilter + " b.introducercode='" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + "'  ";
                                        }
                                        else
                                        {
                                            // This branch is reached when gnRelationshipfilter is
                                            // the only one of the eight flags set. An entry then
                                            // matches the branch code on either the holding row or
                                            // the detail row.
                                            lcHierarchyfilter = lcHierarchyfilter + " (b.branchcode='" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + "' or a.branchcode='"+EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i])+"')  ";
                                        }

                                        // Terms are joined with "or", and the first blank
                                        // entry or the last entry closes the group, just as in
                                        // the list above.
                                        if ((i + 1) <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                            {
                                                // The "or" has no spaces of its own. It relies on
                                                // each term ending with two spaces and starting with
                                                // one, which gives "'X'  or b.dealercode='Y'".
                                                lcHierarchyfilter += "or";
                                            }
                                            else
                                            {
                                                lcHierarchyfilter += ")";
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            lcHierarchyfilter += ")";
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // With a long list, the query excludes branches instead of listing
                                // them. These are the vmst branch codes for this firm and user
                                // whose status is not 'H'.
                                lcBranchfilter = " and c.branchcode not in ( ";
                                lcBranchfilter = lcBranchfilter + " select branchcode from vmst where( status!='H' and firmnumber='" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "' and userid='" + EscapeSqlLiteral(loLdcommon.gcUserid) + "'  ";
                                lcBranchfilter += " ))";
                            }
                        }
                        else
                        {
                            // This uses gcBranchcode, a different field from the gcBranchid tested
                            // above.
                            lcBranchfilter = " and c.branchcode= '" + EscapeSqlLiteral(loLdcommon.gcBranchcode) + "'  ";
                        }

                    }
                }
        

                string lcDetailfilter = "", lcPayoutfilter = "";
                // Each comma in the list becomes a quote-comma-quote, which turns it into an IN
                // list. For example, "P1,P2" gives " and b.productcode in ('P1','P2') ". Escaping
                // runs before the split, so the list is split on the commas of the escaped text.
                // The detail arms filter on the holdings alias b, and the payout arm filters on e.
                if (!string.IsNullOrEmpty(tcScripfilter))
                {
                    lcDetailfilter = lcDetailfilter + " and b.productcode in ('" + EscapeSqlLiteral(tcScripfilter).Replace(",", "','") + "') ";
                    lcPayoutfilter = lcPayoutfilter + " and e.productcode in ('" + EscapeSqlLiteral(tcScripfilter).Replace(",", "','") + "') ";
                }
                if (!string.IsNullOrEmpty(tcClientfilter))
                {
                    // The client list is compared with branchcode columns: the detail's
                    // a.branchcode here and the payout's e.branchcode below.
                    lcDetailfilter = lcDetailfilter + " and a.branchcode in ('" + EscapeSqlLiteral(tcClientfilter).Replace(",", "','") + "') ";
                    lcPayoutfilter = lcPayoutfilter + " and e.branchcode in ('" + EscapeSqlLiteral(tcClientfilter).Replace(",", "','") + "') ";
                }

                lcSqlstr = string.Empty;
                // Every arm of the UNION must keep these columns in this order. transtype is
                // always 'C', and quantitybf and amountbf repeat the payout quantity and amount.
                lcSqlstr += "select a.firmnumber,a.tdate,cast(a.trdno as number) voucherno,a.branchcode,c.longname,a.productcode,d.payoutrefno,d.payoutquantity,'C' transtype, ";
                lcSqlstr += "d.payoutquantity quantitybf,d.payoutamount amountbf,d.payoutpurpose purpose,c.aadharnumber,e.pan_number, ";
                lcSqlstr += "d.basicid,a.associatecode,f.rsl_Relationname, ";
                lcSqlstr += "a.branchcode branchcodebf,a.tdate tdatebf,a.trdno trdnobf,a.trdtype trdtypebf,a.disccode,a.subtrdtype, ";
                lcSqlstr += "c.introducercode,c.currentexecutivecode,c.relationshipmgr ";
                // pholdings is matched by date lying within its StartDate to enddate range and by
                // ten key columns. Because the join is outer, a missing pholdings row does not by
                // itself drop the detail row.
                lcSqlstr += "from pholdingsdetail a left outer join pholdings b on (a.firmnumber=b.firmnumber and a.tdate>=b.StartDate and a.tdate<=b.enddate and a.branchcode=b.branchcode and a.productcode=b.productcode and a.isinnumber=b.isinnumber and a.trdno=b.trdno and a.associatecode=b.associatecode and a.trdtype=b.trdtype and a.refnum=b.refnum and a.slno=b.slno)";
                // The inner join to qpayoutdetail keeps only detail rows with a payout row. It
                // matches the trade number, cast to a number, against voucherno, and takes basicid
                // through vmst. vclientmer and rslmst are outer-joined, so a missing PAN or
                // relation name leaves nulls.
                lcSqlstr += "inner join vmst c on (a.firmnumber=c.firmnumber and a.branchcode=c.branchcode) inner join qpayoutdetail d on(a.firmnumber=d.firmnumber and cast(a.trdno as number)=d.voucherno and a.branchcode=d.branchcode and a.productcode=d.productcode and c.basicid=d.basicid and a.tdate=d.tdate) left outer join vclientmer e on (c.firmnumber=e.firmnumber and c.branchcode=e.branchcode) left outer join rslmst f on (c.firmnumber=f.firmnumber and c.relationshipcode=f.rsl_code)";
                // Dates are written as yyyy-MM-dd text and read back with to_date, so any time of
                // day in the parameters is dropped. The hierarchy group is added after the branch
                // filter, and an empty fragment adds nothing.
                lcSqlstr += "where (a.firmnumber='" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "') and (a.tdate>=to_date('" + tdStartdate.ToString("yyyy-MM-dd") + "','YYYY-MM-DD') and a.tdate<=to_date('" + tdEnddate.ToString("yyyy-MM-dd") + "','YYYY-MM-DD') ) and a.trdtype='QPO' " + lcDetailfilter + lcBranchfilter + lcHierarchyfilter + "  ";
                // UNION, unlike UNION ALL, removes duplicate rows, so a row produced identically
                // by both detail tables appears once.
                lcSqlstr += "UNION ";
                // This arm is the same query as above but reads qpancakedetail in place of
                // pholdingsdetail. Its columns and filters must stay in step with the first arm.
                lcSqlstr += "select a.firmnumber,a.tdate,cast(a.trdno as number) voucherno,a.branchcode,c.longname,a.productcode,d.payoutrefno,d.payoutquantity,'C' transtype, ";
                lcSqlstr += "d.payoutquantity quantitybf,d.payoutamount amountbf,d.payoutpurpose purpose,c.aadharnumber,e.pan_number, ";
                lcSqlstr += "d.basicid,a.associatecode,f.rsl_Relationname, ";
                lcSqlstr += "a.branchcode branchcodebf,a.tdate tdatebf,a.trdno trdnobf,a.trdtype trdtypebf,a.disccode,a.subtrdtype, ";
                lcSqlstr += "c.introducercode,c.currentexecutivecode,c.relationshipmgr ";
                lcSqlstr += "from qpancakedetail a left outer join pholdings b on (a.firmnumber=b.firmnumber and a.tdate>=b.StartDate and a.tdate<=b.enddate and a.branchcode=b.branchcode and a.productcode=b.productcode and a.isinnumber=b.isinnumber and a.trdno=b.trdno and a.associatecode=b.associatecode and a.trdtype=b.trdtype and a.refnum=b.refnum and a.slno=b.slno)";
                lcSqlstr += "inner join vmst c on (a.firmnumber=c.firmnumber and a.branchcode=c.branchcode) inner join qpayoutdetail d on(a.firmnumber=d.firmnumber and cast(a.trdno as number)=d.voucherno and a.branchcode=d.branchcode and a.productcode=d.productcode and c.basicid=d.basicid and a.tdate=d.tdate) left outer join vclientmer e on (c.firmnumber=e.firmnumber and c.branchcode=e.branchcode) left outer join rslmst f on (c.firmnumber=f.firmnumber and c.relationshipcode=f.rsl_code)";
                lcSqlstr += "where (a.firmnumber='" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "') and (a.tdate>=to_date('" + tdStartdate.ToString("yyyy-MM-dd") + "','YYYY-MM-DD') and a.tdate<=to_date('" + tdEnddate.ToString("yyyy-MM-dd") + "','YYYY-MM-DD') ) and a.trdtype='QPO' " + lcDetailfilter + lcBranchfilter + lcHierarchyfilter + "  ";
                // In this arm the payout rows for the period, minus the payout rows that joined a
                // detail row, leave the payouts with no matching detail. Both sides of the MINUS
                // set branchcodebf and disccode to ''. Oracle stores '' as NULL, and MINUS treats
                // NULLs as equal, so those columns never stop a row from cancelling.
                if (tnShowincomplete == 1)
                {
                lcSqlstr += "UNION ";
                lcSqlstr += "select firmnumber,tdate,cast(trdno as number) voucherno,branchcode,longname,productcode,payoutrefno,payoutquantity,transtype, ";
                lcSqlstr += "quantitybf,amountbf,purpose,aadharnumber,pan_number, ";
                lcSqlstr += "basicid,associatecode,rsl_Relationname, ";
                // This opens the derived table that the final parenthesis at the end of this block
                // closes.
                lcSqlstr += "branchcodebf,tdatebf,trdnobf,trdtypebf,disccode,subtrdtype,introducercode,currentexecutivecode,relationshipmgr from ( ";
                // basicid and the product and branch codes come from the payout row itself. No
                // detail row exists for the payouts this arm is meant to keep.
                lcSqlstr += "select e.firmnumber,tdate,trdno,e.branchcode,longname,e.productcode productcode,payoutrefno,payoutquantity,'C' transtype,payoutquantity quantitybf,payoutamount amountbf,payoutpurpose purpose,aadharnumber,pan_number, ";
                lcSqlstr += "e.basicid basicid,associatecode,rsl_Relationname, ";
                lcSqlstr += "'' branchcodebf,tdate tdatebf,trdno trdnobf,trdtype trdtypebf,'' disccode,subtrdtype,c.introducercode,c.currentexecutivecode,c.relationshipmgr from qpayoutdetail e ";
                lcSqlstr += "inner join vmst c on (e.firmnumber=c.firmnumber and e.branchcode=c.branchcode) left outer join vclientmer x on (c.firmnumber=x.firmnumber and c.branchcode=x.branchcode) left outer join rslmst f on (c.firmnumber=f.firmnumber and c.relationshipcode=f.rsl_code) ";
                // The product and client filters are taken here on the payout's own columns, as
                // the rows being subtracted take them on the detail's.
                lcSqlstr += "where (e.firmnumber='" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "') and (tdate>=to_date('" + tdStartdate.ToString("yyyy-MM-dd") + "','YYYY-MM-DD') and tdate<=to_date('" + tdEnddate.ToString("yyyy-MM-dd") + "','YYYY-MM-DD')) and trdtype='QPO'  " + lcPayoutfilter + lcBranchfilter + "  minus ";
                // The subtracted side has its own derived table, closed by the parenthesis at the
                // end of the qpancakedetail query. Its columns must match the payout side's
                // exactly, or MINUS would cancel nothing.
                lcSqlstr += "select firmnumber,tdate,cast(trdno as number) voucherno,branchcode,longname,productcode,payoutrefno,payoutquantity,transtype, ";
                lcSqlstr += "quantitybf,amountbf,purpose,aadharnumber,pan_number, ";
                lcSqlstr += "basicid,associatecode,rsl_Relationname, ";
                lcSqlstr += "branchcodebf,tdatebf,trdnobf,trdtypebf,disccode,subtrdtype,introducercode,currentexecutivecode,relationshipmgr from ( ";
                // These rows repeat the two detail queries in the payout side's shape. basicid
                // comes from d, which is also qpayoutdetail, so a payout that joined a detail row
                // yields an identical row here and is removed.
                lcSqlstr += "select a.firmnumber,a.tdate,a.trdno,a.branchcode,longname,a.productcode productcode,payoutrefno,payoutquantity,'C' transtype,payoutquantity quantitybf,payoutamount amountbf,payoutpurpose purpose,aadharnumber,pan_number, ";
                lcSqlstr += "d.basicid basicid,a.associatecode,rsl_Relationname, ";
                lcSqlstr += "'' branchcodebf,a.tdate tdatebf,a.trdno trdnobf,a.trdtype trdtypebf,'' disccode,a.subtrdtype,c.introducercode,c.currentexecutivecode,c.relationshipmgr from pholdingsdetail a left outer join pholdings b on (a.firmnumber=b.firmnumber and a.tdate>=b.StartDate and a.tdate<=b.enddate and a.branchcode=b.branchcode and a.productcode=b.productcode and a.isinnumber=b.isinnumber and a.trdno=b.trdno and a.associatecode=b.associatecode and a.trdtype=b.trdtype and a.refnum=b.refnum and a.slno=b.slno) ";
                lcSqlstr += "inner join vmst c on (a.firmnumber=c.firmnumber and a.branchcode=c.branchcode) inner join qpayoutdetail d on(a.firmnumber=d.firmnumber and cast(a.trdno as number)=d.voucherno and a.branchcode=d.branchcode and a.productcode=d.productcode and c.basicid=d.basicid and a.tdate=d.tdate) left outer join vclientmer e on (c.firmnumber=e.firmnumber and c.branchcode=e.branchcode) left outer join rslmst f on (c.firmnumber=f.firmnumber and c.relationshipcode=f.rsl_code) ";
                lcSqlstr += "where (a.firmnumber='" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "') and (a.tdate>=to_date('" + tdStartdate.ToString("yyyy-MM-dd") + "','YYYY-MM-DD') and a.tdate<=to_date('" + tdEnddate.ToString("yyyy-MM-dd") + "','YYYY-MM-DD') ) and a.trdtype='QPO' " + lcDetailfilter + lcBranchfilter + "  ";
                lcSqlstr += "UNION ";
                // This is the qpancakedetail half of the subtracted set, so a payout that matched
                // either detail table is removed.
                lcSqlstr += "select a.firmnumber,a.tdate,a.trdno,a.branchcode,longname,a.productcode productcode,payoutrefno,payoutquantity,'C' transtype,payoutquantity quantitybf,payoutamount amountbf,payoutpurpose purpose,aadharnumber,pan_number, ";
                lcSqlstr += "d.basicid basicid,a.associatecode,rsl_Relationname, ";
                lcSqlstr += "'' branchcodebf,a.tdate tdatebf,a.trdno trdnobf,a.trdtype trdtypebf,'' disccode,a.subtrdtype,c.introducercode,c.currentexecutivecode,c.relationshipmgr from qpancakedetail a left outer join pholdings b on (a.firmnumber=b.firmnumber and a.tdate>=b.StartDate and a.tdate<=b.enddate and a.branchcode=b.branchcode and a.productcode=b.productcode and a.isinnumber=b.isinnumber and a.trdno=b.trdno and a.associatecode=b.associatecode and a.trdtype=b.trdtype and a.refnum=b.refnum and a.slno=b.slno) ";
                lcSqlstr += "inner join vmst c on (a.firmnumber=c.firmnumber and a.branchcode=c.branchcode) inner join qpayoutdetail d on(a.firmnumber=d.firmnumber and cast(a.trdno as number)=d.voucherno and a.branchcode=d.branchcode and a.productcode=d.productcode and c.basicid=d.basicid and a.tdate=d.tdate) left outer join vclientmer e on (c.firmnumber=e.firmnumber and c.branchcode=e.branchcode) left outer join rslmst f on (c.firmnumber=f.firmnumber and c.relationshipcode=f.rsl_code) ";
                lcSqlstr += "where (a.firmnumber='" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "') and (a.tdate>=to_date('" + tdStartdate.ToString("yyyy-MM-dd") + "','YYYY-MM-DD') and a.tdate<=to_date('" + tdEnddate.ToString("yyyy-MM-dd") + "','YYYY-MM-DD') ) and a.trdtype='QPO'   " + lcDetailfilter + lcBranchfilter + ")";
                // This closes the outer parenthesis of the incomplete part built above.
                lcSqlstr += ")";
                }
                // The adapter is stored on loLdcommon so that the finally block can dispose it on
                // every path.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstr, loLdcommon.gcConn);
                DataTable dt = new DataTable();
                loLdcommon.moDataadapter.Fill(dt);
                // The connection is closed as soon as Fill has read the rows. The finally block
                // disposes it afterwards in any case.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // Clearing the text here has no effect on the log, because only the catch passes
                // lcSqlstr on.
                lcSqlstr = null;
                // On success the same field that carries errors carries the row count. A caller
                // has to check for a null return to tell the two apart.
                loLdcommon.gcErrormessage = "Rows Affected : " + dt.Rows.Count.ToString();
                return dt;
            }
            catch (Exception ex)
            {
                string lcStackTrace = string.Empty;
                if (Regex.IsMatch(ex.StackTrace, @"line\s\d{1,9}"))
                {
                    if (Regex.Match(ex.StackTrace, @"line\s\d{1,9}").Index > 0)
                    {
                        lcStackTrace = ex.StackTrace.Substring(Regex.Match(ex.StackTrace, @"line\s\d{1,9}").Index + 5);
                    }
                }
                // The message names the method through reflection, so it reads getCusaregister
                // with no hard-coded string.
                loLdcommon.gcErrormessage = "Error is : " + ex.Message + System.Environment.NewLine + "Function Name : " + System.Reflection.MethodBase.GetCurrentMethod().Name + " line " + lcStackTrace;
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The user id and login IP are joined with no separator. The query text logged is
                // whatever had been built before the exception, and it is empty if the failure
                // came before the query was started.
                loLdcommon.WriteToErrorLog("Register", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlstr);
                return null;
            }
            finally
            {
                // This block runs after every return, including the early null returns. Setting
                // gcConn to null means the caller must give loLdcommon a new open connection
                // before the next query on it.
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
