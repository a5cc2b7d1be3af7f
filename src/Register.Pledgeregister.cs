/*
 * Builds and runs one Oracle query that lists activation records for the caller's firm whose
 * pledge date lies in a given range, adds descriptive names from lookup tables, and returns the
 * rows as a DataTable. The method reads the connection, firm number and user settings from the
 * shared ldclasslibrary object passed in, and writes its outcome back to that object's
 * gcErrormessage field: a row-count message on success, or error text on failure. A null result
 * means either a precondition failed or an exception was caught. On every path, the finally block
 * disposes the adapter and the connection and sets both fields on the shared object to null, so a
 * caller needs a new connection before each call.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;

namespace commonregister
{
    public partial class Register : BLL.BllDisposable
    {
        /// <summary>
        /// Returns the filled table, or null when the connection is not open, when a 32-bit process
        /// runs on a 64-bit OS, or when the query throws; in each null case the reason is left in
        /// loLdcommon.gcErrormessage. The connection must already be open, because no code here
        /// opens it.
        /// </summary>
        public DataTable getPledgeregister(int tnAngleselection, DateTime tdStartdate, DateTime tdEnddate, ldclasslibrary loLdcommon)
        {
            // Declared outside the try so the catch block can pass whatever SQL text was built so
            // far to the error log.
            string lcSql = string.Empty;
            try
            {
                // Returns before any query is built. Because the return is inside the try, the
                // finally block still runs and disposes the unopened connection.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = ResourceHelper.GetMessageText(1);
                    return null;
                }
                // Checks for a 32-bit process on a 64-bit OS. It sets message 205, closes the
                // connection and returns null, while a 64-bit process or a 32-bit OS continues.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!(Environment.Is64BitProcess))
                    {
                        loLdcommon.gcErrormessage = ResourceHelper.GetMessageText(205);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                string lcBranchidentry = "";
                string lcBranchack = "";
                DataTable loDatatable;
                if ((loLdcommon.gcBranchid.Substring(0, 1) == "I"))
                {
                    if ((loLdcommon.gcBranchid != "IB"))
                    {
                        if ((loLdcommon.gnSubho == 1))
                        {
                            int lnI;
                            if ((loLdcommon.gaSubbranchho.Length <= 75 | loLdcommon.gnIndividuallogin == 1))
                            {
                                lcBranchidentry = "AND IP_AC_RPT.BRANCH_ID IN (";
                                for (lnI = 0; (lnI <= (loLdcommon.gaSubbranchho.Length - 1)); lnI++)
                                {
                                    lcBranchidentry = (lcBranchidentry + ("'" + (loLdcommon.gaSubbranchho[lnI] + "'")));
                                    if (((lnI + 1) <= (loLdcommon.gaSubbranchho.Length - 1)) && (loLdcommon.gaSubbranchho[(lnI + 1)].Trim() != string.Empty))
                                    {
                                        lcBranchidentry = (lcBranchidentry + ",");
                                    }
                                    else
                                    {
                                        lcBranchidentry = (lcBranchidentry + ")");
                                        break;
                                    }
                                }
                                if ((loLdcommon.gnFamilyfilter == 1 | loLdcommon.gnSubFamilyfilter == 1 | loLdcommon.gnDealerfilter == 1 | loLdcommon.gnTeamleaderfilter == 1 | loLdcommon.gnIntroducerfilter == 1 | loLdcommon.gnRelationshipfilter == 1 | loLdcommon.gnCurDealerfilter == 1 | loLdcommon.gnCrossdealerfilter == 1))
                                {
                                    lcBranchack = (lcBranchack + "AND IP_AC_RPT.BRANCH_ID IN (");
                                    for (lnI = 0; (lnI <= (loLdcommon.gaSubbranchcode.Length - 1)); lnI++)
                                    {
                                        if ((loLdcommon.gnFamilyfilter == 1))
                                        {
                                            lcBranchack = (lcBranchack + ("'" + (loLdcommon.gaSubbranchcode[lnI] + "'")));
                                        }
                                        else if ((loLdcommon.gnSubFamilyfilter == 1))
                                        {
                                            lcBranchack = (lcBranchack + ("'" + (loLdcommon.gaSubbranchcode[lnI] + "'")));
                                        }
                                        else if ((loLdcommon.gnDealerfilter == 1))
                                        {
                                            lcBranchack = (lcBranchack + ("'" + (loLdcommon.gaSubbranchcode[lnI] + "'")));
                                        }
                                        else if ((loLdcommon.gnCurDealerfilter == 1))
                                        {
                                            lcBranchack = (lcBranchack + ("'" + (loLdcommon.gaSubbranchcode[lnI] + "'")));
                                        }
                                        else if ((loLdcommon.gnCrossdealerfilter == 1))
                                        {
                                            lcBranchack = (lcBranchack + ("'" + (loLdcommon.gaSubbranchcode[lnI] + "'") + " OR IP_AC_RPT.BRANCH_ID='" + loLdcommon.gaSubbranchcode[lnI] + "'"));
                                        }
                                        else if ((loLdcommon.gnTeamleaderfilter == 1))
                                        {
                                            lcBranchack = (lcBranchack + ("'" + (loLdcommon.gaSubbranchcode[lnI] + "'")));
                                        }
                                        else if ((loLdcommon.gnIntroducerfilter == 1))
                                        {
                                            lcBranchack = (lcBranchack + ("'" + (loLdcommon.gaSubbranchcode[lnI] + "'")));
                                        }
                                        else
                                        {
                                            lcBranchack = (lcBranchack + ("'" + (loLdcommon.gaSubbranchcode[lnI] + "'")));
                                        }
                                        if (((lnI + 1) <= (loLdcommon.gaSubbranchcode.Length - 1)) && (loLdcommon.gaSubbranchcode[(lnI + 1)].Trim() != string.Empty))
                                        {
                                            lcBranchack = (lcBranchack + ",");
                                        }
                                        else
                                        {
                                            lcBranchack = (lcBranchack + ")");
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                lcBranchidentry = "AND Cast(IP_AC_RPT.INTRODUCER as number) IN ";
                                lcBranchidentry = (lcBranchidentry + "(SELECT R_CODE FROM IP_LOGIN_AUTH_V WHERE OFFICE_ID='" + loLdcommon.gcFirmnumber + "' AND MOBILE_NO='" + loLdcommon.gcUserid + "'");
                                lcBranchidentry = (lcBranchidentry + ")");
                            }
                        }
                        else
                        {
                            lcBranchidentry = ("AND IP_AC_RPT.BRANCH_ID='" + (loLdcommon.gcBranchcode + "'"));
                        }
                    }
                }

                // The select takes every column of IP_ACTIVATION_V and adds one name column per
                // lookup join below, so the result has the view's columns followed by these.
                lcSql = (lcSql + "  SELECT IP_ACTIVATION_V.*, ");
                lcSql = (lcSql + "  GENM_REL_V.REL_NAME,");
                lcSql = (lcSql + "  MASM_AREA_ZONE_V.AREA_ZONE_NAME,");
                lcSql = (lcSql + "  DELM_QUOTE_INS_COMP.COMP_NAME,");
                lcSql = (lcSql + "  MASM_BUMIPUTRA_STATUS.BUMIPUTRA_STATUS_NAME,");
                lcSql = (lcSql + "  PLM_CO_DESG.CO_DESGN_NAME,");
                lcSql = (lcSql + "  DELM_TYPE_OF_STAFF_DEALER.TYPE_OF_STAFF_NAME,");
                lcSql = (lcSql + "  GENM_CONSDRTN_SYSTEM.CONSDRTN_SYST_NAME,");
                lcSql = (lcSql + "  MASM_SOURCE_OF_INCOME.SOURCE_OF_INCM_CODE,");
                lcSql = (lcSql + "  MASM_SOURCE_OF_INCOME.SOURCE_OF_INCM_NAME,");
                lcSql = (lcSql + "  MASM_NATIONALITY.NATIONALITY_NAME,");
                lcSql = (lcSql + "  GENM_OCCUPATION.OCCUPATION_NAME,");
                lcSql = (lcSql + "  GENM_EMPLOYEE_TYPE.EMP_TYPE_NAME,");
                lcSql = (lcSql + "  GENM_COUNTRY_NAME.COUNTRY_NAME,");
                // GENM_COUNTRY_NAME is joined five times, once for each country code column of the
                // view. Each copy gets its own table alias and column alias, so the five
                // COUNTRY_NAME values arrive as distinct columns instead of colliding.
                lcSql = (lcSql + "  GENM_COUNTRY_NAME_1.COUNTRY_NAME AS CO_COUNTRY_NAME,");
                lcSql = (lcSql + "  GENM_COUNTRY_NAME_2.COUNTRY_NAME AS NEXT_COUNTRY_NAME,");
                lcSql = (lcSql + "  GENM_COUNTRY_NAME_3.COUNTRY_NAME AS NEXT_CO_COUNTRY_NAME,");
                lcSql = (lcSql + "  GENM_COUNTRY_NAME_4.COUNTRY_NAME AS EM_COUNTRY_NAME");
                // Every join is a LEFT OUTER JOIN, so an activation row with a missing or
                // unmatched code is still returned, with a null in that lookup's name column.
                lcSql = (lcSql + "  FROM IP_ACTIVATION_V");
                // Most joins match on both FIRM_NUMBER and the code, so a lookup only supplies
                // names belonging to the same firm as the activation row.
                lcSql = (lcSql + "  LEFT OUTER JOIN GENM_REL_V ON GENM_REL_V.FIRM_NUMBER = IP_ACTIVATION_V.FIRM_NUMBER");
                lcSql = (lcSql + "  AND GENM_REL_V.REL_CODE = IP_ACTIVATION_V.NEXT_REL_CODE");
                lcSql = (lcSql + "  LEFT OUTER JOIN MASM_AREA_ZONE_V ON MASM_AREA_ZONE_V.FIRM_NUMBER = IP_ACTIVATION_V.FIRM_NUMBER");
                lcSql = (lcSql + "  AND MASM_AREA_ZONE_V.AREA_ZONE_CODE = IP_ACTIVATION_V.AREA_ZONE_CODE");
                lcSql = (lcSql + "  LEFT OUTER JOIN DELM_QUOTE_INS_COMP ON DELM_QUOTE_INS_COMP.FIRM_NUMBER = IP_ACTIVATION_V.FIRM_NUMBER");
                lcSql = (lcSql + "  AND DELM_QUOTE_INS_COMP.COMP_CODE = IP_ACTIVATION_V.QUOT_INS_COMP");
                lcSql = (lcSql + "  LEFT OUTER JOIN MASM_BUMIPUTRA_STATUS ON MASM_BUMIPUTRA_STATUS.FIRM_NUMBER = IP_ACTIVATION_V.FIRM_NUMBER");
                lcSql = (lcSql + "  AND MASM_BUMIPUTRA_STATUS.BUMIPUTRA_STATUS_CODE = IP_ACTIVATION_V.BUMIPUTRA_STATUS_CODE");
                lcSql = (lcSql + "  LEFT OUTER JOIN PLM_CO_DESG ON PLM_CO_DESG.FIRM_NUMBER = IP_ACTIVATION_V.FIRM_NUMBER");
                lcSql = (lcSql + "  AND PLM_CO_DESG.CO_DESIGN_CODE = IP_ACTIVATION_V.CO_DESIGN_CODE");
                lcSql = (lcSql + "  LEFT OUTER JOIN DELM_TYPE_OF_STAFF_DEALER ON DELM_TYPE_OF_STAFF_DEALER.FIRM_NUMBER = IP_ACTIVATION_V.FIRM_NUMBER");
                lcSql = (lcSql + "  AND DELM_TYPE_OF_STAFF_DEALER.TYPE_OF_STAFF_CODE = IP_ACTIVATION_V.TYPE_OF_STAFF_CODE");
                // This join matches on the code alone, with no FIRM_NUMBER condition, unlike the
                // other lookups.
                lcSql = (lcSql + "  LEFT OUTER JOIN GENM_CONSDRTN_SYSTEM ON GENM_CONSDRTN_SYSTEM.CONSDRTN_SYST_CODE = IP_ACTIVATION_V.CONSDRTN_SYST_CODE");
                lcSql = (lcSql + "  LEFT OUTER JOIN MASM_SOURCE_OF_INCOME ON MASM_SOURCE_OF_INCOME.FIRM_NUMBER = IP_ACTIVATION_V.FIRM_NUMBER");
                lcSql = (lcSql + "  AND MASM_SOURCE_OF_INCOME.SOURCE_OF_INCM_CODE = IP_ACTIVATION_V.SOURCE_OF_INCM");
                lcSql = (lcSql + "  LEFT OUTER JOIN MASM_NATIONALITY ON MASM_NATIONALITY.FIRM_NUMBER = IP_ACTIVATION_V.FIRM_NUMBER");
                lcSql = (lcSql + "  AND MASM_NATIONALITY.NATIONALITY_CODE = IP_ACTIVATION_V.NATIONALITY");
                lcSql = (lcSql + "  LEFT OUTER JOIN GENM_OCCUPATION ON GENM_OCCUPATION.FIRM_NUMBER = IP_ACTIVATION_V.FIRM_NUMBER");
                lcSql = (lcSql + "  AND GENM_OCCUPATION.OCCUPATION_CODE = IP_ACTIVATION_V.OCCUPATION");
                lcSql = (lcSql + "  LEFT OUTER JOIN GENM_EMPLOYEE_TYPE ON GENM_EMPLOYEE_TYPE.FIRM_NUMBER = IP_ACTIVATION_V.FIRM_NUMBER");
                lcSql = (lcSql + "  AND GENM_EMPLOYEE_TYPE.EMP_TYPE_CODE = IP_ACTIVATION_V.EMP_TYPE");
                lcSql = (lcSql + "  LEFT OUTER JOIN GENM_COUNTRY_NAME ON GENM_COUNTRY_NAME.FIRM_NUMBER = IP_ACTIVATION_V.FIRM_NUMBER");
                lcSql = (lcSql + "  AND GENM_COUNTRY_NAME.COUNTRY_CODE = IP_ACTIVATION_V.COUNTRY_OF_INCM");
                lcSql = (lcSql + "  LEFT OUTER JOIN GENM_COUNTRY_NAME GENM_COUNTRY_NAME_1 ON GENM_COUNTRY_NAME_1.FIRM_NUMBER = IP_ACTIVATION_V.FIRM_NUMBER");
                lcSql = (lcSql + "  AND GENM_COUNTRY_NAME_1.COUNTRY_CODE = IP_ACTIVATION_V.CO_COUNTRY_OF_INCM");
                lcSql = (lcSql + "  LEFT OUTER JOIN GENM_COUNTRY_NAME GENM_COUNTRY_NAME_2 ON GENM_COUNTRY_NAME_2.FIRM_NUMBER = IP_ACTIVATION_V.FIRM_NUMBER");
                lcSql = (lcSql + "  AND GENM_COUNTRY_NAME_2.COUNTRY_CODE = IP_ACTIVATION_V.NEXT_COUNTRY_OF_INCM");
                lcSql = (lcSql + "  LEFT OUTER JOIN GENM_COUNTRY_NAME GENM_COUNTRY_NAME_3 ON GENM_COUNTRY_NAME_3.FIRM_NUMBER = IP_ACTIVATION_V.FIRM_NUMBER");
                lcSql = (lcSql + "  AND GENM_COUNTRY_NAME_3.COUNTRY_CODE = IP_ACTIVATION_V.NEXT_CO_COUNTRY_OF_INCM");
                lcSql = (lcSql + "  LEFT OUTER JOIN GENM_COUNTRY_NAME GENM_COUNTRY_NAME_4 ON GENM_COUNTRY_NAME_4.FIRM_NUMBER = IP_ACTIVATION_V.FIRM_NUMBER");
                lcSql = (lcSql + "  AND GENM_COUNTRY_NAME_4.COUNTRY_CODE = IP_ACTIVATION_V.EM_COUNTRY_OF_INCM");
                lcSql = (lcSql + " WHERE");
                // The firm number is passed as a bind variable, while the two dates below are
                // inlined as text literals.
                lcSql = (lcSql + " IP_ACTIVATION_V.FIRM_NUMBER=:FIRM_NUMBER");
                // BETWEEN includes both ends of the range. Each date is formatted as day, month
                // abbreviation and four-digit year, with the abbreviation taken from the current
                // culture, and Oracle's to_date parses it with no explicit format mask.
                lcSql = (lcSql + " AND to_date(PLEDGE_DATE) BETWEEN to_date('" + tdStartdate.ToString("dd-MMM-yyyy") + "')");
                lcSql = (lcSql + " AND to_date('" + tdEnddate.ToString("dd-MMM-yyyy") + "')");

                // The adapter is stored on the shared object rather than in a local variable, so
                // the finally block can dispose it and reset the field.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                // There is one parameter and one placeholder. ODP.NET binds by position by
                // default, so this parameter fills :FIRM_NUMBER either way.
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("FIRM_NUMBER", loLdcommon.gcFirmnumber));

                loDatatable = new DataTable();
                // Fill leaves an already-open connection open, which is why the connection is
                // closed explicitly right after.
                loLdcommon.moDataadapter.Fill(loDatatable);

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // Clearing the SQL text here means it is no longer available once the rows have
                // been fetched.
                lcSql = null;

                // On success the error-message field carries a status instead of an error. For
                // example, three rows give "Rows returned 3".
                loLdcommon.gcErrormessage = ("Rows returned " + loDatatable.Rows.Count);
                return loDatatable;

            }
            catch (Exception ex)
            {
                // Stays empty unless the regex finds an " at " frame marker at a position greater
                // than zero in the stack trace.
                string lcStackmethod = string.Empty;
                // When a match is found past position zero, everything from six characters after
                // the match start to the end of the trace is kept. The reported text therefore
                // includes all later frames, not only the first method.
                if (Regex.IsMatch(ex.StackTrace, " at [^\r\n]+")) if (Regex.Match(ex.StackTrace, " at [^\r\n]+").Index > 0) lcStackmethod = ex.StackTrace.Substring(Regex.Match(ex.StackTrace, " at [^\r\n]+").Index + 6);
                // The message combines the exception text, this method's name from reflection, and
                // the trimmed stack text from the line above.
                loLdcommon.gcErrormessage = "Error : " + ex.Message + Environment.NewLine + "Methodname: " + MethodBase.GetCurrentMethod().Name + ",Methodname in which error occurs:" + lcStackmethod;
                // The connection is closed before logging. The finally block disposes it afterward
                // whether or not it was open.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // Logs under code 100984 with the full stack trace, the composed message and the
                // firm number. The user id and login IP address are joined into one string, and
                // the SQL text is passed as it stood when the exception was thrown.
                loLdcommon.WriteToErrorLog("100984", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);
                return null;
            }

            finally
            {

                // The null-conditional calls cover the early returns above, where the adapter was
                // never created.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                // Disposing and nulling the shared connection here happens even after a successful
                // fill, so any later call on the same ldclasslibrary object finds gcConn null
                // until the caller assigns a new connection.
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }

        }
    }

}
