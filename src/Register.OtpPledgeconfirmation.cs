/*
 * Checks the caller's connection and process, builds SQL filter fragments from the branch,
 * sub-branch, client-group, list and record-type settings held in loLdcommon or passed in, and
 * then fills a DataTable of 'PET' confirmation messages ordered by client, agreement and scrip.
 * BuildInList turns the two comma-separated lists into named Oracle placeholders and collects
 * their parameters in one shared list, which is bound to the final select command. All other
 * values are concatenated into the SQL text. Outcomes are reported through
 * loLdcommon.gcErrormessage, with null returned on any failure. The finally block disposes and
 * nulls both loLdcommon.moDataadapter and loLdcommon.gcConn, so each call uses up the connection
 * and needs a fresh open one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Windows;
using Ldcommon;


using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using Oracle.ManagedDataAccess.Client;

namespace commonregister
{
    public partial class Register : BLL.BllDisposable
    {

        /// <summary>
        /// Returns the message table, or null after setting gcErrormessage. tnAngleselection 1
        /// includes the listed values and any other number excludes them. tlIgnoredate true drops
        /// the date range. A null tcRecordtype throws inside the try, so the catch block logs it
        /// and returns null.
        /// </summary>
        public DataTable getOtpPledgeconfirmation(int tnAngleselection, ldclasslibrary loLdcommon, DateTime tdStartdate, DateTime tdEnddate, String tcScripfilter, String tcClientfilter, Boolean tlIgnoredate, String tcRecordtype)
        {
            String lcSql = string.Empty;
            string lcBranchho = "";
            string lcClientfilterquery = "";
            string lcShareclientfilter = "";
            // Holds the parameters that BuildInList creates for both lists. The prefixes pScrip
            // and pClt keep their names apart within one command.
            List<OracleParameter> loFilterparams = new List<OracleParameter>();
            try
            {
                // A connection that is not open gets null back at once. The finally block still
                // disposes it.
                if ((loLdcommon.gcConn.State != ConnectionState.Open))
                {
                    loLdcommon.gcErrormessage = "Object Connection Failed";
                    return null;
                }
                // A 32-bit process on a 64-bit OS is refused, and the connection is closed before
                // returning.
                if (Environment.Is64BitOperatingSystem && (Environment.Is64BitProcess == false))
                {
                    loLdcommon.gcErrormessage = "Framework 4.0 requires connection must be in x64 Mode";
                    if ((loLdcommon.gcConn.State == ConnectionState.Open))
                        loLdcommon.gcConn.Close();
                    return null;
                }

                //Filter Non Head Branch

                int i;
                // Only branch ids that start with "H" and are not "H00000" get a branch
                // restriction. Every other id sees all branches of the firm. An empty gcBranchid
                // makes Substring throw, which ends in the catch block.
                if ((loLdcommon.gcBranchid.Substring(0, 1) == "H") &&
                    (loLdcommon.gcBranchid != "H00000"))
                {
                    if (loLdcommon.gnSubho == 1)
                    {
                        // With more than 75 sub-branches and no individual login, the list is read
                        // from Usersubbranches by a subquery instead of being written out. The
                        // client-group filter below is then not built.
                        if (loLdcommon.gaSubbranchho.Length > 75 && loLdcommon.gnIndividuallogin != 1)
                        {
                            lcBranchho = " And (Branches in (Select Subbranchid ";
                            lcBranchho = lcBranchho + " From   Usersubbranches Where Comp_Cd = '" + loLdcommon.gcFirmnumber + "' And User_Id = '" + loLdcommon.gcUserid + "'";
                            lcBranchho += "))";
                        }
                        else
                        {
                            lcBranchho = " And (Branches In (";
                            // The list stops at the first blank entry after index 0, and is closed
                            // after the loop.
                            for (i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                            {
                                // Index 0 is always written, even when blank. For example,
                                // {"B1","B2","","B4"} gives " And (Branches In ('B1','B2'))" and
                                // "B4" is never reached.
                                lcBranchho = lcBranchho + "'" + loLdcommon.gaSubbranchho[i] + "'";

                                //To Avoid One Extra Comma
                                if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    if ((loLdcommon.gaSubbranchho[i + 1].Trim() != String.Empty))
                                        lcBranchho += ",";
                                    else
                                    {
                                        break;

                                    }

                                }

                            }//For Cannot Be Append After Last Subbranch
                            // Closes both the In list and the outer parenthesis opened with it.
                            lcBranchho += "))";

                            //++++++++++++Start Client Filters 
                            if ((loLdcommon.gnFamilyfilter == 1) || (loLdcommon.gnSubFamilyfilter == 1)
                                 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1
                                 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
                            {

                                // Only one column is used, chosen by the first flag set in this
                                // order: family, subfamily, dealer, current dealer, cross dealer,
                                // team leader, introducer. If only gnRelationshipfilter is 1, no
                                // branch matches it and Brokid is used.
                                lcClientfilterquery += " And (";

                                // Each code becomes its own parenthesised term, joined by " Or ",
                                // and the loop stops at the first blank code after index 0. With
                                // the dealer filter, {"D1","D2"} gives " And ((Dealercode In
                                // ('D1')) Or (Dealercode In ('D2')))".
                                for (i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                {

                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcClientfilterquery = lcClientfilterquery + "(Familycode In ('" + (loLdcommon.gaSubbranchcode[i]) + "'))";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcClientfilterquery = lcClientfilterquery + "(Subfamily In ('" + (loLdcommon.gaSubbranchcode[i]) + "'))";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcClientfilterquery = lcClientfilterquery + "(Dealercode In ('" + (loLdcommon.gaSubbranchcode[i]) + "'))";
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcClientfilterquery = lcClientfilterquery + "(Cur_Dealercode In ('" + (loLdcommon.gaSubbranchcode[i]) + "'))";
                                    }
                                    else if (loLdcommon.gnCrossdealerfilter == 1)
                                    {
                                        // A cross-dealer code matches either the original or the
                                        // current dealer column.
                                        lcClientfilterquery = lcClientfilterquery + "(Dealercode In ('" + (loLdcommon.gaSubbranchcode[i]) + "')"
                                                    + " OR Cur_Dealercode In ('" + (loLdcommon.gaSubbranchcode[i]) + "'))";
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcClientfilterquery = lcClientfilterquery + "(Rm In ('" + (loLdcommon.gaSubbranchcode[i]) + "'))";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcClientfilterquery = lcClientfilterquery + "(Introducerid In ('" + (loLdcommon.gaSubbranchcode[i]) + "'))";
                                    }
                                    else
                                    {
                                        lcClientfilterquery = lcClientfilterquery + "(Brokid In ('" + (loLdcommon.gaSubbranchcode[i]) + "'))";
                                    }

                                    //To Avoid One Extra Comma
                                    if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if ((loLdcommon.gaSubbranchcode[i + 1].Trim() != String.Empty))
                                            lcClientfilterquery += " Or ";
                                        else
                                        {
                                            break;

                                        }
                                    }
                                }
                                // Closes the group opened above, so the Or terms stay inside one
                                // And condition.
                                lcClientfilterquery += ")";

                            }



                            //++++++++++++End   Client Filters 
                        }
                    }
                    else
                    {
                        // Like the sub-branch fragments above, this fragment starts with "And", as
                        // all of them are appended straight after the Comp_Cd condition.
                        lcBranchho = "And BRANCHCODE ='" + loLdcommon.gcBranchcode + "'";
                    }
                }



                // Every filter fragment must start with "And" because the whole string goes after
                // the fixed WHERE terms. Angle 1 means include and any other value means exclude.
                //Scrip Filters
                if (!string.IsNullOrEmpty(tcScripfilter))
                {
                    //branch Wise
                    if (tnAngleselection == 1)
                    {
                        // The entries of tcScripfilter are compared with BRANCHCODE. For example,
                        // "'B1','B2'" with angle 1 gives " And BRANCHCODE In (
                        // :pScrip0,:pScrip1)", with parameter values B1 and B2.
                        lcShareclientfilter = lcShareclientfilter + " And BRANCHCODE In ( " + BuildInList(tcScripfilter, "pScrip", loFilterparams) + ")";
                    }
                    else
                    {
                        lcShareclientfilter = lcShareclientfilter + " And BRANCHCODE Not In ( " + BuildInList(tcScripfilter, "pScrip", loFilterparams) + ")";
                    }
                }

                //Selected Clients
                if (!string.IsNullOrEmpty(tcClientfilter))
                {
                    if (tnAngleselection == 1)
                    {
                        // There is no leading space here. The text follows either the ")" of the
                        // branch fragment or the space the final query puts before
                        // lcShareclientfilter. "C1, C2" becomes ":pClt0,:pClt1", with the values
                        // trimmed to C1 and C2.
                        lcShareclientfilter += "And M.CLTCODE In (" + BuildInList(tcClientfilter, "pClt", loFilterparams) + ")";
                    }
                    else
                    {
                        lcShareclientfilter += "And M.CLTCODE Not In (" + BuildInList(tcClientfilter, "pClt", loFilterparams) + ")";
                    }
                }

                // Reads the firm's Systemsetup row for the financial year whose Eff_Todt is the
                // latest one for that firm and year.
                DataTable loSystemsetupdt = new DataTable();
                lcSql = "Select emailsms As emailsms  ";
                lcSql += " From   Systemsetup ";
                lcSql += " Where  Eff_Todt = (Select Max(Z.Eff_Todt) As Eff_Todt ";
                lcSql += " From Systemsetup Z ";
                lcSql += " Where Z.Comp_Cd = Systemsetup.Comp_Cd ";
                lcSql += " And Z.Financialyear = Systemsetup.Financialyear) ";
                lcSql = lcSql + " And Comp_Cd = '" + loLdcommon.gcFirmnumber + "'";
                lcSql = lcSql + " And Financialyear = '" + loLdcommon.gcFinancialyear + "'";


                // The adapter is kept on loLdcommon so that the finally block disposes whichever
                // adapter is stored there last.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);

                loLdcommon.moDataadapter.Fill(loSystemsetupdt);
                // No matching row means no setting can be read, so the connection is closed and
                // null is returned with "Right Not Found.".
                if (loSystemsetupdt.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "Right Not Found.";
                    if ((loLdcommon.gcConn.State == ConnectionState.Open))
                        loLdcommon.gcConn.Close();
                    if (!(loSystemsetupdt == null))
                    {
                        loSystemsetupdt.Dispose();
                        loSystemsetupdt = null;
                    }
                    return null;
                }
                // A database null in emailsms makes Convert.ToUInt32 throw InvalidCastException,
                // which is reported through the catch block.
                string lcEmailsmsfilter = string.Empty;

                // The setting of the firm's latest Systemsetup row for the financial year; with no
                // such row the check above returns null.
                uint lnEmailsms = Convert.ToUInt32(loSystemsetupdt.Rows[0]["emailsms"]);
                // Only the setting 5 and the default case give a non-empty fragment. The settings
                // 2, 6, 7, 10 and 11 give an empty string. The fragment is used neither in the
                // message query below nor in the mobile numbers it shows.
                switch (lnEmailsms)
                {
                    case 5:
                        lcEmailsmsfilter = "and (coalesce(c.mobileno,'')<>'' " + " Or Coalesce(M.Ent_SMSMobileNo,'')<>Coalesce(c.mobileno,'') ) "; //Mobile (Client Master)
                        break;

                    case 6:
                    case 10:
                    case 11:
                        lcEmailsmsfilter = "";
                        break;

                    case 2:
                        lcEmailsmsfilter = "";
                        break;

                    case 7:
                        lcEmailsmsfilter = "";
                        break;

                    default:
                        lcEmailsmsfilter = "and (coalesce(c.mobileno,'')='' "
                                 + " Or Coalesce(c.Emailid,'') ='' 	)";
                        break;

                }




                lcSql = string.Empty;

                // Trimming and upper-casing let " archived" match "ARCHIVED", and any other value
                // adds no condition. Because Client1 is left-joined, a message with no client row
                // reads as 0 here: NOTARCHIVED keeps it and ARCHIVED drops it.
                string lcRecordtype = tcRecordtype.Trim().ToUpper();

                //---Archived

                switch (lcRecordtype)
                {
                    case "NOTARCHIVED":
                        lcShareclientfilter += "and coalesce(C.Archived,0) = 0 ";//NotArchived Clients
                        break;
                    case "ARCHIVED":
                        lcShareclientfilter += "and coalesce(C.Archived,0) = 1 ";//Archived Clients
                        break;
                    case "SUSPENDED":
                        lcShareclientfilter += "and coalesce(C.Suspended,0) = 1 ";//Suspended Clients
                        break;
                    case "NOTSUSPENDED":
                        lcShareclientfilter += "and coalesce(C.Suspended,0) = 0 ";//NotSuspended Clients
                        break;
                }

                // Smsmobileno is the only column the loop below rewrites.
                lcSql += " Select Clientname, MailId, M.Ent_Smsmobileno As Smsmobileno, Paagreementno, Scripcd ";
                lcSql += " , Status, Msgid, Msgrefid, M.Printed, M.Flag, M.Filename, Entryid ";
                lcSql += " From   Confirmationmessage M ";
                // The left join keeps messages that have no Client1 row for the firm, and their
                // client columns come back null.
                lcSql = lcSql + " Left Join Client1 C On C.Cltcode=M.Cltcode And C.Comp_Cd = '" + loLdcommon.gcFirmnumber + "'";
                // These terms are fixed. Every appended fragment begins with "And" and joins on
                // after the M.Comp_Cd condition.
                lcSql += " Where  Status > 0 And Confirmationtype = 'PET' And Updatedby<>0 ";
                // The branch and client-group fragments follow the firm condition directly. The
                // list and record-type fragments come after them, separated by a space.
                lcSql = lcSql + " And M.Comp_Cd = '" + loLdcommon.gcFirmnumber + "'" + lcBranchho + lcClientfilterquery;
                lcSql = lcSql + " " + lcShareclientfilter + " ";
                if (!tlIgnoredate)
                {
                    // Both bounds are inclusive and compare Transdt with dates built from the day,
                    // month and year only.
                    lcSql = lcSql + " And Transdt >= To_Date('" + tdStartdate.ToString("dd/MM/yyyy") + "','dd/MM/yyyy') ";
                    lcSql = lcSql + " And Transdt <= To_Date('" + tdEnddate.ToString("dd/MM/yyyy") + "','dd/MM/yyyy') ";
                }
                lcSql += " Order By Clientname, Paagreementno, Scripcd ";

                OracleDataAdapter loConfadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                // Placeholders are matched to parameters by name, so :pScrip and :pClt values bind
                // correctly whatever order they appear in.
                loConfadapter.SelectCommand.BindByName = true;
                foreach (OracleParameter loParam in loFilterparams)
                    loConfadapter.SelectCommand.Parameters.Add(loParam);
                // Storing this adapter replaces the Systemsetup adapter as the one the finally
                // block disposes.
                loLdcommon.moDataadapter = loConfadapter;
                DataTable loOtconfdt = new DataTable();

                loLdcommon.moDataadapter.Fill(loOtconfdt);
                // Marks rows that have an SMS number and where Flag and Printed are both "0". If
                // such a row has Entryid 0, its number N is shown as "N<-Message Ref Not Found". A
                // null Entryid there throws and is reported through the catch block.
                for (i = 0; i <= loOtconfdt.Rows.Count - 1; i++)
                {
                    if (!string.IsNullOrEmpty(Convert.ToString(loOtconfdt.Rows[i][("Smsmobileno")])))
                    {
                        if ((Convert.ToString(loOtconfdt.Rows[i]["flag"]) == "0"))
                        {
                            if ((Convert.ToString(loOtconfdt.Rows[i]["Printed"]) == "0"))
                                loOtconfdt.Rows[i]["Smsmobileno"] = Convert.ToString(loOtconfdt.Rows[i]["Smsmobileno"]) +
                                    ((Convert.ToInt64(loOtconfdt.Rows[i]["Entryid"]) == 0) ? "<-Message Ref Not Found" : "");

                        }

                    }
              }

                // The connection is closed here, and the finally block then disposes it.
                if ((loLdcommon.gcConn.State == ConnectionState.Open))
                    loLdcommon.gcConn.Close();
                lcSql = null;

                // With twelve rows, for example, the caller reads "Record Count:12".
                loLdcommon.gcErrormessage = "Record Count:" + loOtconfdt.Rows.Count.ToString();
                return loOtconfdt;
            }
            catch (Exception ex)
            {
                string lcErrorline = string.Empty;
                if (Regex.IsMatch(ex.StackTrace, @":line\s+\d+$"))
                {
                    if ((Regex.Match(ex.StackTrace, @":line\s+\d+$").Index > 0))
                    {
                        lcErrorline = ex.StackTrace.Substring(Regex.Match(ex.StackTrace, @":line\s+\d+$").Index + 6);
                    }
                }
                // The method name comes from reflection and is added to the message along with the
                // extracted line.
                loLdcommon.gcErrormessage = "Error : " + ex.Message + System.Environment.NewLine + "Source : " + MethodBase.GetCurrentMethod().Name + " Loc: " + lcErrorline;
                if ((loLdcommon.gcConn.State == ConnectionState.Open))
                    loLdcommon.gcConn.Close();
                // lcSql holds the query text being built or run when the failure happened, so it
                // goes into the log.
                loLdcommon.WriteToErrorLog("BLL.GetOtpPledgeconfirmation()", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);
                return null;
            }
            finally
            {
                // This runs after every return, including the early null ones, so
                // loLdcommon.gcConn is always null once the method ends.
                if (loLdcommon.moDataadapter != null)
                    loLdcommon.moDataadapter.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }

        /// <summary>
        /// Removes single quotes, splits on commas and turns each trimmed item into a parameter
        /// named prefix plus index, returning the matching ":name" placeholders. With prefix pClt,
        /// "'A', ,B" gives ":pClt0,:pClt1,:pClt2" with values A, empty and B. Blank and duplicate
        /// items are kept.
        /// </summary>
        private static string BuildInList(string tcList, string tcPrefix, List<OracleParameter> toParams)
        {
            string[] laItems = tcList.Replace("'", "").Split(',');
            string[] laNames = new string[laItems.Length];
            for (int j = 0; j < laItems.Length; j++)
            {
                laNames[j] = ":" + tcPrefix + j;
                toParams.Add(new OracleParameter(tcPrefix + j, laItems[j].Trim()));
            }
            return string.Join(",", laNames);
        }

        }
}
