/*
 * Builds and runs one Oracle query that totals a day's stock-docket detail for a firm, and returns
 * it as a DataTable or null. getPayoutregister first checks that the caller's connection is open
 * and that the process bitness matches the operating system. It then derives an optional branch
 * condition from the session fields on loLdcommon and splices it, with the date and firm, into the
 * SQL text. The query is filled through an OracleDataAdapter stored on loLdcommon. loLdcommon is
 * the shared state: it supplies the connection, identifiers and filter flags, and it receives the
 * status or error text in gcErrormessage. Every exit, early returns included, passes through the
 * finally block, which disposes the connection and adapter and sets both fields to null.
 */
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using BLL;
using System.Diagnostics;

namespace commonregister
{
    public partial class Register : BllDisposable
    {
        /// <summary>
        /// Returns the filled table on success and null on every failure. gcErrormessage is set on
        /// each path, to a row count on success and to the reason otherwise, so callers should read
        /// it whenever null comes back. Only the date part of tdTransactiondate is used, both as
        /// the literal transactiondate column and in the filter on trunc(transaction_date).
        /// </summary>
        public System.Data.DataTable getPayoutregister(int tnAngleselection, Ldcommon.ldclasslibrary loLdcommon, DateTime tdTransactiondate)
        {
            // Starts empty rather than null, so the catch block can hand it to WriteToErrorLog
            // even when the failure happens before the query text is built. After a failed Fill it
            // still holds the full SQL.
            string lcSqlcmd = String.Empty;
            // Stays empty until Fill runs. It is returned only from the success path and never
            // after an error.
            DataTable table = new DataTable();
            
            try
            {
                // Any state other than Open, such as Closed or Broken, stops here with null before
                // any SQL is built. The finally block still disposes the connection, so the caller
                // gets gcConn back as null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Database Connection Null or not open.";// Database Connection Null or not open.
                    return null;
                }

                // Only a 32-bit process on a 64-bit operating system is refused. A 32-bit
                // operating system, or a 64-bit process, goes on to the query.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "Install 64 Bit Oracle Client";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                // lcBranchfilter ends in one of three forms: empty, which means no branch
                // condition; a literal list such as " IN ('B1','B2')"; or a bracketed
                // user_branch_mapping subquery. At the end of the SQL it is appended as " and
                // trnh_A.branch_code in" followed by the filter with " IN (" turned into " (". So
                // " IN ('B1','B2')" becomes "and trnh_A.branch_code in ('B1','B2')", and an empty
                // filter adds nothing.
                String lcBranchfilter = "";
                String lcSubbranchfilter = "";
                // A filter is applied only when gcBranchid starts with "A" and is not exactly
                // "ALL". "A12" is filtered, while "ALL" and an id such as "B12" leave
                // lcBranchfilter empty, so the query covers every branch of the firm. An empty
                // gcBranchid makes Substring throw, which the catch turns into a null result.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "A")
                {
                    if (loLdcommon.gcBranchid != "ALL")
                    {
                        // With gnSubho equal to 1 the branches come from gaSubbranchho or from the
                        // mapping table. With any other value the else below limits the query to
                        // the single branch in gcBranchcode.
                        if (loLdcommon.gnSubho == 1)
                        {
                            Int32 i = 1;
                            // Arrays of up to 75 slots become a literal IN list. Longer arrays
                            // switch to a subquery that reads the user's branches from
                            // user_branch_mapping, unless gnIndividuallogin is 1, which forces the
                            // literal list at any length. Length counts every slot, blank ones
                            // included, so 80 slots with only 10 filled still take the subquery.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                lcBranchfilter = @" IN (";
                                // The list stops at the first blank entry or the last one, which
                                // also closes the parenthesis. For example, ["B1","B2",""] gives " IN
                                // ('B1','B2')".
                                for (i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                                {
                                    // Each code goes through EscapeSqlLiteral and is then wrapped
                                    // in single quotes. No parameters are bound anywhere in this
                                    // method, so every value, this one included, is concatenated
                                    // straight into the SQL text.
                                    lcBranchfilter = lcBranchfilter + @"'" + EscapeSqlLiteral(loLdcommon.gaSubbranchho[i]) + @"'";
                                    // A blank entry at index 0 is still written as '' because the
                                    // blank check looks only at the slot after the current one.
                                    if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        // Trim makes an entry of only spaces count as blank, so "
                                        // " ends the list just as "" does.
                                        if (loLdcommon.gaSubbranchho[i + 1].Trim() != String.Empty)
                                        {
                                            lcBranchfilter = lcBranchfilter + ",";
                                        }
                                        else
                                        {
                                            lcBranchfilter = lcBranchfilter + @")";
                                            // Entries after the first blank slot are never read,
                                            // so ["B1","","B3"] gives " IN ('B1')" and B3 is
                                            // dropped.
                                            break;
                                        }
                                    }
                                    else lcBranchfilter = lcBranchfilter + @")";
                                }

                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
                                {
                                    lcSubbranchfilter = lcSubbranchfilter + @" IN (";
                                    for (i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                    {
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcSubbranchfilter = lcSubbranchfilter + @"upper(subbranch_code) in (upper('" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + @"')) ";
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcSubbranchfilter = lcSubbranchfilter + @"upper(sub_family_code) in (upper('" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + @"')) ";
                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcSubbranchfilter = lcSubbranchfilter + @"upper(approval_customer_code) = upper('" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + @"')";
                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            lcSubbranchfilter = lcSubbranchfilter + @"upper(delar_code) in (upper('" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + @"')) ";
                                        }
                                        else if (loLdcommon.gnCrossdealerfilter == 1)
                                        {
                                            lcSubbranchfilter = lcSubbranchfilter + @"upper(approval_customer_code) = upper('" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + @"') AND upper(cross_trf_branch_code)=upper('" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + @"')";
                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcSubbranchfilter = lcSubbranchfilter + @"upper(team_leader) in (upper('" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + @"')) ";
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcSubbranchfilter = lcSubbranchfilter + @"upper(introducer) = upper('" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + @"')";
                                        }
                                        else
                                        {
                                            lcSubbranchfilter = lcSubbranchfilter + @"upper(customer_branch_code) = upper('" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + @"')";
                                        }
                                        if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[i + 1].Trim() != String.Empty)
                                            {
                                                lcSubbranchfilter = lcSubbranchfilter + @",";
                                            }
                                            else
                                            {
                                                lcSubbranchfilter = lcSubbranchfilter + @")";
                                                break;
                                            }
                                        }
                                        else lcSubbranchfilter = lcSubbranchfilter + @")";
                                    }
                                }
                            }
                            else
                            {
                                // The subquery form starts with " (SELECT", not " IN (", so the
                                // later Replace leaves it untouched. It is then written as "in
                                // (SELECT ...)".
                                lcBranchfilter = @" (SELECT branch_code FROM user_branch_mapping WHERE";
                                // The firm is matched through firm_master by gcFirmnumber and the
                                // user by gcUserid. The branch set is therefore resolved by the
                                // database when the query runs, not taken from gaSubbranchho.
                                lcBranchfilter = lcBranchfilter + " firm_code =(select firm_code from firm_master where firm_id='" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + @"') and User_id='" + EscapeSqlLiteral(loLdcommon.gcUserid) + @"'";
                                lcBranchfilter = lcBranchfilter + @")";
                            }
                        }
                        else
                        {
                            // Uses gcBranchcode, not gcBranchid. For example, gcBranchid "A12"
                            // with gnSubho 0 and gcBranchcode "B7" gives " IN ('B7')".
                            lcBranchfilter = @" IN ('" + EscapeSqlLiteral(loLdcommon.gcBranchcode) + @"')";
                        }
                    }
                }

                // The inner SELECT reads the firm's non-cancelled docket details dated on
                // tdTransactiondate, joins customer, item, lot, lifecycle, metal and submetal
                // data, and groups them. The outer SELECT groups again and sums. The amounts
                // follow one sign rule. SRET 0 or 1 counts positive only while SOLD_STOCK is 0 and
                // counts 0 otherwise; SRET 2 counts negative; any other SRET gives NULL, which SUM
                // skips. For example, 10.000 g with SRET 0 plus 4.000 g with SRET 2 totals 6.000
                // g. Amounts are rounded to three decimals before summing.
                lcSqlcmd = @"SELECT '" + tdTransactiondate.ToString("yyyy/MM/dd") + @"' transactiondate,
			 trnh_A.firmcode,trnh_A.branch_code branchcode
		      ,sum(CASE WHEN nvl(SRET, 0) = 0
					THEN(CASE WHEN nvl(trnh_A.SOLD_STOCK, 0) = 0
							THEN round(trnh_A.GROSS_WEIGHT, 3)
						ELSE 0
						END)
				ELSE(CASE WHEN nvl(trnh_A.SRET, 0) = 1
						THEN(CASE WHEN nvl(trnh_A.SOLD_STOCK, 0) = 0
								THEN round(trnh_A.GROSS_WEIGHT, 3)
							ELSE 0
							END)
					ELSE(CASE WHEN nvl(trnh_A.SRET, 0) = 2 THEN round(trnh_A.GROSS_WEIGHT, 3) * - 1 END) END) END) GROSSWEIGHT
		      ,sum(CASE WHEN nvl(SRET ,0)= 0
					THEN(CASE WHEN nvl(SOLD_STOCK ,0)= 0
	 						THEN round(CASE WHEN trnd_A.gross_weight <= trnd_A.gross_less
						 						THEN 0
			   				 				ELSE (trnd_A.gross_weight - trnd_A.gross_less - (trnd_A.wastage_less * trnd_A.gross_weight / 100) - (trnd_A.mc_less * trnd_A.gross_weight / 100) + trnd_A.less_weight)
					 						END, 3)
			 					ELSE 0
							END)
					ELSE(CASE WHEN nvl(SRET, 0) = 1
							THEN(CASE WHEN nvl(SOLD_STOCK, 0) = 0
		  								THEN round(CASE WHEN trnd_A.gross_weight < trnd_A.gross_less
			   										THEN 0
			   										ELSE (trnd_A.gross_weight - trnd_A.gross_less - (trnd_A.wastage_less * trnd_A.gross_weight / 100) - (trnd_A.mc_less * trnd_A.gross_weight / 100) + trnd_A.less_weight)
											END, 3)
			 								ELSE 0
								END)
							ELSE(CASE WHEN nvl(SRET, 0) = 2 THEN (round(trnd_A.gross_weight, 3) - round(trnd_A.gross_less, 3) - round((trnd_A.wastage_less * trnd_A.gross_weight / 100), 3) - round((trnd_A.mc_less * trnd_A.gross_weight / 100), 3) + round(trnd_A.less_weight, 3)) * - 1 END) END) END) NETWEIGHT
		      ,sum(CASE WHEN nvl(SRET, 0) = 0
					THEN(CASE WHEN nvl(SOLD_STOCK, 0) = 0
							THEN Round(nvl(CGSTAMOUNT, 0) + nvl(LESS_CGST, 0), 3)
						ELSE 0
						END)
				ELSE(CASE WHEN nvl(SRET, 0) = 1
						THEN(CASE WHEN nvl(SOLD_STOCK, 0) = 0
								THEN Round(nvl(CGSTAMOUNT, 0) + nvl(LESS_CGST, 0), 3)
							ELSE 0
							END)
					ELSE(CASE WHEN nvl(SRET, 0) = 2 THEN(Round(nvl(CGSTAMOUNT, 0) + nvl(LESS_CGST, 0), 3) * - 1) END) END) END) CGST
		      ,sum(CASE WHEN nvl(SRET, 0) = 0
					THEN(CASE WHEN nvl(SOLD_STOCK, 0) = 0
							THEN Round(nvl(SGSTAMOUNT, 0) + nvl(LESS_SGST, 0), 3)
						ELSE 0
						END)
				ELSE(CASE WHEN nvl(SRET, 0) = 1
						THEN(CASE WHEN nvl(SOLD_STOCK, 0) = 0
								THEN Round(nvl(SGSTAMOUNT, 0) + nvl(LESS_SGST, 0), 3)
							ELSE 0
							END)
					ELSE(CASE WHEN nvl(SRET, 0) = 2 THEN (Round(nvl(SGSTAMOUNT, 0) + nvl(LESS_SGST, 0), 3) * - 1) END) END) END) SGST
		      ,sum(CASE WHEN nvl(SRET, 0) = 0
					THEN(CASE WHEN nvl(SOLD_STOCK, 0) = 0
							THEN Round(nvl(IGSTAMOUNT, 0) + nvl(LESS_IGST, 0), 3)
						ELSE 0
						END)
				ELSE(CASE WHEN nvl(SRET, 0) = 1
						THEN(CASE WHEN nvl(SOLD_STOCK, 0) = 0
								THEN Round(nvl(IGSTAMOUNT, 0) + nvl(LESS_IGST, 0), 3)
							ELSE 0
							END)
					ELSE(CASE WHEN nvl(SRET, 0) = 2 THEN (Round(nvl(IGSTAMOUNT, 0) + nvl(LESS_IGST, 0), 3) * - 1) END) END) END) IGST
		      ,sum(CASE WHEN nvl(SRET, 0) = 0
					THEN(CASE WHEN nvl(SOLD_STOCK, 0) = 0
							THEN Round(nvl(STONE_AMOUNT, 0), 3)
						ELSE 0
						END)
				ELSE(CASE WHEN nvl(SRET, 0) = 1
						THEN(CASE WHEN nvl(SOLD_STOCK, 0) = 0
								THEN Round(nvl(STONE_AMOUNT, 0), 3)
							ELSE 0
							END)
					ELSE(CASE WHEN nvl(SRET, 0) = 2 THEN (Round(nvl(STONE_AMOUNT, 0), 3) * - 1) END) END) END) STONEAMOUNT
		      ,sum(CASE WHEN nvl(SRET, 0) = 0
					THEN(CASE WHEN nvl(SOLD_STOCK, 0) = 0
							THEN Round(nvl(LABOURAMOUT, 0), 3)
						ELSE 0
						END)
				ELSE(CASE WHEN nvl(SRET, 0) = 1
						THEN(CASE WHEN nvl(SOLD_STOCK, 0) = 0
								THEN Round(nvl(LABOURAMOUT, 0), 3)
							ELSE 0
							END)
					ELSE(CASE WHEN nvl(SRET, 0) = 2 THEN (Round(nvl(LABOURAMOUT, 0), 3) * - 1) END) END) END) lessamount
		      ,sum(CASE WHEN nvl(trnd_A.sold_status, 'Y') = 'Y'
					THEN 0
				ELSE nvl(gross_weight, 0) - round(CASE 
							WHEN gross_weight <= gross_less
					THEN nvl(gross_weight, 0) - 0
				ELSE nvl(gross_weight, 0) - nvl(gross_less, 0) + ((nvl(gross_weight, 0) - nvl(gross_less, 0)) * round(nvl(wastage_less, 0), 3)) / 100
					END) END) purewt
