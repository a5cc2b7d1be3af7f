/*
 * Builds and runs an Oracle query that returns the item_id values of open items for the caller's
 * firm up to a transaction date, optionally narrowed by branch and by item filter views.
 * Everything goes through the passed ldclasslibrary object: its open connection, branch
 * identifiers, filter flags and sub-branch arrays shape the SQL, its data adapter fills the table,
 * and gcErrormessage reports the outcome. The finally block disposes and nulls the adapter and the
 * connection on every exit, including the early returns, so each call needs a freshly opened
 * connection. On any exception the method logs the error and returns null.
 */
using System;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Data;
using Ldcommon;
using BLL;
using System.Text.RegularExpressions;
namespace commonregister
{
	public partial class Register : BLL.BllDisposable
	{
		/// <summary>
		/// Returns the filled table, or null when the connection is not open, the process/OS
		/// bitness check fails, or the query throws; gcErrormessage explains which.
		/// </summary>
		public System.Data.DataTable getPledgepickupvalue(int tnAngleselection, System.DateTime tdTransactiondate, Ldcommon.ldclasslibrary  loLdcommon)
		{
			string lcSqlselect = String.Empty;
			try
			{
				
				// The connection must already be open on entry; this early return still reaches
				// the finally block, which disposes the connection.
				if (loLdcommon.gcConn.State != ConnectionState.Open)
				{
					loLdcommon.gcErrormessage = "Connection object is not in open state...";
					return null;
				}
				// A 32-bit process on a 64-bit OS is refused before any SQL is built.
				if (Environment.Is64BitOperatingSystem)
				{
					if (!Environment.Is64BitProcess)
					{
						loLdcommon.gcErrormessage = "Cannot run Current Process on 64bit OS as Application is targetted for x86 platform. Please update target platform";
						if (loLdcommon.gcConn.State == ConnectionState.Open)
						{
							loLdcommon.gcConn.Close();
						}
						return null;
					}
				}
				string  lcBranchcode = "";
				string  lcBranchitems = "";
				// Only branch ids starting with "H" other than "HO" get a branch restriction; "HO"
				// and every other id leave lcBranchcode and lcBranchitems empty, so the whole firm
				// is queried.
				if (loLdcommon.gcBranchid.Substring(0, 1) == "H")
				{
					if (loLdcommon.gcBranchid != "HO")
					{
						// gnSubho equal to 1 means the caller's sub-branch list is used; otherwise
						// only the caller's own gcBranchcode is matched.
						if (loLdcommon.gnSubho == 1)
						{
							int lnCnt = 1;
							// Up to 75 sub-branches, or any individual login, gives an inline
							// quoted list; larger lists are replaced by a ho_branches subquery
							// keyed on the user id.
							if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
							{
								lcBranchcode = " and branch_code in (";
								
								// The list stops at the first blank entry after the current one,
								// so for {"B1","B2","",...} the trace gives ",", then ")" and
								// break, yielding " and branch_code in ('B1','B2')".
								for (lnCnt = 0; lnCnt <= loLdcommon.gaSubbranchho.Length - 1; lnCnt++)
								{
									lcBranchcode = lcBranchcode + "'" + EscapeSqlLiteral(loLdcommon.gaSubbranchho[lnCnt]) + "'";
									if (lnCnt + 1 <= loLdcommon.gaSubbranchho.Length - 1)
									{
										if (loLdcommon.gaSubbranchho[lnCnt + 1].Trim() != String.Empty)
										{
											lcBranchcode += ",";
										}
										else
										{
											lcBranchcode += ")";
											break;
										}
									}
									else
									{
										lcBranchcode += ")";
									}
								}
								// When any filter flag is set, one item_id subquery per
								// gaSubbranchcode entry is joined with union inside an "item_id in
								// (...)" clause.
								if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
								{
									lcBranchitems += " and item_id in (";
									
									for (lnCnt = 0; lnCnt <= loLdcommon.gaSubbranchcode.Length - 1; lnCnt++)
									{
										// Flags are tested in this fixed order, so the first set
										// flag wins; the relationship filter alone reaches the
										// istddet branch.
										if (loLdcommon.gnFamilyfilter == 1)
										{
											// thp.firm_number correlates each subquery with the
											// outer derived table aliased thp in the main query.
											lcBranchitems = lcBranchitems + " select item_id from famdet_vw where firm_number=thp.firm_number and branch_code  IN('" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnCnt]) + "')";
										}
										else if (loLdcommon.gnSubFamilyfilter == 1)
										{
											lcBranchitems = lcBranchitems + " select item_id from subfamdet_vw where firm_number=thp.firm_number and branch_code  IN('" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnCnt]) + "')";
										}
										else if (loLdcommon.gnDealerfilter == 1)
										{
											lcBranchitems = lcBranchitems + " select item_id from dealerdet_vw where firm_number=thp.firm_number and branch_code  IN('" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnCnt]) + "')";
										}
										else if (loLdcommon.gnCurDealerfilter == 1)
										{
											lcBranchitems = lcBranchitems + " select item_id from curdealerdet_vw where firm_number=thp.firm_number and branch_code  IN('" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnCnt]) + "')";
										}
										else if (loLdcommon.gnCrossdealerfilter == 1)
										{
											// Cross-dealer rows are dealer items of the branch
											// whose cross_branch_code is not that same branch.
											lcBranchitems = lcBranchitems + " select item_id from dealerdet_vw where firm_number=thp.firm_number and  branch_code  IN('" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnCnt]) + "') and  cross_branch_code not IN('" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnCnt]) + "')";
										}
										else if (loLdcommon.gnTeamleaderfilter == 1)
										{
											lcBranchitems = lcBranchitems + " select item_id from teamleaderdet_vw where firm_number=thp.firm_number and branch_code  IN('" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnCnt]) + "')";
										}
										else if (loLdcommon.gnIntroducerfilter == 1)
										{
											lcBranchitems = lcBranchitems + " select item_id from introducerdet_vw where firm_number=thp.firm_number and branch_code  IN('" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnCnt]) + "')";
										}
										else
										{
											lcBranchitems = lcBranchitems + "  select item_id from istddet where firm_number=thp.firm_number and branch_code  IN('" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnCnt]) + "')";
										}
										// Same termination rule as the branch list: a blank
										// following entry closes the clause with ")" and ends the
										// loop.
										if (lnCnt + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
										{
											if (loLdcommon.gaSubbranchcode[lnCnt + 1].Trim() != String.Empty)
											{
												lcBranchitems += " union ";
											}
											else
											{
												lcBranchitems += ")";
												break;
											}
										}
										else
										{
											lcBranchitems += ")";
										}
									}
								}
							}
							else
							{
								lcBranchcode = " and branch_code in ( ";
								// Branches are looked up at query time from ho_branches for this
								// firm, with gcUserid as the ho_code.
								lcBranchcode = lcBranchcode + " select br.branch_code from ho_branches br where  br.firm_number='" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "'  and br.ho_code = '" + EscapeSqlLiteral(loLdcommon.gcUserid) + "' )";
								lcBranchcode += " ";
							}
						}
						else
						{
							lcBranchcode = " and branch_code in ('" + EscapeSqlLiteral(loLdcommon.gcBranchcode) + "')";
						}
					}
				}
				lcSqlselect = String.Empty;
				
				// The inner query is a union all of four selects: open rows (closed is null) from
				// the _vw and _mv sources, then the same two with a positive amount; union all
				// keeps duplicates, so an item with a positive amount appears more than once.
				lcSqlselect += "select  item_id  from (";
				lcSqlselect += "select thpp.firm_number,thpp.item_id,thpp.branch_code from welcome_letter_details_vw  thp,";
				lcSqlselect += "thpp_incomereport_vw thpp where  ";
				lcSqlselect += "thp.firm_number='" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "' and ";
				// The date is sent as a dd-MMM-yyyy text literal, with the month abbreviation
				// taken from the current culture, and compared inclusively.
				lcSqlselect += "thp.transaction_date <='" + tdTransactiondate.ToString("dd-MMM-yyyy") + "' and ";
				lcSqlselect += "thpp.firm_number = thp.firm_number and  ";
				lcSqlselect += "thpp.angle_number = thp.angle_number and  ";
				lcSqlselect += "thpp.closed is null  union all ";
				lcSqlselect += "select thpp.firm_number,thpp.item_id,thpp.branch_code  from welcome_letter_details_mv   thp,";
				lcSqlselect += "thpp_incomereport_vw thpp where  ";
				lcSqlselect += "thp.firm_number='" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "' and ";
				lcSqlselect += "thp.transaction_date <='" + tdTransactiondate.ToString("dd-MMM-yyyy") + "' and ";
				lcSqlselect += "thpp.firm_number = thp.firm_number and  ";
				lcSqlselect += "thpp.angle_number = thp.angle_number and  ";
				lcSqlselect += "thpp.closed is null  ";
				lcSqlselect += "union all ";
				lcSqlselect += "select thpp.firm_number,thpp.item_id,thpp.branch_code  from welcome_letter_details_vw  thp,";
				lcSqlselect += "thpp_incomereport_vw thpp where  ";
				lcSqlselect += "thp.firm_number='" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "' and ";
				lcSqlselect += "thp.transaction_date <='" + tdTransactiondate.ToString("dd-MMM-yyyy") + "' and ";
				lcSqlselect += "thpp.firm_number = thp.firm_number and  ";
				lcSqlselect += "thpp.angle_number = thp.angle_number and  ";
				// nvl falls back to due_amount when arrear_amount is null, so e.g. arrear null and
				// due 500 passes the > 0 test.
				lcSqlselect += "nvl(thpp.arrear_amount,thpp.due_amount)>0 and thpp.closed is null";
				lcSqlselect += " union all ";
				lcSqlselect += "select thpp.firm_number,thpp.item_id,thpp.branch_code  from welcome_letter_details_mv  thp,";
				lcSqlselect += "thpp_incomereport_vw thpp where  ";
				lcSqlselect += "thp.firm_number='" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "' ";
				lcSqlselect += "and thp.transaction_date <='" + tdTransactiondate.ToString("dd-MMM-yyyy") + "' and ";
				lcSqlselect += "thpp.firm_number = thp.firm_number and  ";
				lcSqlselect += "thpp.angle_number = thp.angle_number and  ";
				// The derived table is aliased thp; the appended branch and item filters and the
				// deleted_items check all refer to it.
				lcSqlselect += "nvl(thpp.arrear_amount,thpp.due_amount)>0 and thpp.closed is null) thp";
				lcSqlselect += " where  firm_number='" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "' ";
				// Either filter string may be empty, leaving only the firm condition.
				lcSqlselect = lcSqlselect + " " + lcBranchcode + " " + lcBranchitems;
				// Items with a deleted_items row that has a null delete_flag and a date on or
				// before the transaction date are excluded.
				lcSqlselect += "  and not exists ";
				lcSqlselect += "(select * from deleted_items where deleted_items.firm_number=thp.firm_number ";
				lcSqlselect += "and deleted_items.delete_flag is null and deleted_items.item_id= thp.item_id and ";
				lcSqlselect += "deleted_items.transaction_date<='" + tdTransactiondate.ToString("dd-MMM-yyyy") + "') ";


				
				
				// The adapter is kept on the shared object so the finally block can dispose it.
				loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSqlselect, loLdcommon.gcConn);
				DataTable loExporttable = new DataTable();
				loLdcommon.moDataadapter.Fill(loExporttable);
				if (loLdcommon.gcConn.State == ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}
				
				lcSqlselect = null;
				// The row count goes into gcErrormessage as a status on success.
				loLdcommon.gcErrormessage = "Query executed...." + loExporttable.Rows.Count;
				return loExporttable;
			}
			catch (Exception loExp)
			{
				string lcLinenumber = String.Empty;
				// The text after the first "Line " in the stack trace, skipping six characters,
				// becomes the reported line number; a match at position 0 or no match leaves it
				// empty.
				if (System.Text.RegularExpressions.Regex.IsMatch(loExp.StackTrace, "Line ", RegexOptions.Singleline))
				{
					if (System.Text.RegularExpressions.Regex.Match(loExp.StackTrace, "Line ", RegexOptions.Singleline).Index > 0)
					{
						lcLinenumber = loExp.StackTrace.Substring(System.Text.RegularExpressions.Regex.Match(loExp.StackTrace, "Line ", RegexOptions.Singleline).Index + 6);
					}
				}
				loLdcommon.gcErrormessage = "Error : " + loExp.Message + Environment.NewLine + "Function Name :" + System.Reflection.MethodBase.GetCurrentMethod().Name + "Line-Number :" + lcLinenumber;
				if (loLdcommon.gcConn.State == ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}
				// The SQL built so far is logged, which is empty if the failure came before query
				// construction.
				loLdcommon.WriteToErrorLog("getPledgepickupvalue", loExp.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlselect);
				return null;
			}
			finally
			{
				// Runs after every return path, so the caller's connection object is always
				// disposed and set to null.
				if (loLdcommon.moDataadapter != null)
				{
					loLdcommon.moDataadapter.Dispose();
				}
				loLdcommon.moDataadapter = null;
				loLdcommon.gcConn.Dispose();
				loLdcommon.gcConn = null;
			}
		}
	}

}

    // end Register
