/*
 * Builds per-member settlement SMS text for one firm. CuspaSmsemail first checks the connection,
 * the process bitness and the caller's filter. It then turns the login data held in loLdcommon
 * into branch or dealer restrictions, loads member settlement rows ordered by member id, and reads
 * the firm's organisation identity and SMS header, body and footer from mom.tm_sms. It walks the
 * rows from last to first, builds one message per member group, and writes each message into the
 * smstext column of that group's first row in table order. The ldclasslibrary object is shared
 * state: it brings in the open connection and login data, takes back the error or row-count text,
 * and has its adapter and connection disposed in the finally block.
 */
using System;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using BLL;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;

namespace commonregister
{
    public partial class Register : BLL.BllDisposable
    {
        /// <summary>
        /// Method to Capture and Return CCashSettlementL CURSOR Result.
        /// </summary>
        /// <param name="loLdcommon">ldCommon object</param>
        /// <param name="tnAngleselection">tnAngleselection</param>
        /// <param name="tcCashsettlementfilter">tcCashsettlementfilter</param>
        /// <returns>DataTable</returns>
        public DataTable CuspaSmsemail(int tnAngleselection, string tcCashsettlementfilter, Ldcommon.ldclasslibrary loLdcommon, DateTime tdTransactiondate)
        {
            // Kept up to date with each statement built, so the catch block can pass the statement
            // that failed to the error log.
            String lcSqlcommand = string.Empty;
            DataTable loCCashSettlementL;
            String lcAngleBranchcodelist, lcSubbranchholist;
            DataTable loOrgidentity, loSmsstatus;
            // The lcLast* values remember the previous eligible row, so the loop can tell when a
            // new member or scrip group starts. lcSms is the message being built. The two flags
            // record whether the template used series and quantity placeholders, which decides
            // what later plain "Scrip :" lines include.
            String lcPushMembers, lcLastmemberid, lcLastscrip, lcLastseries;
            int lnLastquantity;
            String lcSms;
            bool llSeriesadded, llQuantityadded;

            // Escapes &, < and > as markers that start with ~ instead of &. The markers hold none
            // of the three characters, so calling Clean again leaves them alone. Just before a
            // message is stored, every ~ becomes &, which gives &amp;, &lt; and &gt;. Example:
            // "A&B" becomes "A~amp;B" and is stored as "A&amp;B". Any tilde already in the data
            // also becomes &.
            string Clean(string tcText) => tcText.Replace("&", "~amp;").Replace("<", "~lt;").Replace(">", "~gt;");

            try
            {
                // The method never opens the connection, so callers must pass an open one.
                // Otherwise only the error text is set and null is returned, and the finally block
                // still disposes the connection.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = AL.DatabaseIssue;
                    return null;
                }

                // A 32-bit process on a 64-bit OS is refused. On a 32-bit OS the check is skipped.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = AL.ApplicationInNot64bitMode;
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                // The filter is appended as is after the firm condition in the settlement query's
                // WHERE clause, so it has to begin with a connective such as AND. An empty filter
                // returns null before any query runs.
                if (String.IsNullOrEmpty(tcCashsettlementfilter))
                {
                    loLdcommon.gcErrormessage = AL.LD_SPAGENEWSEGLain;
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                loCCashSettlementL = new DataTable();

                lcAngleBranchcodelist = "";
                lcSubbranchholist = "";
                // Branch restrictions apply only to logins whose branch id starts with "F" and is
                // not "FHO". Every other login, including "FHO", gets no extra clause. An empty
                // gcBranchid makes Substring throw and ends in the catch block.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "F")
                {
                    if (loLdcommon.gcBranchid != "FHO")
                    {
                        // Sub-head-office logins get a dealer list or a branch subquery. Other
                        // F-branches are limited to their own gcBranchcode in the else part.
                        if (loLdcommon.gnSubho == 1)
                        {
                            // At most 75 sub-branch entries, or an individual login of any size,
                            // are listed inline. Larger lists use a tm_branch subquery keyed to
                            // the firm and user id instead.
                            if ((loLdcommon.gaSubbranchho.Length <= 75) || loLdcommon.gnIndividuallogin == 1)
                            {
                                lcAngleBranchcodelist = " AND (LdDelete IS NULL AND DealerCode IN (";
                                // Quotes each code and closes the bracket at the end of the array
                                // or at the first blank entry after the current one. Example:
                                // {"A1","B2"," ","C3"} gives " AND (LdDelete IS NULL AND
                                // DealerCode IN ('A1','B2')) ", and C3 is dropped.
                                for (var i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                                {
                                    lcAngleBranchcodelist = lcAngleBranchcodelist + "'" + EscapeSqlLiteral(loLdcommon.gaSubbranchho[i]) + "'";
                                    if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty)
                                        {
                                            lcAngleBranchcodelist = lcAngleBranchcodelist + ",";
                                        }
                                        else
                                        {
                                            lcAngleBranchcodelist = lcAngleBranchcodelist + ")) ";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcAngleBranchcodelist = lcAngleBranchcodelist + ")) ";
                                    }

                                }

                                // Adds an optional BranchCode list with one Oracle function call
                                // per sub-branch code. The flags are tested in a fixed order, so
                                // when several are set only the first one that matches picks the
                                // code letter.
                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
                                {
                                    var i = 0;

                                    lcSubbranchholist = lcSubbranchholist + " AND (BranchCode  IN (";

                                    // Uses the same separator and blank-entry stop rule as the
                                    // dealer list. Letter order is family F, sub-family S, dealer
                                    // D, current dealer Y, cross dealer C and I, team leader T,
                                    // introducer I.
                                    for (i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                    {
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcSubbranchholist = lcSubbranchholist + " mom.MKT_PKG_UTILITIES.FN_GET_BRANCHCODES('" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + "','F')";
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcSubbranchholist = lcSubbranchholist + " mom.MKT_PKG_UTILITIES.FN_GET_BRANCHCODES('" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + "','S')";
                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcSubbranchholist = lcSubbranchholist + " mom.MKT_PKG_UTILITIES.FN_GET_BRANCHCODES('" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + "','D')";
                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            lcSubbranchholist = lcSubbranchholist + " mom.MKT_PKG_UTILITIES.FN_GET_BRANCHCODES('" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + "','Y')";
                                        }
                                        else if (loLdcommon.gnCrossdealerfilter == 1)
                                        {
                                            // Cross-dealer adds two calls for the same code, one
                                            // with 'C' and one with 'I', separated by a comma
                                            // inside the IN list.
                                            lcSubbranchholist = lcSubbranchholist + " mom.MKT_PKG_UTILITIES.FN_GET_BRANCHCODES('" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + "','C')" + " ," + " mom.MKT_PKG_UTILITIES.FN_GET_BRANCHCODES('" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + "','I')";
                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcSubbranchholist = lcSubbranchholist + " mom.MKT_PKG_UTILITIES.FN_GET_BRANCHCODES('" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + "','T')";
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcSubbranchholist = lcSubbranchholist + " mom.MKT_PKG_UTILITIES.FN_GET_BRANCHCODES('" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + "','I')";
                                        }
                                        else
                                        {
                                            // Reached when only the relationship flag (the one
                                            // flag of the outer test not checked above) is set, so
                                            // relationship uses 'C'.
                                            lcSubbranchholist = lcSubbranchholist + " mom.MKT_PKG_UTILITIES.FN_GET_BRANCHCODES('" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + "','C')";
                                        }
                                        if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                            {
                                                lcSubbranchholist = lcSubbranchholist + ",";
                                            }
                                            else
                                            {
                                                lcSubbranchholist = lcSubbranchholist + ")) ";
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            lcSubbranchholist = lcSubbranchholist + ")) ";
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Restricts BranchCode to active tm_branch rows of this firm whose
                                // marketing sub value equals the login's user id.
                                lcAngleBranchcodelist = " ";
                                lcAngleBranchcodelist = lcAngleBranchcodelist + " and (BranchCode in (select mbr_agn_code from mom.tm_branch " +
                                                         " where mbr_agn_status='A' AND  mbr_jc_entc = '02' and mbr_fi_code = '" +
                                                         EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "' and mbr_marketingsubvalue='" + EscapeSqlLiteral(loLdcommon.gcUserid) + "'";
                                lcAngleBranchcodelist = lcAngleBranchcodelist + "))";
                            }
                        }
                        else
                        {
                            // Non-sub-head-office F-branches see only rows of their own branch
                            // code.
                            lcAngleBranchcodelist = " and BranchCode='" + EscapeSqlLiteral(loLdcommon.gcBranchcode) + "'";

                        }
                    }
                }

                // The organisation identity is looked up by firm alone. Row 0 supplies the #ORGID#
                // value used in every footer.
                loOrgidentity = new DataTable();
                lcSqlcommand = "SELECT NVL(msi_cp_orgidentity,'') AS msi_cp_orgidentity,";
                lcSqlcommand += "msi_jp_cspacolumns from mom.tm_sms ";
                lcSqlcommand = lcSqlcommand + "WHERE msi_fi_code='" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "'";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcommand, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loOrgidentity);

                // A null column reads as an empty string through Convert.ToString. A missing row
                // or an empty identity stops the method before the settlement query runs.
                if (loOrgidentity.Rows.Count == 0 || String.IsNullOrEmpty(Convert.ToString(loOrgidentity.Rows[0]["msi_cp_orgidentity"])))
                {
                    loLdcommon.gcErrormessage = AL.SIGNATUREDETAILSEINADFASGRETSRWEsAde;
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                lcSqlcommand = string.Empty;
                // The inner select joins members to Orderstatement and applies the firm, caller
                // and branch clauses. It exposes LdDelete so the dealer clause can test it. The
                // outer select adds an empty VARCHAR2(4000) smstext column for the loop to fill.
                // "order by 1" sorts by MemberID, which keeps each member's rows together, and the
                // grouping loop depends on that.
                lcSqlcommand += "SELECT MemberID,BranchCode,clientname,receivernumber,NVL(commonsmscheck,'N') AS commonsmscheck,";
                lcSqlcommand += "ordernumber,dealercode,scripname,series,quantity,settlementdate,transactiontype,amount,";
                lcSqlcommand += "CAST(NULL AS VARCHAR2(4000)) AS smstext FROM (";
                lcSqlcommand += "SELECT mpi_memberid AS MemberID,BranchCode,mpi_cp_membername AS clientname,mpi_smsmobileno AS receivernumber,";
                lcSqlcommand += "commonsmscheck,ordernumber,dealercode,scripname,series,quantity,settlementdate,transactiontype,amount,LdDelete ";
                lcSqlcommand += "FROM mom.tm_members a INNER JOIN (Orderstatement) b ON a.mpi_memberid=b.memberid ";
                lcSqlcommand = lcSqlcommand + "WHERE mpi_fi_code='" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "'";
                lcSqlcommand = lcSqlcommand + " " + tcCashsettlementfilter + " " + lcAngleBranchcodelist + " " + lcSubbranchholist;
                lcSqlcommand += ") order by 1 ";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcommand, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loCCashSettlementL);

                // On success this row-count text stays in gcErrormessage, so callers see it even
                // when nothing failed.
                loLdcommon.gcErrormessage = "Rows count is - " + loCCashSettlementL.Rows.Count;

                // The template is chosen by firm and financial year, and only row 0 is read. With
                // no row, every table made so far is disposed and null is returned.
                loSmsstatus = new DataTable();
                lcSqlcommand = "Select msi_ap_smsstatus,msi_cp_exchangetype,";
                lcSqlcommand += "msi_cp_smsheader,msi_cp_smstext AS smstext,msi_cp_smsfooter ";
                lcSqlcommand += "from mom.tm_sms ";
                lcSqlcommand = lcSqlcommand + "where msi_fi_code='" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "'";
                lcSqlcommand = lcSqlcommand + " and msi_financialyear='" + EscapeSqlLiteral(loLdcommon.gcFinancialyear) + "'";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcommand, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loSmsstatus);
                if (loSmsstatus.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = AL.SIGNATUREDETAILSEINADFASGRETSRWEsAde;
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loOrgidentity?.Dispose();
                    loOrgidentity = null;
                    loCCashSettlementL?.Dispose();
                    loCCashSettlementL = null;
                    loSmsstatus?.Dispose();
                    loSmsstatus = null;
                    return null;
                }

                lcPushMembers = String.Empty;

                // Picks the separator appended after each message segment. Exchange types 2, 5, 6,
                // 7, 10 and 11 use AL.MEMBERID; any other type uses the literal "MPI_MEMBERID".
                switch (Convert.ToUInt32(loSmsstatus.Rows[0]["msi_cp_exchangetype"]))
                {
                    case 5:
                        lcPushMembers = AL.MEMBERID;
                        break;
                    case 6:
                    case 10:
                    case 11:
                        lcPushMembers = AL.MEMBERID;
                        break;
                    case 2:
                        lcPushMembers = AL.MEMBERID;
                        break;
                    case 7:
                        lcPushMembers = AL.MEMBERID;
                        break;
                    default:
                        lcPushMembers = "MPI_MEMBERID";
                        break;
                }

                lcLastmemberid = string.Empty;
                lcLastscrip = string.Empty;
                lcLastseries = string.Empty;
                lnLastquantity = 0;
                lcSms = string.Empty;
                llSeriesadded = false;
                llQuantityadded = false;

                // Walks from the last row to the first. Rows are sorted by MemberID, so a member's
                // group ends when a different member appears. Its message then goes to row s + 1,
                // the row visited last, which is that group's first row in table order. Row s + 1
                // always exists at that point, because lcLastmemberid and lcSms are only non-empty
                // after an earlier iteration.
                for (int s = loCCashSettlementL.Rows.Count - 1; s >= 0; s--)
                {
                    DataRow loRow = loCCashSettlementL.Rows[s];
                    // Only rows with a mobile number and commonsmscheck 'Y' add to the message.
                    // Any other row flushes the pending message onto row s + 1 with footer and
                    // #ORGID#, then clears lcSms. lcLastmemberid is kept, so a later eligible row
                    // of the same member continues without a new header.
                    if (!string.IsNullOrEmpty(Convert.ToString(loRow["receivernumber"])) && Convert.ToString(loRow["commonsmscheck"]) == "Y")
                    {
                        // Once the trimmed message reaches 1600 characters, sentinel values make
                        // the current row count as a new member and scrip. The long message gets
                        // its footer and is stored on row s + 1, and a fresh header starts, so one
                        // member can receive several messages.
                        if (lcSms.Trim().Length >= 1600)
                        {
                            lcLastmemberid = "#NEWMEMBER#";
                            lcLastscrip = "#NEW#";
                        }
                        // A change in member, scrip, series or quantity starts a new group.
                        // Otherwise only the order line below is added. A null quantity makes
                        // Convert.ToInt32 throw into the catch block.
                        if (lcLastmemberid != Convert.ToString(loRow["memberid"]) || lcLastscrip != Convert.ToString(loRow["scripname"]) || lcLastseries != Convert.ToString(loRow["series"]) || lnLastquantity != Convert.ToInt32(loRow["quantity"]))
                        {
                            // The plain layout is used when the template body is blank. The
                            // row-count test is already known to be false at this point.
                            if (loSmsstatus.Rows.Count == 0 || string.IsNullOrWhiteSpace(Convert.ToString(loSmsstatus.Rows[0]["smstext"])))
                            {
                                if (lcLastmemberid != Convert.ToString(loRow["memberid"]))
                                {
                                    if (!string.IsNullOrEmpty(lcLastmemberid))
                                    {
                                        if (!string.IsNullOrEmpty(lcSms))
                                        {
                                            lcSms += Convert.ToString(loSmsstatus.Rows[0]["msi_cp_smsfooter"]);
                                            if (lcSms.IndexOf("#ORGID#") != -1)
                                            {
                                                lcSms = Clean(lcSms.Replace("#ORGID#", Convert.ToString(loOrgidentity.Rows[0]["msi_cp_orgidentity"]).Trim()));
                                            }
                                        }
                                        // Stores the finished message of the previous member
                                        // before lcSms is overwritten by the new header.
                                        loCCashSettlementL.Rows[s + 1]["smstext"] = lcSms.Replace('~', '&');
                                    }
                                    // Plain header: "Member : " and the id, the separator,
                                    // "Pending settlements", the separator.
                                    lcSms = "Member : " + Convert.ToString(loRow["memberid"]) + lcPushMembers;
                                    lcSms = lcSms + "Pending settlements" + lcPushMembers;
                                    lcLastmemberid = Convert.ToString(loRow["memberid"]);
                                }
                                if (lcLastscrip != Convert.ToString(loRow["scripname"]) || lcLastseries != Convert.ToString(loRow["series"]) || lnLastquantity != Convert.ToInt32(loRow["quantity"]))
                                {
                                    // Plain scrip line: name, series and quantity separated by
                                    // spaces, then the separator.
                                    lcSms = lcSms + "Scrip : " + Convert.ToString(loRow["scripname"]).Trim() + " " + Convert.ToString(loRow["series"]).Trim() + " " + Convert.ToString(Convert.ToInt32(loRow["quantity"])) + lcPushMembers;
                                    lcLastscrip = Convert.ToString(loRow["scripname"]);
                                    lcLastseries = Convert.ToString(loRow["series"]);
                                    lnLastquantity = Convert.ToInt32(loRow["quantity"]);
                                }
                            }
                            else
                            {
                                // Template layout: the header and footer come from tm_sms, and
                                // placeholders are filled from the current row.
                                if (lcLastmemberid != Convert.ToString(loRow["memberid"]))
                                {
                                    if (!string.IsNullOrEmpty(lcLastmemberid))
                                    {
                                        if (!string.IsNullOrEmpty(lcSms))
                                        {
                                            lcSms += Convert.ToString(loSmsstatus.Rows[0]["msi_cp_smsfooter"]);
                                            if (lcSms.IndexOf("#ORGID#") != -1)
                                            {
                                                lcSms = lcSms.Replace("#ORGID#", Convert.ToString(loOrgidentity.Rows[0]["msi_cp_orgidentity"]).Trim()).Replace("&", "~amp;").Replace("<", "~lt;").Replace(">", "~gt;");
                                            }
                                        }
                                        loCCashSettlementL.Rows[s + 1]["smstext"] = lcSms.Replace('~', '&');
                                    }
                                    DateTime ldHeadersettlement = Convert.ToDateTime(loRow["settlementdate"]);
                                    // The round trip through dd-MMM-yyyy drops the time of day.
                                    // The later ToString uses the current culture's month names.
                                    DateTime ldHeaderdate = DateTime.ParseExact(ldHeadersettlement.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture), "dd-MMM-yyyy", new CultureInfo("en-US"));
                                    // #CLIENTNAME# takes priority. #MEMBERID# is filled only when
                                    // the header has no #CLIENTNAME#. The header replaces lcSms
                                    // instead of being appended, which is why the previous message
                                    // is stored first.
                                    if (loSmsstatus.Rows[0]["msi_cp_smsheader"].ToString().IndexOf("#CLIENTNAME#") >= 0)
                                    {
                                        lcSms = Convert.ToString(loSmsstatus.Rows[0]["msi_cp_smsheader"]).Replace("#CLIENTNAME#", Convert.ToString(loRow["clientname"]).Trim());
                                    }
                                    else
                                    {
                                        lcSms = Convert.ToString(loSmsstatus.Rows[0]["msi_cp_smsheader"]).Replace("#MEMBERID#", Convert.ToString(loRow["memberid"]).Trim());
                                    }
                                    // #BRANCH# and #DATE# are each followed by a separator, so a
                                    // template header ends with two separators. Each replacement
                                    // is passed through Clean.
                                    lcSms = Clean(lcSms.Replace("#BRANCH#", Convert.ToString(loRow["BranchCode"]).Trim()) + lcPushMembers);
                                    if (lcSms.IndexOf("#DEALER#") != -1)
                                    {
                                        lcSms = Clean(lcSms.Replace("#DEALER#", Convert.ToString(loRow["dealercode"]).Trim()));
                                    }
                                    lcSms = Clean(lcSms.Replace("#DATE#", ldHeaderdate.ToString("dd-MMM-yyyy")) + lcPushMembers);
                                    lcLastmemberid = Convert.ToString(loRow["memberid"]);
                                }
                                if (lcLastscrip != Convert.ToString(loRow["scripname"]) || lcLastseries != Convert.ToString(loRow["series"]) || lnLastquantity != Convert.ToInt32(loRow["quantity"]))
                                {
                                    // While the text still holds a #SCRIP# placeholder from the
                                    // header, the scrip, series and quantity fill their
                                    // placeholders, and the flags record which ones were present.
                                    // The IndexOf("#NOSERIES#") != 0 test excludes only a
                                    // #NOSERIES# at position 0, so it is also true when the marker
                                    // is absent (-1).
                                    if (lcSms.IndexOf("#SCRIP#") >= 0)
                                    {
                                        if (lcSms.IndexOf("#SER") >= 0)
                                        {
                                            if (lcSms.IndexOf("#NOSERIES#") != 0)
                                            {
                                                llSeriesadded = true;
                                            }
                                        }
                                        if (lcSms.IndexOf("#QTY#") >= 0)
                                        {
                                            llQuantityadded = true;
                                        }
                                        lcSms = Clean(lcSms.Replace("#SCRIP#", Convert.ToString(loRow["scripname"]).Trim()));
                                        if (lcSms.IndexOf("#SERIES#") >= 0)
                                        {
                                            if (lcSms.IndexOf("#NOSERIES#") != 0)
                                            {
                                                lcSms = Clean(lcSms.Replace("#SERIES#", Convert.ToString(loRow["series"]).Trim()));
                                            }
                                        }
                                        lcSms = Clean(lcSms.Replace("#QTY#", Convert.ToString(loRow["quantity"]).Trim()));
                                    }
                                    else if (!string.IsNullOrEmpty(lcLastscrip))
                                    {
                                        // After the placeholders are used up, later scrip changes
                                        // add a plain "Scrip :" line, with series and quantity
                                        // only if the template had them. While lcLastscrip is
                                        // still empty, which happens only in the run's first
                                        // group, nothing is added here.
                                        lcSms = lcSms + "Scrip : " + Convert.ToString(loRow["scripname"]).Trim() + " " + (llSeriesadded ? Convert.ToString(loRow["series"]).Trim() : "") + " " + (llQuantityadded ? Convert.ToString(Convert.ToInt32(loRow["quantity"])) : "") + lcPushMembers;
                                    }
                                    lcLastscrip = Convert.ToString(loRow["scripname"]);
                                    lcLastseries = Convert.ToString(loRow["series"]);
                                    lnLastquantity = Convert.ToInt32(loRow["quantity"]);
                                }
                            }
                        }
                        // Plain order line: "Order : " and the number, " Dealer : " and the code,
                        // then the type and the amount. An extra space follows a type that starts
                        // with "CR". A type shorter than two characters makes Substring throw.
                        if (loSmsstatus.Rows.Count == 0 || string.IsNullOrWhiteSpace(Convert.ToString(loSmsstatus.Rows[0]["smstext"])))
                        {
                            lcSms = lcSms + "Order : " + Convert.ToString(loRow["ordernumber"]).Trim() + " Dealer : " + Convert.ToString(loRow["dealercode"]) + " " + Convert.ToString(loRow["transactiontype"]).Trim() + (Convert.ToString(loRow["transactiontype"]).Substring(0, 2) == "CR" ? " " : "") + Convert.ToString(loRow["amount"]).Trim() + lcPushMembers;
                            continue;
                        }
                        DateTime ldOrdersettlement = Convert.ToDateTime(loRow["settlementdate"]);
                        DateTime ldOrderdate = DateTime.ParseExact(ldOrdersettlement.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture), "dd-MMM-yyyy", new CultureInfo("en-US"));
                        // Appends the template body once per order with #ORDERNO# filled. The
                        // placeholder passes below then run over the whole accumulated message,
                        // header included.
                        lcSms += Convert.ToString(loSmsstatus.Rows[0]["smstext"]).Replace("#ORDERNO#", Convert.ToString(loRow["ordernumber"]).Trim());
                        if (lcSms.IndexOf("#DEALER#") != -1)
                        {
                            lcSms = Clean(lcSms.Replace("#DEALER#", Convert.ToString(loRow["dealercode"]).Trim()));
                        }
                        if (lcSms.IndexOf("#DATE#") != -1)
                        {
                            // #DATE# also appends a separator, as it does in the header.
                            lcSms = Clean(lcSms.Replace("#DATE#", ldOrderdate.ToString("dd-MMM-yyyy")) + lcPushMembers);
                        }
                        if (lcSms.IndexOf("#MEMBERID#") != -1)
                        {
                            lcSms = Clean(lcSms.Replace("#MEMBERID#", Convert.ToString(loRow["memberid"]).Trim()));
                        }
                        if (lcSms.IndexOf("#BRANCH#") != -1)
                        {
                            lcSms = Clean(lcSms.Replace("#BRANCH#", Convert.ToString(loRow["BranchCode"]).Trim()));
                        }
                        if (lcSms.IndexOf("#CLIENTNAME#") != -1)
                        {
                            lcSms = Clean(lcSms.Replace("#CLIENTNAME#", Convert.ToString(loRow["clientname"]).Trim()));
                        }
                        if (lcSms.IndexOf("#TYPE#") != -1)
                        {
                            lcSms = Clean(lcSms.Replace("#TYPE#", Convert.ToString(loRow["transactiontype"]).Trim()));
                        }
                        if (lcSms.IndexOf("#QTY#") != -1)
                        {
                            lcSms = Clean(lcSms.Replace("#QTY#", Convert.ToString(loRow["quantity"]).Trim()));
                        }
                        if (lcSms.IndexOf("#SERIES#") != -1)
                        {
                            lcSms = Clean(lcSms.Replace("#SERIES#", Convert.ToString(loRow["series"]).Trim()));
                        }
                        if (lcSms.IndexOf("#SCRIP#") != -1)
                        {
                            lcSms = Clean(lcSms.Replace("#SCRIP#", Convert.ToString(loRow["scripname"]).Trim()));
                        }
                        // Every order segment ends with the separator, and the next order or
                        // footer follows it.
                        lcSms += lcPushMembers;
                        continue;
                    }
                    // Flushes a pending message when a non-eligible row ends a run of eligible
                    // ones.
                    if (!string.IsNullOrEmpty(lcSms))
                    {
                        lcSms += Convert.ToString(loSmsstatus.Rows[0]["msi_cp_smsfooter"]);
                        if (lcSms.IndexOf("#ORGID#") != -1)
                        {
                            lcSms = Clean(lcSms.Replace("#ORGID#", Convert.ToString(loOrgidentity.Rows[0]["msi_cp_orgidentity"]).Trim()));
                        }
                        loCCashSettlementL.Rows[s + 1]["smstext"] = lcSms.Replace('~', '&');
                        lcSms = string.Empty;
                    }
                }
                // After the loop the last group, the one with the smallest member ids, is still
                // pending and belongs to row 0. If no eligible row was seen, no smstext is
                // written. If the message was already flushed, row 0 gets an empty string.
                if (!string.IsNullOrEmpty(lcLastmemberid))
                {
                    if (!string.IsNullOrEmpty(lcSms))
                    {
                        lcSms += Convert.ToString(loSmsstatus.Rows[0]["msi_cp_smsfooter"]);
                        if (lcSms.IndexOf("#ORGID#") != -1)
                        {
                            lcSms = Clean(lcSms.Replace("#ORGID#", Convert.ToString(loOrgidentity.Rows[0]["msi_cp_orgidentity"]).Trim()));
                        }
                    }
                    loCCashSettlementL.Rows[0]["smstext"] = lcSms.Replace('~', '&');
                }

                // Marks the smstext edits as unchanged row state before the table is handed back.
                loCCashSettlementL.AcceptChanges();
                lcSqlcommand = null;
                loOrgidentity?.Dispose();
                loOrgidentity = null;
                loSmsstatus?.Dispose();
                loSmsstatus = null;
                // The returned table belongs to the caller. Rows that did not receive a message
                // keep a null smstext.
                return loCCashSettlementL;

            }
            catch (Exception ex)
            {
                // Reads the number after the first ":line " marker in the stack trace, or keeps 0
                // when the trace carries none.
                Int32 lnlineno = 0;
                if (Regex.IsMatch(ex.StackTrace, @":line "))
                {
                    if (Regex.Match(ex.StackTrace, @":line ").Index > 0)
                    {
                        lnlineno = Convert.ToInt32(Regex.Match(ex.StackTrace, @":line (\d+)").Groups[1].Value);
                    }
                }
                // The error text holds the exception message, this method's name and the number
                // parsed above.
                loLdcommon.gcErrormessage = "Error االى  :" + ex.Message + Environment.NewLine + "Method : " + MethodBase.GetCurrentMethod().Name + " Line No :" + lnlineno;
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // Logs the stack trace, the error text, the firm, the user id joined with the
                // login IP address, and the last SQL statement built.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlcommand);
                return null;
            }
            finally
            {
                // Runs on every path, success included. The adapter and connection are disposed
                // and set to null, so loLdcommon needs a new open connection before it is used
                // again.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;

            }
        }
    }
}