from(select trnh_A.FIRM_ID firmcode,
			 trnh_CHD.MRR_CODE,trnh_A.punchorder entryid,trnh_A.branch_code
		      ,trnh_CHD.MRR_PUNCHNO punchorder
		      ,daing.DOCKET_NUMBER
		      ,names.CUSTOMER_GST
		      ,names.cust_ref_code
		      ,names.CUSTOMER_NAME
		      ,names.CUST_REF_CODE customer_id
		      ,names.INTRODUCER
		      ,(SELECT CUSTOMER_NAME
			  FROM ( SELECT CUST_REF_CODE
					     ,CUSTOMER_NAME
				FROM CUSTOMER_MASTER
				WHERE FIRM_ID = '" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + @"'
					AND active = 'Y'
				UNION ALL
				SELECT '' CUST_REF_CODE
					,'' CUSTOMER_NAME FROM DUAL) WHERE CUST_REF_CODE = names.introducer_code) INTRODUCER_NAME
		      ,(SELECT distinct LOCALITY
			  FROM ( SELECT LOCALITY_ID
					     ,LOCALITY
				FROM LOCALITY_MASTER
				WHERE FIRM_ID = '" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + @"'
					AND active = 'Y') WHERE LOCALITY_ID = names.locality_id) LOCALITY
		      ,daing.ITEM_NAME ItemName
		      ,daing.item_id
		      ,daing.PURITY Purity
		      ,daing.CRAFT_ID CRAFTcode
		      ,daing.STOCK_TYPE Itemtype
		      ,round(CASE WHEN nvl(SRET, 0) = 0
								THEN(CASE WHEN nvl(SOLD_STOCK, 0) = 0
										THEN daing.GROSS_WT
									ELSE 0
									END)
							ELSE(CASE WHEN nvl(SRET, 0) = 1
									THEN(CASE WHEN nvl(SOLD_STOCK, 0) = 0
											THEN daing.GROSS_WT
										ELSE 0
										END)
								ELSE(CASE WHEN nvl(SRET, 0) = 2
										THEN daing.GROSS_WT * - 1
									END)
								END)
							END, 3) Gwt
		      ,round(CASE WHEN nvl(SRET, 0) = 0
								THEN(CASE WHEN nvl(SOLD_STOCK, 0) = 0
										THEN daing.NET_WT
									ELSE 0
									END)
							ELSE(CASE WHEN nvl(SRET, 0) = 1
									THEN(CASE WHEN nvl(SOLD_STOCK, 0) = 0
											THEN daing.NET_WT
										ELSE 0
										END)
								ELSE(CASE WHEN nvl(SRET, 0) = 2
										THEN daing.NET_WT * - 1
									END)
								END)
							END, 3) NETWT
				,round(purewt - (SELECT nvl(sum(TRAN_DOCKET_STOCK_DTL.net_weight), 0)
		               FROM TRAN_DOCKET_STOCK_HDR
		               INNER JOIN TRAN_DOCKET_STOCK_DTL ON TRAN_DOCKET_STOCK_HDR.stock_hdr_code = TRAN_DOCKET_STOCK_DTL.stock_hdr_code
		               INNER JOIN TRANH_MELTING_HDR ON TRAN_DOCKET_STOCK_DTL.issue_krg_id = TRANH_MELTING_HDR.MELT_CODE
		               INNER JOIN TRAN_MELTING_DTL_ISS ON TRANH_MELTING_HDR.MELT_CODE = TRAN_MELTING_DTL_ISS.MELT_CODE AND TRAN_DOCKET_STOCK_DTL.metal_type_code = TRAN_MELTING_DTL_ISS.metal_type_code
		               INNER JOIN METAL_TYPE_MASTER MTM ON TRAN_MELTING_DTL_ISS.metal_type_code = MTM.metal_type_code AND MTM.metal_type_code = '3'
		               WHERE to_date(TRANH_MELTING_HDR.MELT_DATE, 'yyyy/mm/dd') = trunc(sysdate) AND TRANH_MELTING_HDR.firm_id = '" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + @"'
				     ),3) PURECVAR
		      ,trnd_A.LABOUR_AMT labouramount
		      ,CASE WHEN nvl(SRET, 0) = 0
					THEN(CASE WHEN nvl(TRNH_A.SOLD_STOCK, 0) = 0
							THEN Round(nvl(trnd_A.CGST_AMT, 0) + nvl(LESS_CGST, 0), 3)
						ELSE 0
						END)
				ELSE(CASE WHEN nvl(SRET, 0) = 1
						THEN(CASE WHEN nvl(trnh_A.SOLD_STOCK, 0) = 0
								THEN Round(nvl(trnd_A.CGST_AMT, 0) + nvl(LESS_CGST, 0), 3)
							ELSE 0
							END)
					ELSE(CASE WHEN nvl(SRET, 0) = 2 THEN(Round(nvl(trnd_A.CGST_AMT, 0) + nvl(LESS_CGST, 0), 3) * - 1) END) END) END cgst
		      ,CASE WHEN nvl(SRET, 0) = 0
					THEN(CASE WHEN nvl(trnh_A.SOLD_STOCK, 0) = 0
							THEN Round(nvl(trnd_A.SGST_AMT, 0) + nvl(LESS_SGST, 0), 3)
						ELSE 0
						END)
				ELSE(CASE WHEN nvl(SRET, 0) = 1
						THEN(CASE WHEN nvl(trnh_A.SOLD_STOCK, 0) = 0
								THEN Round(nvl(trnd_A.SGST_AMT, 0) + nvl(LESS_SGST, 0), 3)
							ELSE 0
							END)
					ELSE(CASE WHEN nvl(SRET, 0) = 2 THEN (Round(nvl(trnd_A.SGST_AMT, 0) + nvl(LESS_SGST, 0), 3) * - 1) END) END) END sgst
		      ,CASE WHEN nvl(SRET, 0) = 0
					THEN(CASE WHEN nvl(trnh_A.SOLD_STOCK, 0) = 0
							THEN Round(nvl(trnd_A.IGST_AMT, 0) + nvl(LESS_IGST, 0), 3)
						ELSE 0
						END)
				ELSE(CASE WHEN nvl(SRET, 0) = 1
						THEN(CASE WHEN nvl(trnh_A.SOLD_STOCK, 0) = 0
								THEN Round(nvl(trnd_A.IGST_AMT, 0) + nvl(LESS_IGST, 0), 3)
							ELSE 0
							END)
					ELSE(CASE WHEN nvl(SRET, 0) = 2 THEN (Round(nvl(trnd_A.IGST_AMT, 0) + nvl(LESS_IGST, 0), 3) * - 1) END) END) END igst
		      ,CASE WHEN nvl(SRET, 0) = 0
					THEN(CASE WHEN nvl(trnh_A.SOLD_STOCK, 0) = 0
							THEN Round(nvl(trnd_A.STONE_AMT, 0), 3)
						ELSE 0
						END)
				ELSE(CASE WHEN nvl(SRET, 0) = 1
						THEN(CASE WHEN nvl(trnh_A.SOLD_STOCK, 0) = 0
								THEN Round(nvl(trnd_A.STONE_AMT, 0), 3)
							ELSE 0
							END)
					ELSE(CASE WHEN nvl(SRET, 0) = 2 THEN (Round(nvl(trnd_A.STONE_AMT, 0), 3) * - 1) END) END) END STONEAMOUNT
		      ,CASE WHEN nvl(SRET, 0) = 0
					THEN(CASE WHEN nvl(trnh_A.SOLD_STOCK, 0) = 0
							THEN Round(nvl(trnd_A.LABOUR_AMT, 0), 3)
						ELSE 0
						END)
				ELSE(CASE WHEN nvl(SRET, 0) = 1
						THEN(CASE WHEN nvl(trnh_A.SOLD_STOCK, 0) = 0
								THEN Round(nvl(trnd_A.LABOUR_AMT, 0), 3)
							ELSE 0
							END)
					ELSE(CASE WHEN nvl(SRET, 0) = 2 THEN (Round(nvl(trnd_A.LABOUR_AMT, 0), 3) * - 1) END) END) END lessamount
		      ,'D' DETAIL_TYPE
		      ,daing.dtl_id
		      ,uselot.lot_id
		      ,daing.stock_short_code
	  	      ,lcstate.new_state_code
		      ,trnh_CHD.per_gram ItemRate
		      ,(CASE WHEN levr.link_code IN ('13','25','26') THEN levr.reference_code ELSE NULL END) current_dealer
		      ,(CASE WHEN levr.link_code IN ('13','25','26') THEN (SELECT customer_name || CASE WHEN nvl(DEALER_TYPE,'A') = 'A' THEN ' (In House Dealer)' ELSE NULL END FROM customer_master WHERE cust_ref_code = levr.reference_code AND active = 'Y' and rownum = '1') ELSE NULL END) current_dealer_name
		      ,(CASE WHEN levr.link_code IN ('4') THEN (CASE WHEN levr.reference_code IS NOT NULL THEN levr.reference_code ELSE sll.sold_cust END) ELSE NULL END) sold_dealer
		      ,trnh_CHD.PURITYCODE PURITY_CODE
		      ,names.PRIMARY_CONTACT
		      ,BMT.metal_id metalcode
		      ,BST.SUBMETAL
		      ,daing.sort_id
		      ,daing.SORT_DESCRIPTION
			  ,(SELECT DESIGNER_CODE FROM CUSTOMER_MASTER WHERE CUST_REF_CODE= names.cust_ref_code and rownum = '1') designation
		FROM TRAN_DOCKET_STOCK_HDR trnh_A
		INNER JOIN TRAN_DOCKET_STOCK_DTL trnd_A ON trnh_A.stock_hdr_code = trnd_A.stock_hdr_code
            INNER JOIN TRANH_MRR_HDR trnh_CHD ON trnh_CHD.MRR_CODE=trnh_A.MELT_ALLOY_MRR_ID AND trnh_CHD.PURITYCODE= trnd_A.PURITYCODE AND trnh_CHD.ORNAMENT_STOCK_CODE = TRND_A.LOT_DTL_ID
        INNER JOIN CUSTOMER_MASTER names
		ON trnh_A.ondocustcode = names.cust_ref_code
		and trnh_A.firm_id = names.firm_id
            LEFT JOIN ITEM_MASTER daing ON trnd_A.ITEM_CODE = daing.item_id AND trnh_CHD.firm_id = daing.firm_id
		      LEFT JOIN ( SELECT item_id
				               ,LOT_ID
				               ,firm_id
				               ,lot_dtl_id
				               ,chit_type
				               ,dtl_id
				        FROM LOT_DTL) uselot ON trnd_A.dtl_id = uselot.dtl_id
			AND trnh_CHD.stone_chit_dtl_id = uselot.chit_type
			AND trnh_CHD.firm_id = uselot.firm_id
                  LEFT JOIN ( SELECT state_code new_state_code
					     ,firm_id new_firm_id
				FROM state_master
				WHERE default_status = 'Y') lcstate ON 1 = 1
			AND lcstate.new_firm_id = trnh_A.firm_id
            LEFT JOIN (SELECT link_code ,reference_code ,transaction_date ,customer_ref_code ,firm_id ,punchorder validatebit FROM lifecycle_details WHERE link_code IN ('13','25','26') AND punchorder IS NULL
				UNION
				SELECT DISTINCT 	link_code 	,reference_code ,transaction_date , (SELECT uh_pan FROM TRANH_MRR_HDR WHERE TRANH_MRR_HDR.firm_id = lifecycle_details.firm_id AND lifecycle_details.reference_code = mrr_code) customer_ref_code ,firm_id ,punchorder validatebit  FROM  lifecycle_details WHERE link_code IN ('13','25','26') AND punchorder IS NOT NULL)lcyc  ON lcyc.customer_ref_code = trnh_CHD.MRR_CODE AND lcyc.firm_id = trnh_A.firm_id AND lcyc.transaction_date <= trnh_A.transaction_date AND ((lcyc.validatebit = '0' AND trnd_A.PUNCHORDER IS not NULL) OR (nvl(lcyc.validatebit,'A') = 'A'))
			LEFT JOIN LIFECYCLE_DETAILS levr ON levr.link_code = (CASE WHEN trnh_A.LINK_CODE = '59' THEN (CASE WHEN trnd_A.returntype IN('ZRS','IAR','GRN') THEN (CASE WHEN trnd_A.returntype = 'ZRS' THEN '5' WHEN trnd_A.returntype = 'IAR' THEN '2' WHEN TRND_A.returntype = 'GRN' THEN '5' END) ELSE trnh_A.LINK_CODE END) WHEN trnh_A.LINK_CODE IN ('46','108') THEN '4' ELSE trnh_A.LINK_CODE END) AND levr.reference_code = trnh_A.reference_code AND levr.firm_id = trnh_A.firm_id AND ((levr.punchorder = TRND_A.punchorder) OR (TRND_A.punchorder IS NULL AND nvl(levr.punchorder,'A') = 'A')) and levr.transaction_date <= trnh_A.TRANSACTION_DATE
			LEFT JOIN (SELECT DISTINCT	link_code 	,reference_code ,transaction_date ,customer_ref_code ,firm_id ,punchorder FROM lifecycle_details WHERE link_code IN ('4') AND punchorder IS NULL
				UNION
				SELECT DISTINCT 	link_code 	,reference_code ,transaction_date ,customer_ref_code ,firm_id ,punchorder FROM  lifecycle_details WHERE link_code IN ('4') AND punchorder IS NOT NULL)sales ON 1 = 1
			AND sales.link_code = '4'
			AND sales.punchorder = TRND_A.punchorder
			AND levr.punchorder = sales.punchorder
			AND sales.firm_id = trnd_A.firm_id
			AND sales.firm_id = trnh_A.firm_id
			AND levr.firm_id = sales.firm_id
			AND trnh_A.SOLD_OUT = 'N'
			AND sll.transaction_date = sales.transaction_date and sll.transaction_date <= trnh_A.TRANSACTION_DATE
			AND	nvl(sales.reference_code, 'A') = nvl(levr.reference_code, nvl(sales.reference_code, 'A'))
		      LEFT JOIN (SELECT BRANCH_METAL_TYPE.metal_type_code metal_id
				               ,BRANCH_METAL_TYPE.metal_type_code
				               ,BRANCH_METAL_TYPE.metal_name AS METALNAME
		               FROM BRANCH_METAL_TYPE
		               UNION
		               SELECT ''
			               ,'A'
 					       ,'ALL' FROM DUAL) BMT ON BMT.metal_type_code = CASE WHEN nvl(trnd_A.metal_type_code, '@') = '@' AND daing.metal_short_code IS NOT NULL THEN TRIM(daing.metal_short_code) ELSE trnd_A.metal_type_code END
		      INNER JOIN BRANCH_SUBMETAL BST ON BST.submetal_id = trnh_CHD.kachaorjuna
		WHERE upper(trnh_A.TRANSACTION_STATUS) != 'CANCEL' AND trunc(trnh_A.transaction_date) = TO_DATE('" + tdTransactiondate.ToString("yyyy/MM/dd") + @"', 'yyyy/MM/dd') and trnh_A.firm_id = '" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + @"' " + (lcBranchfilter == "" ? "" : " and trnh_A.branch_code in" + lcBranchfilter.Replace(" IN (", " (")) + @"
		GROUP BY trnh_A.firm_id ,MRR_PUNCHNO ,trnh_A.punchorder ,trnh_A.branch_code ,MRR_CODE ,names.CUSTOMER_GST ,names.CUSTOMER_NAME ,names.cust_ref_code ,names.CUST_REF_CODE ,names.INTRODUCER ,names.locality_id ,DOCKET_NUMBER ,ITEM_NAME ,daing.item_id ,PURITY ,CRAFT_ID ,STOCK_TYPE ,trnd_A.LABOUR_AMT ,trnd_A.CGST_AMT ,trnd_A.SGST_AMT ,trnd_A.IGST_AMT ,trnd_A.STONE_AMT ,names.PRIMARY_CONTACT ,names.introducer_code ,BMT.metal_id ,BST.SUBMETAL ,daing.sort_id ,daing.SORT_DESCRIPTION ,daing.dtl_id ,uselot.lot_id ,daing.stock_short_code ,lcstate.new_state_code,trnh_CHD.per_gram,CASE WHEN levr.link_code IN ('13','25','26') THEN levr.reference_code ELSE NULL END,CASE WHEN levr.link_code IN ('13','25','26') THEN (SELECT customer_name || CASE WHEN nvl(DEALER_TYPE,'A') = 'A' THEN ' (In House Dealer)' ELSE NULL END FROM customer_master WHERE cust_ref_code = levr.reference_code AND active = 'Y' and rownum = '1') ELSE NULL END,CASE WHEN levr.link_code IN ('4') THEN (CASE WHEN levr.reference_code IS NOT NULL THEN levr.reference_code ELSE sll.sold_cust END) ELSE NULL END,trnh_CHD.PURITYCODE)trnh_A
		GROUP BY firmcode ,MRR_CODE ,entryid ,branch_code ,punchorder ,docket_number ,customer_gst ,cust_ref_code ,customer_name ,customer_id ,introducer ,introducer_name ,locality ,itemname ,item_id ,purity ,craftcode ,itemtype ,labouramount ,current_dealer ,current_dealer_name ,sold_dealer ,primary_contact ,metalcode ,submetal ,sort_id ,sort_description ,designation";

                // The adapter is held on loLdcommon rather than in a local so the finally block
                // can dispose it. It runs on the caller's connection, which is already open; Fill
                // leaves an open connection open, hence the explicit Close below.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcmd, loLdcommon.gcConn);
                // Fill adds the result columns to table along with one row per outer group. A day
                // with no matching dockets yields a table with zero rows, not null. Database
                // errors surface as exceptions and are handled in the catch.
                loLdcommon.moDataadapter.Fill(table);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                lcSqlcmd = null;
                // On success gcErrormessage carries a status line, for example "Number of records
                // returned : 3" for three rows. A non-empty message alone therefore does not mean
                // failure.
                loLdcommon.gcErrormessage = "Number of records returned : " + table.Rows.Count.ToString();
                return table;
            }
            catch (Exception exc)
            {
                string lcErrorlocation = string.Empty;
                // Keeps the stack-trace text starting six characters past the first " in" match. A
                // match at index 0 is skipped, and lcErrorlocation stays empty when nothing
                // matches.
                if (System.Text.RegularExpressions.Regex.IsMatch(exc.StackTrace, " [Ii]n *"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(exc.StackTrace, " [Ii]n *").Index > 0)
                    {
                        lcErrorlocation = exc.StackTrace.Substring(System.Text.RegularExpressions.Regex.Match(exc.StackTrace, " [Ii]n *").Index + 6);
                    }
                }
                // The message stacks a fixed heading, exc.Message, and then "Error
                // Location:getPayoutregister->" followed by the cut stack text. GetCurrentMethod
                // is called here inside this method, so it names getPayoutregister.
                loLdcommon.gcErrormessage = "Error has occurred while retrieving data from Database\r\n" + exc.Message + Environment.NewLine + "Error Location:" + System.Reflection.MethodBase.GetCurrentMethod().Name + "->" + lcErrorlocation;
                // The connection is closed here before finally disposes it, as on the success
                // path. A connection that is no longer Open skips the Close and is only disposed.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // Logs the stack trace, the composed message, the firm, the user id joined
                // directly to the login IP with no separator, and lcSqlcmd. lcSqlcmd is empty if
                // the failure came before the query text was built.
                loLdcommon.WriteToErrorLog("", exc.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlcmd);
                return null;
            }
            finally
            {
                // Runs after every return above, including the early null returns, where no
                // adapter was created in this call; the null-conditional covers those exits.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                // The connection is disposed, not just closed, and the field is cleared. The next
                // call therefore needs a newly assigned, open gcConn.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }

    }
}
