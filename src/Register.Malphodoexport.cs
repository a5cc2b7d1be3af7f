/*
 * Reads a DataTable from an XML file and keeps rows whose ttype is 2, ctype is "15" and theamount
 * is non-zero. It writes them in two passes to dated, per-user text files: untied rows (chktieup
 * 0) in the first pass and tie-up rows in the second. In each pass, a row with an empty th_buycode
 * goes to the cn file as a warning line, and every other kept row goes to the en file as a
 * numbered line. The caller's Oracle connection on the Ldcommon object only supplies the malphad
 * column layout, and it is disposed and set to null on every exit. The method returns a table of
 * the four written paths, or null with gcErrormessage set.
 */
using System;
using System.Data;
using System.Linq;
namespace commonregister
{
    public partial class Register : BLL.BllDisposable
    {


        /// <summary>
        /// tcFilepath chooses the output folder, and a blank value means the user temp folder. A
        /// null tcFilepath throws at the Trim call; the outer catch handles it, and the method
        /// returns null. After any call, loLdcommon.gcConn is null, so the caller must open a new
        /// connection before the next database call.
        /// </summary>
        public System.Data.DataTable Malphodoexport(Ldcommon.ldclasslibrary loLdcommon, string tcXmlfilename, string tcFilepath)
        {


            string lcSql = string.Empty;



            // The writers are declared outside the try so that the catch block can close whichever
            // ones were opened before a failure.
            System.IO.StreamWriter loCnwriter = null;
            System.IO.StreamWriter loEnwriter = null;

            string lcFilepath;
            System.Data.DataTable loFiletable;
            string lcCnfilepath;
            string lcEnfilepath;


            System.Data.DataRow loPathrow;
            int lnrowid;
            System.Data.DataTable returnvalue;

            try
            {

                // The connection must already be open. Every exit, including this one, jumps to
                // EndSteps through the finally block, which disposes the connection anyway.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "connection is not open";
                    returnvalue = null;
                    goto EndSteps;
                }

                // On a 64-bit OS the process must also be 64-bit. Otherwise the export stops here,
                // before any file is touched.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {

                        loLdcommon.gcErrormessage = "connect to QUASANO failed. \nplease change your build to x64(64bits) and try again";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        returnvalue = null;
                        goto EndSteps;
                    }
                }

                string lcErrorline;

                if (tcFilepath.Trim() == "")
                {
                    lcFilepath = System.IO.Path.GetTempPath();
                }
                else
                {
                    lcFilepath = tcFilepath.Trim();
                }

