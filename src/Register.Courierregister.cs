/*
 * Builds and runs one Oracle query that returns FA_TRANS_MASTER rows with FGROUP '90' in a date
 * range as a DataTable, with one row per zone, branch, serial and document group.
 * getCourierregister takes its connection, firm, branch and user settings from the passed
 * ldclasslibrary object. It adds a branch-access restriction chosen from the branch id and
 * sub-branch settings, then optional LIKE filters for client, branch, region and zone. Filter
 * values are bound as named Oracle parameters, while dates and sub-branch lists are written into
 * the SQL text. Outcome text goes to gcErrormessage, and the object's connection is disposed and
 * set to null on every exit, so each call needs a freshly opened connection.
 */
using Microsoft.VisualBasic;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using BLL;
using Ldcommon;

namespace commonregister
{
	public partial class Register : BllDisposable
	{
		/// <summary>
		/// Returns the filled table on success. On any failure it returns null, and gcErrormessage
		/// holds the reason. Each tnEntire flag set to 0 turns on the matching text filter, and any
		/// other value leaves that dimension unfiltered.
		/// </summary>
		public DataTable getCourierregister(int tnAngleselection, DateTime tdStartdate, DateTime tdEnddate, ldclasslibrary loLdcommon, int tnEntireclient, string tcClientfilter, int tnEntirebranch, string tcBranchfilter, int tnEntireregion, string tcRegionfilter, int tnEntirezone, string tcZonefilter)
		{
			string cmdStr = string.Empty;
			OracleCommand oracleCommand = new OracleCommand();
			// Binding by name lets :firmnumber appear in both the branch subquery and the main
			// WHERE clause while being added only once. It also means the order in which
			// parameters are added below does not matter.
			oracleCommand.BindByName = true;
			try
			{
				// The caller must open the connection first. The early return still passes through
				// the finally block, so the connection is disposed there as well.
				if (loLdcommon.gcConn.State != ConnectionState.Open)
				{
					loLdcommon.gcErrormessage = "E179: ";
					return null;
				}
				// A 32-bit process on a 64-bit OS is rejected with E205. A 32-bit OS skips this
				// check entirely.
				if (Environment.Is64BitOperatingSystem)
				{
					if (!Environment.Is64BitProcess)
					{
						loLdcommon.gcErrormessage = "E205: ";
						if (loLdcommon.gcConn.State == ConnectionState.Open)
						{
							loLdcommon.gcConn.Close();
						}
						return null;
					}
				}
				string subbranchFilter = "";
				string subbranchcodeFilter = "";
				// The branch restriction applies only when gcBranchid starts with "3" and is not
				// "3999999999". Every other branch id gets no BRANCHCODE restriction from this
				// block.
				if (loLdcommon.gcBranchid.Substring(0, 1) == "3")
				{
					if (loLdcommon.gcBranchid != "3999999999")
					{
						if (loLdcommon.gnSubho == 1)
						{
							int index = 1;
							// Short lists of up to 75 entries, and individual logins, write the
							// codes inline. Longer lists fall through to the user-based subquery
							// in the else branch.
							if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
							{
								subbranchFilter = " AND FA_TRANS_MASTER.BRANCHCODE IN (SELECT BRANCHCODE FROM FA_BRANCH WHERE BRANCHCODE IN (";
								index = 0;
								// The loop appends quoted codes and stops before the first blank
								// entry that follows. For example, {"A","B","",""} yields IN ('A',
								// 'B')), so entries after a blank are never read.
								for (; index < loLdcommon.gaSubbranchho.Length; index++)
								{
									subbranchFilter = subbranchFilter + "'" + EscapeSqlLiteral(loLdcommon.gaSubbranchho[index]) + "'";
									if (index + 1 < loLdcommon.gaSubbranchho.Length)
									{
										if (loLdcommon.gaSubbranchho[index + 1].Trim() != string.Empty)
										{
											subbranchFilter += ", ";
										}
										else
										{
											break;
										}
									}
								}
								subbranchFilter += ")) ";
								// The second list is built only when at least one of these eight
								// flags equals 1. It is ANDed with the first list, so a row must
								// match both lists.
								if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
								{
									subbranchcodeFilter += " AND FA_TRANS_MASTER.BRANCHCODE IN (SELECT BRANCHCODE FROM FA_BRANCH WHERE BRANCHCODE IN (";
									index = 0;
									// The same blank-terminated loop as above is applied to
									// gaSubbranchcode.
									for (; index < loLdcommon.gaSubbranchcode.Length; index++)
									{
										string subbranchcode = EscapeSqlLiteral(loLdcommon.gaSubbranchcode[index]);
										// The flags are tested in this order, and only the first
										// one set chooses the branch. Every branch except
										// cross-dealer appends the escaped code once.
										if (loLdcommon.gnFamilyfilter == 1)
										{
											subbranchcodeFilter = subbranchcodeFilter + "'" + subbranchcode + "'";
										}
										else if (loLdcommon.gnSubFamilyfilter == 1)
										{
											subbranchcodeFilter = subbranchcodeFilter + "'" + subbranchcode + "'";
										}
										else if (loLdcommon.gnDealerfilter == 1)
										{
											subbranchcodeFilter = subbranchcodeFilter + "'" + subbranchcode + "'";
										}
										else if (loLdcommon.gnCurDealerfilter == 1)
										{
											subbranchcodeFilter = subbranchcodeFilter + "'" + subbranchcode + "'";
										}
										else if (loLdcommon.gnCrossdealerfilter == 1)
										{
											// The cross-dealer case appends the same code twice,
											// for example 'X', 'X'. A repeated value in an IN list
											// matches the same rows as a single one.
											subbranchcodeFilter = subbranchcodeFilter + "'" + subbranchcode + "', '" + subbranchcode + "'";
										}
										else if (loLdcommon.gnTeamleaderfilter == 1)
										{
											subbranchcodeFilter = subbranchcodeFilter + "'" + subbranchcode + "'";
										}
										else if (loLdcommon.gnIntroducerfilter == 1)
										{
											subbranchcodeFilter = subbranchcodeFilter + "'" + subbranchcode + "'";
										}
										else
										{
											subbranchcodeFilter = subbranchcodeFilter + "'" + subbranchcode + "'";
										}
										if (index + 1 < loLdcommon.gaSubbranchcode.Length)
										{
											if (loLdcommon.gaSubbranchcode[index + 1].Trim() != string.Empty)
											{
												subbranchcodeFilter += ", ";
											}
											else
											{
												break;
											}
										}
									}
									subbranchcodeFilter += ")) ";
								}
							}
							else
							{
								// This filter reuses :firmnumber, which is bound once further
								// down. It adds only the userid parameter here.
								subbranchFilter = " AND FA_TRANS_MASTER.BRANCHCODE IN (SELECT BRANCHCODE FROM FA_BRANCH WHERE BRANCHCODE = :firmnumber AND USER_ID = :userid)";
								oracleCommand.Parameters.Add(new OracleParameter("userid", loLdcommon.gcUserid ?? string.Empty));
							}
						}
						else
						{
							// When sub-head-office mode is off, the restriction narrows to the
							// user's own gcBranchcode. A null code binds as an empty string.
							subbranchFilter = " AND FA_TRANS_MASTER.BRANCHCODE IN (SELECT BRANCHCODE FROM FA_BRANCH WHERE BRANCHCODE = :branchcode)";
							oracleCommand.Parameters.Add(new OracleParameter("branchcode", loLdcommon.gcBranchcode ?? string.Empty));
						}
					}
				}
				string clientFilter = string.Empty;
				if (tnEntireclient == 0)
				{
					// The filter matches against code and name joined by a colon, and "*" in the
					// input becomes the SQL wildcard "%". For example, "C01*" matches any client
					// whose code starts with C01.
					clientFilter = " AND (FA_TRANS_MASTER.CLENTCODE || ':' || FA_TRANS_MASTER.CLNTNAME LIKE :clientfilter) ";
					oracleCommand.Parameters.Add(new OracleParameter("clientfilter", tcClientfilter.Replace("*", "%")));
				}
				string branchFilter = string.Empty;
				if (tnEntirebranch == 0)
				{
					branchFilter = " AND (FA_TRANS_MASTER.BRANCHSHO || FA_TRANS_MASTER.BRANCHCODE LIKE :branchfilter) ";
					oracleCommand.Parameters.Add(new OracleParameter("branchfilter", tcBranchfilter.Replace("*", "%")));
				}
				string regionFilter = string.Empty;
				if (tnEntireregion == 0)
				{
					regionFilter = " AND (FA_TRANS_MASTER.REGIONSHO LIKE :regionfilter) ";
					oracleCommand.Parameters.Add(new OracleParameter("regionfilter", tcRegionfilter.Replace("*", "%")));
				}
				string zoneFilter = string.Empty;
				if (tnEntirezone == 0)
				{
					zoneFilter = " AND (FA_TRANS_MASTER.ZONESHO LIKE :zonefilter) ";
					oracleCommand.Parameters.Add(new OracleParameter("zonefilter", tcZonefilter.Replace("*", "%")));
				}
				cmdStr = string.Empty;
				cmdStr += "SELECT ";
				cmdStr += "      FA_TRANS_MASTER.ZONESHO || '/' || SUBSTR(FA_TRANS_MASTER.BRANCHSHO,2,2) || '/' || FA_TRANS_MASTER.BRANCHCODE DEALERTOTAL, ";
				// The first six characters of YYYYMMDD give the year and month, then "-20" is
				// appended. A transaction in month YYYYMM therefore shows "YYYYMM-20".
				cmdStr += "      MAX(SUBSTR(TO_CHAR(FA_TRANS_MASTER.TRANSDATE,'YYYYMMDD'),1,6) || '-20') PAYMDATE, ";
				cmdStr += "      FA_TRANS_MASTER.SERIALID || '-' || FA_TRANS_MASTER.DOCUMENTNO SERIALDOCNO, ";
				// Combines the third character of ZONESHO, characters 2–3 of BRANCHSHO and the
				// branch code, separated by slashes.
				cmdStr += "      SUBSTR(FA_TRANS_MASTER.ZONESHO,3,1) || '/' ||  ";
				cmdStr += "      MAX(SUBSTR(FA_TRANS_MASTER.BRANCHSHO,2,2)) || '/' ||  ";
				cmdStr += "      MAX(FA_TRANS_MASTER.BRANCHCODE) SCRDEALERNO, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.DOCUMENTNO) DOCUMENTNO, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.TRANSDATE) SYSTEMDATE, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.ACIBSNOTE) BSNOTE, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.FGROUP|| '-' ||FA_TRANS_MASTER.TGROUP) KINDPAYMENT, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.INSCLASS) INSCLASS, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.CLASSCODE) CLASSCODE, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.CLNTNAME) CLNTNAME, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.SCNOID) SCNOID, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.RQFORMNO) POLICYNO, ";
				// SUM(0) columns like this one always return 0 for each group. They keep these
				// named columns in the result table.
				cmdStr += "      SUM(0) ENDORSENO, ";
				cmdStr += "      SUM(FA_TRANS_MASTER.CHARGEAMT) CHARGEAMT, ";
				cmdStr += "      SUM(FA_TRANS_MASTER.WHTAX) WHTAX, ";
				cmdStr += "      SUM(FA_TRANS_MASTER.DISCOUNT) DISCOUNT, ";
				cmdStr += "      SUM(FA_TRANS_MASTER.CWPFEE+FA_TRANS_MASTER.OFFICEFEE) FEE, ";
				cmdStr += "      SUM(FA_TRANS_MASTER.VAT) VAT, ";
				cmdStr += "      SUM(FA_TRANS_MASTER.NETPREMIUM+FA_TRANS_MASTER.ADJUSTPMSUM) NETPREMIUM, ";
				cmdStr += "      SUM(FA_TRANS_MASTER.TOTALPREMIUM) TOTALPREMIUM, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.ACTCLASSCODE) ACTCLASSCODE, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.CHDRPYPRMTYPE) CHDRPYPRMTYPE, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.BSTATUS) BSTATUS, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.CLENTCODE) CLENTCODE, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.USER_ID) USER_ID, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.BILLTYPE) BILLTYPE, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.RQFORMNO1) RQFORMNO1, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.RQFORMNO2) RQFORMNO2, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.CFEEPACKAGE) CFEEPACKAGE, ";
				cmdStr += "      SUM(FA_TRANS_MASTER.CFEE) CFEE, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.ISSUEDATE) ISSUEDATE, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.RISKDATE) RISKDATE, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.SIGNDATE) SIGNDATE, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.SCTYPEINC) SCTYPEINC, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.DOCUMENTNO) POLICYID, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.BRANCHSHO) BRANCHSHO, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.BRANCHCODE) BRANCHCODE, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.SERIALID) SERIALID, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.RECEIVETYPE) RECEIVETYPE, ";
				cmdStr += "      SUM(FA_TRANS_MASTER.ADJUSTPMSUM) ADJUSTPMSUM, ";
				cmdStr += "      SUM(FA_TRANS_MASTER.CWPFEE) CWPFEE, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.DISCOUNTNO) DISCOUNTNO, ";
				cmdStr += "      SUM(FA_TRANS_MASTER.OFFICEFEE) OFFICEFEE, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.CLASSNAME) COURIERNAME, ";
				cmdStr += "      SUM(FA_TRANS_MASTER.SUMINSURED) SUMINSURED, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.PACKAGENO) COURIERNO, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.PRODTYPE) PRODTYPE, ";
				cmdStr += "      SUM(0) AS ACTUALCLTREF, ";
				cmdStr += "      SUM(0) INSURERPREFIX, ";
				cmdStr += "      SUM(0) INSURERREF, ";
				cmdStr += "      SUM(0) INSURERBASEREF, ";
				cmdStr += "      SUM(0) BROKERCODE, ";
				cmdStr += "      SUM(0) CHKODECODE, ";
				cmdStr += "      SUM(0) APNAME, ";
				cmdStr += "      SUM(0) APTELNO, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.CUSTOMERORPER) CUSTOMERORPER, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.REQTYPE) REQTYPE, ";
				cmdStr += "      SUM(0) ISSUERDATE, ";
				cmdStr += "      SUM(0) CHECKERDATE, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.ISSUERNAME) ISSUERNAME, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.CHECKERNAME) CHECKERNAME, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.CLIENTEMAIL) CLIENTEMAIL, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.CLIENTMOBILENO) CLIENTMOBILENO, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.BILLREFNO) BILLREFNO, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.EPFEENO) EPFEENO, ";
				cmdStr += "      SUM(FA_TRANS_MASTER.HRTBCHARGEAMT) HRTBCHARGEAMT, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.FGROUP) FGROUP, ";
				cmdStr += "      SUM(FA_TRANS_MASTER.EPFEEAMT) EPFEEAMT, ";
				cmdStr += "      SUM(FA_TRANS_MASTER.SCFEE) SCFEE, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.TGROUP) TGROUP, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.REGIONSHO) REGIONSHO, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.ZONESHO) ZONESHO, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.OTHERDISCFLAG) OTHERDISCFLAG, ";
				cmdStr += "      SUM(FA_TRANS_MASTER.OTHERDISCAMT) OTHERDISCAMT, ";
				cmdStr += "      SUM(FA_TRANS_MASTER.PAYMENTDUE) PAYMENTDUE, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.SPECIALFLAG) SPECIALFLAG, ";
				cmdStr += "      SUM(FA_TRANS_MASTER.LDEFEE) LDEFEE, ";
				cmdStr += "      SUM(FA_TRANS_MASTER.LDEFEEAMT) LDEFEEAMT, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.SLAVECLASSCODE) SLAVECLASSCODE, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.STOPSENDSMSFLAG) STOPSENDSMSFLAG, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.MATCHTRANSFLAG) MATCHTRANSFLAG, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.TRANSDATE) TRANSDATE, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.CASTATECODE) CASTATECODE, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.CASTATEDESC) CASTATEDESC, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.OFTDISCOUNTFLAG) OFTDISCOUNTFLAG, ";
				cmdStr += "      SUM(FA_TRANS_MASTER.OFTDISCOUNT) OFTDISCOUNT, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.OFTILFLAG) OFTILFLAG, ";
				cmdStr += "      SUM(FA_TRANS_MASTER.OFTILMINPREMIUM) OFTILMINPREMIUM, ";
				cmdStr += "      SUM(FA_TRANS_MASTER.OFTILDISCOUNT) OFTILDISCOUNT, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.OFTILDISCOUNTAPP) OFTILDISCOUNTAPP, ";
				cmdStr += "      SUM(FA_TRANS_MASTER.OFTILCHRGAMT) OFTILCHRGAMT, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.TELLERNO) TELLERNO, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.RECEIVETIME) RECEIVETIME, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.USER_ID) AS CASHIER, ";
				cmdStr += "      MAX(FA_TRANS_MASTER.REMARK) REMARKS1, ";
				cmdStr += "      SUM(FA_TRANS_MASTER.ACHRGAMT) AS ACHRGAMT ";
				// This is an inner join, so transactions whose CLASSCODE has no row in
				// SC_CLASS_MASTER are left out of the report.
				cmdStr += " FROM ";
				cmdStr += "   FA_TRANS_MASTER ";
				cmdStr += "   JOIN SC_CLASS_MASTER ON  FA_TRANS_MASTER.CLASSCODE = SC_CLASS_MASTER.CLASSCODE  ";
				cmdStr += " WHERE ";
				cmdStr += "   FA_TRANS_MASTER.FGROUP IN ('90') AND ";
				cmdStr += "   FA_TRANS_MASTER.FIRMNUMBER = :firmnumber";
				oracleCommand.Parameters.Add(new OracleParameter("firmnumber", loLdcommon.gcFirmnumber ?? string.Empty));
				// The start bound compares against the raw TRANSDATE from midnight of the start
				// day. The end bound truncates TRANSDATE, so the whole end day is included, up to
				// 23:59:59. Formatting with InvariantCulture keeps the dd/MM/yyyy text matching
				// the DD/MM/YYYY mask.
				cmdStr = cmdStr + " AND FA_TRANS_MASTER.TRANSDATE >= TO_DATE('" + tdStartdate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + "','DD/MM/YYYY')";
				cmdStr = cmdStr + " AND TRUNC(FA_TRANS_MASTER.TRANSDATE) <= TO_DATE('" + tdEnddate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + "','DD/MM/YYYY')";
				// Unused filters are empty strings, so they add only spaces. Every condition is
				// ANDed onto the WHERE clause.
				cmdStr = cmdStr + clientFilter + " " + branchFilter + " " + regionFilter + " " + zoneFilter + " " + subbranchFilter + " " + subbranchcodeFilter;
				// These five columns define a group. Non-grouped columns therefore use MAX to pick
				// one value per group and SUM to total the amounts.
				cmdStr += " GROUP BY FA_TRANS_MASTER.ZONESHO, FA_TRANS_MASTER.BRANCHSHO, FA_TRANS_MASTER.BRANCHCODE, FA_TRANS_MASTER.SERIALID, FA_TRANS_MASTER.DOCUMENTNO ";
				cmdStr += " ORDER BY FA_TRANS_MASTER.ZONESHO, FA_TRANS_MASTER.BRANCHSHO,  FA_TRANS_MASTER.BRANCHCODE, FA_TRANS_MASTER.SERIALID, FA_TRANS_MASTER.DOCUMENTNO";
				oracleCommand.CommandText = cmdStr;
				oracleCommand.Connection = loLdcommon.gcConn;
				// The adapter is stored on the shared object, and the finally block disposes it
				// and clears the field.
				loLdcommon.moDataadapter = new OracleDataAdapter(oracleCommand);
				DataTable dataTable = new DataTable();
				int rowCount = loLdcommon.moDataadapter.Fill(dataTable);
				// The connection is closed as soon as Fill has buffered the rows, because the
				// DataTable no longer needs it.
				if (loLdcommon.gcConn.State == ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}
				cmdStr = null;
				// The message reports the number of rows that Fill loaded.
				loLdcommon.gcErrormessage = "Retrieved Successfully [\u0e23\u0e32\u0e22\u0e01\u0e32\u0e23 " + dataTable.Rows.Count.ToString();
				return dataTable;
			}
			catch (Exception ex)
			{
				string errorLine = string.Empty;
				// When the stack trace contains text matching this pattern, errorLine becomes
				// everything from six characters after the match start. For example, a match at
				// index 40 gives the substring from 46 onward. A match at index 0 leaves errorLine
				// empty.
				if (Regex.IsMatch(ex.StackTrace, ".b__\\d{1,3}"))
				{
					Match match = Regex.Match(ex.StackTrace, ".b__\\d{1,3}");
					if (match.Index > 0)
					{
						errorLine = ex.StackTrace.Substring(match.Index + 6);
					}
				}
				loLdcommon.gcErrormessage = "E476: " + ex.Message + Environment.NewLine + "Error Method: " + MethodBase.GetCurrentMethod().Name + "\r\nError Line: " + errorLine;
				if (loLdcommon.gcConn.State == ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}
				// The log receives cmdStr, which holds whatever SQL had been built when the
				// exception was thrown. The user id and IP address are passed joined into one
				// argument.
				loLdcommon.WriteToErrorLog("Register", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, cmdStr);
			}
			finally
			{
				// This block runs on every path, including the E179 and E205 returns. It disposes
				// the command, the adapter and the connection, then nulls the shared fields, so
				// later calls must set a new gcConn.
				loLdcommon.moDataadapter?.Dispose();
				loLdcommon.moDataadapter = null;
				oracleCommand.Dispose();
				loLdcommon.gcConn?.Dispose();
				loLdcommon.gcConn = null;
			}
			// This line is reached only after the catch block has run, so a null result always
			// comes with an E476 message.
			return null;
		}
	}
}
