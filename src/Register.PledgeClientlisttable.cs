/*
 * Builds an Oracle query from resource-string fragments plus the caller's date, firm, branch and
 * filter values, runs it on the connection held by the ldclasslibrary object, and returns the rows
 * as a DataTable, or null on failure. Branch and sub-branch filter fragments are built first from
 * the session arrays and flags on that object, then spliced into the query layout chosen by
 * tnAngleselection. Status goes back through the same shared object: gcErrormessage carries either
 * the row count or the error text, and failures are also passed to WriteToErrorLog. The connection
 * must already be open on entry. Whatever the outcome, the adapter and the connection are disposed
 * and set to null, so each call needs a freshly opened connection.
 */
using System;
using System.Data;
using System.Data.Common;
using initconnect;
using System.Reflection;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;
using BLL;

namespace commonregister
{
    public partial class Register : BllDisposable
    {
        #region Reports

        #region PledgeClientlisttable

        /// <summary>
        /// Returns null when the connection is not open, when a 32-bit process runs on a 64-bit OS,
        /// or when any step throws; in each case gcErrormessage says why.
        /// </summary>
        public DataTable getPledgeClientlisttable(DateTime tdUptodate, int tnAngleselection, int tnDatasessionid, String tcDbfalias, String tcOrdercriteria, string tcMainstring, string tcSubstring, String tcBackend, ldclasslibrary loLdcommon)
        {
            // Declared outside the try so the catch block can pass the query text built so far to
            // the error log.
            String lcStringQry = string.Empty;

            try
            {
                // The method never opens the connection itself; a closed one yields message 1 and
                // null, and the finally block still disposes it.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = clsCommon_1100.ShowMessage(1);
                    return null;
                }
                //Oracle client cannot run as a 32 bit process on a 64 bit operating system
                if (Environment.Is64BitOperatingSystem)
                {
                    // Here the open connection is closed before returning, and the finally block
                    // then disposes it.
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = clsCommon_1100.ShowMessage(205);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }

                // Both filter strings start empty, so when the branch checks below do not apply
                // they add nothing to the query.
                DataTable loDatatable = new DataTable();
                String lcBranchstring = "";
                string lcSubbranchstring = "";

                Int32 lnCounter = 0;

                #region Branchwise Filter

                // Filtering applies only when the first character of gcBranchid equals cn4 and the
                // whole id differs from cn21; otherwise no branch restriction is added. An empty
                // gcBranchid makes Substring throw, which lands in the catch block and returns
                // null.
                if (loLdcommon.gcBranchid.Substring(0, 1) == clsResource_1100.cn4)
                {
                    if (loLdcommon.gcBranchid != clsResource_1100.cn21)
                    {
                        //If logged in User is Head Office
                        if (loLdcommon.gnSubho == 1)
                        {
                            // If Length of Subbranch Head office, filter is not checked then all Subbranches are passed
                            // Else all Selected Subbranches which are passed
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                // Entries of gaSubbranchho are read up to the first blank one; for
                                // {"A","B",""} the result is cn24, cn1027 A cn41, cn42, cn1027 B
                                // cn41, cn43. The cn43 closer is appended only when a blank entry
                                // follows, and the loop stops there, so entries after it are
                                // ignored.
                                lcBranchstring = clsResource_1100.cn24;

                                for (lnCounter = 0; lnCounter <= (loLdcommon.gaSubbranchho.Length - 1); lnCounter++)
                                {
                                    lcBranchstring = lcBranchstring + clsResource_1100.cn1027 + loLdcommon.gaSubbranchho[lnCounter] + clsResource_1100.cn41;
                                    if ((lnCounter + 1) <= (loLdcommon.gaSubbranchho.Length - 1))
                                    {
                                        if (loLdcommon.gaSubbranchho[lnCounter + 1].Trim() != string.Empty)
                                        {
                                            lcBranchstring = lcBranchstring + clsResource_1100.cn42;
                                        }
                                        else
                                        {
                                            lcBranchstring = lcBranchstring + clsResource_1100.cn43;
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // With more than 75 entries and no individual login the codes are
                                // not listed; the fragment instead embeds gcFirmnumber and
                                // gcUserid between resource pieces and ends with cn21.
                                lcBranchstring = clsResource_1100.cn1096;
                                lcBranchstring = lcBranchstring + clsResource_1100.cn46 + loLdcommon.gcFirmnumber + clsResource_1100.cn47 + loLdcommon.gcUserid + clsResource_1100.cn41;
                                lcBranchstring = lcBranchstring + clsResource_1100.cn21;
                            }

                            //Subbranchwise Filter
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
                            {
                                // Runs only when at least one of the eight filter flags is 1, and
                                // uses the same blank-terminated joining rule as the head-office
                                // list: cn42 between entries, cn43 before the first blank code.
                                lcSubbranchstring = lcSubbranchstring + clsResource_1100.cn24;
                                // Each entry gets one prefix, chosen by the first flag that is 1
                                // in this order: family, sub-family, dealer, current dealer, cross
                                // dealer, team leader, introducer. The relationship flag has no
                                // branch of its own and falls to the final else.
                                for (lnCounter = 0; lnCounter <= (loLdcommon.gaSubbranchcode.Length - 1); lnCounter++)
                                {
                                    //Family filter
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        // Family and dealer entries use the same cn47 prefix, so
                                        // both produce identical text.
                                        lcSubbranchstring = lcSubbranchstring + clsResource_1100.cn47 + loLdcommon.gaSubbranchcode[lnCounter] + clsResource_1100.cn41;
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcSubbranchstring = lcSubbranchstring + clsResource_1100.cn1011 + loLdcommon.gaSubbranchcode[lnCounter] + clsResource_1100.cn41;
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcSubbranchstring = lcSubbranchstring + clsResource_1100.cn47 + loLdcommon.gaSubbranchcode[lnCounter] + clsResource_1100.cn41;
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcSubbranchstring = lcSubbranchstring + clsResource_1100.cn48 + loLdcommon.gaSubbranchcode[lnCounter] + clsResource_1100.cn41;
                                    }
                                    else if (loLdcommon.gnCrossdealerfilter == 1)
                                    {
                                        // The cross-dealer form puts the same code in twice, once
                                        // before and once after cn49.
                                        lcSubbranchstring = lcSubbranchstring + clsResource_1100.cn47 + loLdcommon.gaSubbranchcode[lnCounter] + clsResource_1100.cn49 + loLdcommon.gaSubbranchcode[lnCounter] + clsResource_1100.cn41;
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcSubbranchstring = lcSubbranchstring + clsResource_1100.cn50 + loLdcommon.gaSubbranchcode[lnCounter] + clsResource_1100.cn41;
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcSubbranchstring = lcSubbranchstring + clsResource_1100.cn52 + loLdcommon.gaSubbranchcode[lnCounter] + clsResource_1100.cn41;
                                    }
                                    else
                                    {
                                        lcSubbranchstring = lcSubbranchstring + clsResource_1100.cn53 + loLdcommon.gaSubbranchcode[lnCounter] + clsResource_1100.cn41;
                                    }

                                    //| Addonwards adding subbranches condition
                                    if ((lnCounter + 1) <= (loLdcommon.gaSubbranchcode.Length - 1))
                                    {
                                        if (loLdcommon.gaSubbranchcode[lnCounter + 1].Trim() != string.Empty)
                                        {
                                            lcSubbranchstring = lcSubbranchstring + clsResource_1100.cn42;
                                        }
                                        else
                                        {
                                            lcSubbranchstring = lcSubbranchstring + clsResource_1100.cn43;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // When gnSubho is not 1 the filter is a single fragment around
                            // gcBranchcode, and no sub-branch string is built even if filter flags
                            // are set.
                            lcBranchstring = clsResource_1100.cn54 + loLdcommon.gcBranchcode + clsResource_1100.cn639;
                        }

                    }
                }

                #endregion
                // tnAngleselection picks one of two query layouts; any other value leaves
                // lcStringQry empty.
                switch (tnAngleselection)
                {
                    case 1:
                        {
                            lcStringQry = lcStringQry + clsResource_1100.cn51;
                            lcStringQry = lcStringQry + clsResource_1100.cn52;
                            lcStringQry = lcStringQry + clsResource_1100.cn53;
                            lcStringQry = lcStringQry + clsResource_1100.cn54;
                            lcStringQry = lcStringQry + clsResource_1100.cn55;
                            lcStringQry = lcStringQry + clsResource_1100.cn56 + loLdcommon.gcFirmnumber + clsResource_1100.cn41;
                            lcStringQry = lcStringQry + clsResource_1100.cn58;
                            lcStringQry = lcStringQry + clsResource_1100.cn59 + loLdcommon.gcFirmnumber + clsResource_1100.cn41;
                            // The cut-off date is formatted with the cn63 pattern and placed
                            // between cn60 and cn62.
                            lcStringQry = lcStringQry + clsResource_1100.cn60 + tdUptodate.ToString(clsResource_1100.cn63) + clsResource_1100.cn62;
                            // The branch and sub-branch fragments follow directly after cn64, so
                            // each must carry its own leading connector text.
                            lcStringQry = lcStringQry + clsResource_1100.cn64 + lcBranchstring + lcSubbranchstring;
                            lcStringQry = lcStringQry + clsResource_1100.cn65;
                            lcStringQry = lcStringQry + clsResource_1100.cn66;
                            lcStringQry = lcStringQry + clsResource_1100.cn67;
                            lcStringQry = lcStringQry + clsResource_1100.cn68;
                            lcStringQry = lcStringQry + clsResource_1100.cn69;
                            lcStringQry = lcStringQry + clsResource_1100.cn70;
                            lcStringQry = lcStringQry + clsResource_1100.cn71;
                            lcStringQry = lcStringQry + clsResource_1100.cn72;
                            lcStringQry = lcStringQry + clsResource_1100.cn73;
                            lcStringQry = lcStringQry + clsResource_1100.cn74;
                            lcStringQry = lcStringQry + clsResource_1100.cn77 + loLdcommon.gcFirmnumber + clsResource_1100.cn78;
                            lcStringQry = lcStringQry + clsResource_1100.cn79;
                            // Only layout 1 applies the caller's tcMainstring and tcSubstring, and
                            // it repeats the branch and sub-branch filters, so they appear twice
                            // in this layout.
                            lcStringQry = lcStringQry + tcMainstring + tcSubstring + lcBranchstring + lcSubbranchstring;
                            lcStringQry = lcStringQry + clsResource_1100.cn80;
                            lcStringQry = lcStringQry + clsResource_1100.cn81;

                            break;
                        }
                    case 2:
                        {
                            lcStringQry = lcStringQry + clsResource_1100.cn51;
                            lcStringQry = lcStringQry + clsResource_1100.cn52;
                            // Layout 2 shares the opening fragments and the first filter block
                            // with layout 1 but uses cn82 here and a different tail, with no
                            // tcMainstring, tcSubstring or second copy of the filters.
                            lcStringQry = lcStringQry + clsResource_1100.cn82;
                            lcStringQry = lcStringQry + clsResource_1100.cn54;
                            lcStringQry = lcStringQry + clsResource_1100.cn55;
                            lcStringQry = lcStringQry + clsResource_1100.cn56 + loLdcommon.gcFirmnumber + clsResource_1100.cn41;
                            lcStringQry = lcStringQry + clsResource_1100.cn58;
                            lcStringQry = lcStringQry + clsResource_1100.cn59 + loLdcommon.gcFirmnumber + clsResource_1100.cn41;
                            lcStringQry = lcStringQry + clsResource_1100.cn60 + tdUptodate.ToString(clsResource_1100.cn63) + clsResource_1100.cn62;
                            lcStringQry = lcStringQry + clsResource_1100.cn64 + lcBranchstring + lcSubbranchstring;
                            lcStringQry = lcStringQry + clsResource_1100.cn65;
                            lcStringQry = lcStringQry + clsResource_1100.cn66;
                            lcStringQry = lcStringQry + clsResource_1100.cn67;
                            lcStringQry = lcStringQry + clsResource_1100.cn68;
                            lcStringQry = lcStringQry + clsResource_1100.cn69;
                            lcStringQry = lcStringQry + clsResource_1100.cn70;
                            lcStringQry = lcStringQry + clsResource_1100.cn83;
                            lcStringQry = lcStringQry + clsResource_1100.cn84;
                            lcStringQry = lcStringQry + clsResource_1100.cn85;
                            lcStringQry = lcStringQry + clsResource_1100.cn86 + loLdcommon.gcFirmnumber + clsResource_1100.cn78;
                            lcStringQry = lcStringQry + clsResource_1100.cn87;
                            lcStringQry = lcStringQry + clsResource_1100.cn80;
                            lcStringQry = lcStringQry + clsResource_1100.cn81;
                            break;
                        }
                }

                // Stored on loLdcommon, where the finally block disposes it and resets the field
                // on every path.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcStringQry, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loDatatable);
                // Once cleared, an exception raised after this point logs no query text.
                lcStringQry = null;

                // On success gcErrormessage holds cn8 followed by the row count, so callers read
                // it as a status message as well as an error.
                loLdcommon.gcErrormessage = clsResource_1100.cn8 + loDatatable.Rows.Count.ToString();

                // Closed here before the return; the finally block disposes it afterwards.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                return loDatatable;
            }
            catch (Exception ex)
            {
                // lnLine stays 0 unless the stack trace matches the cn89 pattern at a position
                // after its start.
                Int32 lnLine = 0;
                String lcLineno = string.Empty;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, clsResource_1100.cn89))
                {
                    System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(ex.StackTrace, clsResource_1100.cn89);
                    if (match.Index > 0)
                    {
                        // Takes everything from six characters past the first cn90 in the trace to
                        // its end and converts that text to the line number.
                        lnLine = Convert.ToInt32(ex.StackTrace.Substring(ex.StackTrace.IndexOf(clsResource_1100.cn90, 0) + 6));
                    }
                }

                // The message combines the exception text, the method name from reflection and the
                // extracted line number, and replaces any status set earlier in the call.
                loLdcommon.gcErrormessage = clsResource_1100.cn1099 + ex.Message + Environment.NewLine + clsResource_1100.cn10 + MethodBase.GetCurrentMethod().Name + clsResource_1100.cn15 + lnLine.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // Logs the method name, stack trace, the message just built, firm number, user id
                // joined with the login IP, and lcStringQry as far as it was built, which is null
                // if the failure came after the fill.
                loLdcommon.WriteToErrorLog(clsResource_1100.cn5 + MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcStringQry);
                return null;
            }
            finally
            {
                // Runs after every return above, including the early ones, so loLdcommon always
                // leaves with both moDataadapter and gcConn set to null and the caller must supply
                // a new connection before the next report.
                if (loLdcommon.moDataadapter != null)
                {
                    loLdcommon.moDataadapter.Dispose();
                }
                loLdcommon.moDataadapter = null;
                // Disposed even when it was already closed above, so the same connection object
                // cannot be reused after this call.
                if (loLdcommon.gcConn != null)
                {
                    loLdcommon.gcConn.Dispose();
                }
                loLdcommon.gcConn = null;
            }
        }
        #endregion

        #endregion
    }
}