                // A missing folder is created, including any missing parent folders. If creation
                // fails, the error is logged with the current method name and the pending SQL
                // text, and the method returns null.
                if (System.IO.Directory.Exists(lcFilepath) == false)
                {

                    lcErrorline = string.Empty;
                    try
                    {

                        System.IO.Directory.CreateDirectory(lcFilepath);
                    }
                    catch (Exception ex)
                    {
                        lcErrorline = string.Empty;
                        if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, "line:+?[0-9]{1,3}"))
                        {
                            if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, "line:+?[0-9]{1,3}").Index > 0)
                            {
                                lcErrorline = ex.StackTrace.Substring(ex.StackTrace.IndexOf("Line:", 0) + 6);
                            }

                        }
                        loLdcommon.gcErrormessage = "create save path    " + lcFilepath + "    failed!";
                        loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "", lcSql);

                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        returnvalue = null;
                        goto EndSteps;

                    }


                }

                // The XML name is checked for null or empty first, then for existence. The
                // existence check uses the name untrimmed, although the error text shows it
                // trimmed.
                if (string.IsNullOrEmpty(tcXmlfilename))
                {
                    loLdcommon.gcErrormessage = "xml fileName is null";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    returnvalue = null;
                    goto EndSteps;
                }

                if (System.IO.File.Exists(tcXmlfilename) == false)
                {

                    loLdcommon.gcErrormessage = "filename:" + tcXmlfilename.Trim() + " not exist";

                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    returnvalue = null;
                    goto EndSteps;
                }

                System.Data.DataTable loXmltable = new System.Data.DataTable();
                // DataTable.ReadXml needs a schema inside the file to build columns. If the file
                // has none, it throws, and the outer catch returns null.
                loXmltable.ReadXml(tcXmlfilename);
                loFiletable = new System.Data.DataTable();
                // The always-false condition returns no rows, so Fill only gives loFiletable the
                // columns of malphad. That table then serves as the container for the returned
                // file paths.
                lcSql = "select * from malphad where 1=2";

                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSql, loLdcommon.gcConn);

                loLdcommon.moDataadapter.Fill(loFiletable);



                // GetTempPath already ends with a separator, so the added one doubles it, which
                // the file system accepts. With user id "U1" the name is malphad_<yyyyMMdd>U1cn.dat. A
                // second run by the same user on the same day overwrites the file.
                lcCnfilepath = lcFilepath + System.IO.Path.DirectorySeparatorChar + "malphad_" + System.DateTime.Now.ToString("yyyyMMdd") + loLdcommon.gcUserid.Trim() + "cn.dat";
                loCnwriter = new System.IO.StreamWriter(lcCnfilepath);

                lcEnfilepath = lcFilepath + System.IO.Path.DirectorySeparatorChar + "malphad_" + System.DateTime.Now.ToString("yyyyMMdd") + loLdcommon.gcUserid.Trim() + "en.dat";
                loEnwriter = new System.IO.StreamWriter(lcEnfilepath);

                // Only the cabousename column is set in each path row; all other malphad columns
                // stay DBNull.
                loPathrow = loFiletable.NewRow();
                loPathrow["cabousename"] = lcCnfilepath;
                loFiletable.Rows.Add(loPathrow);

                loPathrow = loFiletable.NewRow();
                loPathrow["cabousename"] = lcEnfilepath;
                loFiletable.Rows.Add(loPathrow);

                // The numbering counts only en lines and restarts at 1 for the second pass.
                lnrowid = 1;
                for (int lnRow = 0; lnRow <= (loXmltable.Rows.Count - 1); lnRow++)
                {

                    // Every row is converted field by field. A DBNull or non-numeric ttype,
                    // chktieup or theamount throws, which aborts the whole export and returns
                    // null. Files written up to that point are still closed in the catch block.
                    if (System.Convert.ToInt32(loXmltable.Rows[lnRow]["ttype"]) == 2)
                    {
                        if (System.Convert.ToString(loXmltable.Rows[lnRow]["ctype"]).Trim() == "15")
                        {
                            // chktieup equal to 0 marks the untied rows of this pass. The second
                            // pass takes exactly the rows with a non-zero value, so each kept row
                            // lands in exactly one pass.
                            if (System.Convert.ToInt16(loXmltable.Rows[lnRow]["chktieup"]) == 0)
                            {
                                if (System.Convert.ToDouble(loXmltable.Rows[lnRow]["theamount"]) != 0)
                                {
                                    // Convert.ToString turns DBNull into an empty string, so a
                                    // missing buyer code also sends the row to the cn file. That
                                    // line holds the amount twice, the trimmed serial and the
                                    // trimmed fullname, joined by tabs and fixed Chinese text.
                                    if (string.IsNullOrEmpty(System.Convert.ToString(loXmltable.Rows[lnRow]["th_buycode"])))
                                    {
                                        loCnwriter.WriteLine("金额为：" + System.Convert.ToString(loXmltable.Rows[lnRow]["theamount"]) + "\t"
                                                                           + System.Convert.ToString(loXmltable.Rows[lnRow]["theamount"]) + "\t"
                                                                           + System.Convert.ToString(loXmltable.Rows[lnRow]["serial"]).Trim() + "\t买受人/卖出人经纪人:\t"
                                                                           + System.Convert.ToString(loXmltable.Rows[lnRow]["fullname"]).Trim() + "\t请填写完整买受人经纪号！！！"
                                                                          );
                                    }
                                    else
                                    {
                                        // Example: row 1 with buycode A1, sellcode B2, amount 500
                                        // and name X gives "No:1" followed by seven spaces, then
                                        // "A1", seven spaces, "B2", five spaces, "500", five
                                        // spaces, "X" and a tab. PadRight(7) keeps the code column
                                        // aligned for row numbers of up to seven digits.
                                        loEnwriter.WriteLine("No:" + lnrowid.ToString().PadRight(7, ' ') + " "
                                                                   + System.Convert.ToString(loXmltable.Rows[lnRow]["th_buycode"])
                                                                   + "       " + System.Convert.ToString(loXmltable.Rows[lnRow]["th_sellcode"])
                                                                   + "     " + System.Convert.ToString(loXmltable.Rows[lnRow]["theamount"])
                                                                   + "     " + System.Convert.ToString(loXmltable.Rows[lnRow]["fullname"])
                                                                   + "\t");
                                        lnrowid++;
                                    }
                                }

                            }

                        }

                    }


                }

                // Closing flushes the buffered first-pass lines before the same variables are
                // reused for the tie-up files. Both files exist even if no row was written to
                // them.
                if (loCnwriter != null)
                {
                    loCnwriter.Close();
                }

                if (loEnwriter != null)
                {
                    loEnwriter.Close();
                }


                // The second pass writes the tie-up rows (chktieup not 0) to malphod_tieup_ names,
                // with the same date and user suffix.
                lcCnfilepath = lcFilepath + System.IO.Path.DirectorySeparatorChar + "malphod_tieup_" + System.DateTime.Now.ToString("yyyyMMdd") + loLdcommon.gcUserid.Trim() + "cn.dat";
                // A new StreamWriter overwrites any existing file of the same name. It writes
                // UTF-8 by default, which keeps the Chinese text in the cn lines.
                loCnwriter = new System.IO.StreamWriter(lcCnfilepath);

                lcEnfilepath = lcFilepath + System.IO.Path.DirectorySeparatorChar + "malphod_tieup_" + System.DateTime.Now.ToString("yyyyMMdd") + loLdcommon.gcUserid.Trim() + "en.dat";
                loEnwriter = new System.IO.StreamWriter(lcEnfilepath);

                loPathrow = loFiletable.NewRow();
                loPathrow["cabousename"] = lcCnfilepath;
                loFiletable.Rows.Add(loPathrow);

                loPathrow = loFiletable.NewRow();
                loPathrow["cabousename"] = lcEnfilepath;
                loFiletable.Rows.Add(loPathrow);

                lnrowid = 1;
                // The loop repeats the first pass's filters and line formats exactly. The only
                // change is that it takes rows with a non-zero chktieup.
                for (int lnRow = 0; lnRow <= (loXmltable.Rows.Count - 1); lnRow++)
                {

                    if (System.Convert.ToInt32(loXmltable.Rows[lnRow]["ttype"]) == 2)
                    {
                        if (System.Convert.ToString(loXmltable.Rows[lnRow]["ctype"]).Trim() == "15")
                        {
                            if (System.Convert.ToInt16(loXmltable.Rows[lnRow]["chktieup"]) != 0)
                            {
                                if (System.Convert.ToDouble(loXmltable.Rows[lnRow]["theamount"]) != 0)
                                {
                                    if (string.IsNullOrEmpty(System.Convert.ToString(loXmltable.Rows[lnRow]["th_buycode"])))
                                    {
                                        loCnwriter.WriteLine("金额为：" + System.Convert.ToString(loXmltable.Rows[lnRow]["theamount"]) + "\t"
                                                                           + System.Convert.ToString(loXmltable.Rows[lnRow]["theamount"]) + "\t"
                                                                           + System.Convert.ToString(loXmltable.Rows[lnRow]["serial"]).Trim() + "\t买受人/卖出人经纪人:\t"
                                                                           + System.Convert.ToString(loXmltable.Rows[lnRow]["fullname"]).Trim() + "\t请填写完整买受人经纪号！！！"
                                                                          );
                                    }
                                    else
                                    {
                                        loEnwriter.WriteLine("No:" + lnrowid.ToString().PadRight(7, ' ') + " "
                                                                   + System.Convert.ToString(loXmltable.Rows[lnRow]["th_buycode"])
                                                                   + "       " + System.Convert.ToString(loXmltable.Rows[lnRow]["th_sellcode"])
                                                                   + "     " + System.Convert.ToString(loXmltable.Rows[lnRow]["theamount"])
                                                                   + "     " + System.Convert.ToString(loXmltable.Rows[lnRow]["fullname"])
                                                                   + "\t");
                                        lnrowid++;
                                    }
                                }

                            }

                        }

                    }


                }

                if (loCnwriter != null)
                {
                    loCnwriter.Close();
                }

                if (loEnwriter != null)
                {
                    loEnwriter.Close();
                }

                // Dispose after Close is harmless. Setting the writers to null keeps the catch
                // block from closing them again if a later step throws.
                loCnwriter?.Dispose();
                loCnwriter = null;

                loEnwriter?.Dispose();
                loEnwriter = null;

                // The connection is closed here, and the finally block still disposes it and
                // clears the reference.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                loPathrow = null;
                loXmltable?.Dispose();
                loXmltable = null;

                // On success, exactly two path rows are added per pass, so the reported total is
                // always 4.
                loLdcommon.gcErrormessage = "send finish total:" + loFiletable.Rows.Count.ToString();
                returnvalue = loFiletable;
                goto EndSteps;

            }
            catch (Exception ex)
            {
                // lcErrorline stays empty unless the stack trace matches the pattern. It is then
                // appended to gcErrormessage after the exception message and the method name.
                string lcErrorline = string.Empty;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, "line:+?[0-9]{1,3}"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, "line:+?[0-9]{1,3}").Index > 0)
                    {
                        lcErrorline = ex.StackTrace.Substring(System.Text.RegularExpressions.Regex.Match(ex.StackTrace, "line:+?[0-9]{1,3}").Index + 6);
                    }
                }
                loLdcommon.gcErrormessage = "message :" + ex.Message + Environment.NewLine + "function:"
                                          + System.Reflection.MethodBase.GetCurrentMethod().Name + "\nline:" + lcErrorline;

                // Writers opened before the failure are closed so that their handles are released
                // and their buffered lines reach the files.
                if (loCnwriter != null)
                {
                    loCnwriter.Close();
                }

                if (loEnwriter != null)
                {
                    loEnwriter.Close();
                }

                loCnwriter?.Dispose();
                loCnwriter = null;

                loEnwriter?.Dispose();
                loEnwriter = null;

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // Unlike the folder-creation log, this entry uses a fixed label instead of the
                // method name, and its extra field joins the user id with the login IP address.
                loLdcommon.WriteToErrorLog("transfer:图檔匯出錯誤", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);
                returnvalue = null;
                goto EndSteps;

            }
            finally
            {
                // The finally block runs on every exit path, including the gotos inside try. It
                // clears the shared adapter and connection on the Ldcommon object so that no later
                // caller reuses them.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;

                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }


        // Every path sets returnvalue before jumping here: null on any failure, or the four-row
        // path table on success.
        EndSteps:
            return returnvalue;



        }








    }
}
