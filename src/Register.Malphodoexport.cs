using System;
using System.Data;
using System.Linq;
namespace commonregister
{
    public partial class Register : BLL.BllDisposable
    {


        /// <summary>
        /// Writes two listing passes, each to a Chinese (cn) file and an English (en) file, and
        /// returns a table with one row per created file path in "cabousename". Returns null on any
        /// failure, with gcErrormessage set. The finally block always disposes gcConn and sets it
        /// to null, so every call needs a fresh connection.
        /// </summary>
        public System.Data.DataTable Malphodoexport(Ldcommon.ldclasslibrary loLdcommon, string tcXmlfilename, string tcFilepath)
        {


            string lcSql = string.Empty;



            System.IO.StreamWriter gofilewrite = null;
            System.IO.StreamWriter gofilewrite1 = null;

            string lcFilepath;
            System.Data.DataTable lotemps4;
            string lccfdatapath;
            string lccfdatapath1;


            System.Data.DataRow loTempr6;
            int lnrowid;
            System.Data.DataTable returnvalue;

            try
            {

                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "connection is not open";
                    returnvalue = null;
                    goto EndSteps2;
                }

                // On a 64-bit OS the process must also be 64-bit, or the method stops here.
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
                        goto EndSteps2;
                    }
                }

                string laGetstackname;

                // A blank or whitespace-only path falls back to the temp directory. A null path
                // throws on Trim, and the outer catch then returns null.
                if (tcFilepath.Trim() == "")
                {
                    lcFilepath = System.IO.Path.GetTempPath();
                }
                else
                {
                    lcFilepath = tcFilepath.Trim();
                }

                if (System.IO.Directory.Exists(lcFilepath) == false)
                {

                    laGetstackname = string.Empty;
                    try
                    {

                        System.IO.DirectoryInfo _directoryInfo3 = System.IO.Directory.CreateDirectory(lcFilepath);
                    }
                    catch (Exception ex)
                    {
                        laGetstackname = string.Empty;
                        if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, "line:+?[0-9]{1,3}"))
                        {
                            if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, "line:+?[0-9]{1,3}").Index > 0)
                            {
                                laGetstackname = Convert.ToString(ex.StackTrace.Substring((ex.StackTrace.IndexOf("Line:", 0) + 6)));
                            }

                        }
                        loLdcommon.gcErrormessage = "create save path    " + lcFilepath + "    failed!";
                        loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "", lcSql);

                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        returnvalue = null;
                        goto EndSteps2;

                    }


                }

                if (string.IsNullOrEmpty(tcXmlfilename))
                {
                    loLdcommon.gcErrormessage = "xml fileName is null";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    returnvalue = null;
                    goto EndSteps2;
                }

                if (System.IO.File.Exists(tcXmlfilename) == false)
                {

                    loLdcommon.gcErrormessage = "filename:" + tcXmlfilename.Trim() + " not exist";

                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    returnvalue = null;
                    goto EndSteps2;
                }

                System.Data.DataTable lotemps = new System.Data.DataTable();
                System.Data.XmlReadMode lcXmltable1 = lotemps.ReadXml(tcXmlfilename);
                lccfdatapath = string.Empty;
                lccfdatapath1 = string.Empty;
                lotemps4 = new System.Data.DataTable();
                // The 1=2 predicate returns no rows. The Fill only copies the malphad column
                // layout, so the result table has a "cabousename" column to hold file paths.
                lcSql = "select * from malphad where 1=2";

                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSql, loLdcommon.gcConn);

                int xx = (loLdcommon.moDataadapter.Fill(lotemps4));



                // GetTempPath already ends with a separator, so the added one doubles it, which
                // the file system accepts. With user id "U1" the name is malphad_<yyyyMMdd>U1cn.dat. A
                // second run by the same user on the same day overwrites the file.
                lccfdatapath = lcFilepath + System.IO.Path.DirectorySeparatorChar + "malphad_" + System.DateTime.Now.ToString("yyyyMMdd") + loLdcommon.gcUserid.Trim() + "cn.dat";
                gofilewrite = new System.IO.StreamWriter(lccfdatapath);

                lccfdatapath1 = lcFilepath + System.IO.Path.DirectorySeparatorChar + "malphad_" + System.DateTime.Now.ToString("yyyyMMdd") + loLdcommon.gcUserid.Trim() + "en.dat";
                gofilewrite1 = new System.IO.StreamWriter(lccfdatapath1);

                // Path rows are added before any record is read, so empty files are still listed.
                // A successful call always returns four rows.
                loTempr6 = lotemps4.NewRow();
                loTempr6["cabousename"] = lccfdatapath;
                lotemps4.Rows.Add(loTempr6);

                loTempr6 = lotemps4.NewRow();
                loTempr6["cabousename"] = lccfdatapath1;
                lotemps4.Rows.Add(loTempr6);

                lnrowid = 1;
                // Only rows with ttype 2, ctype "15" after trimming, chktieup 0 and a nonzero
                // amount are written.
                for (int SR = 0; SR <= (lotemps.Rows.Count - 1); SR++)
                {

                    if (System.Convert.ToInt32(lotemps.Rows[SR]["ttype"]) == 2)
                    {
                        if (System.Convert.ToString(lotemps.Rows[SR]["ctype"]).Trim() == "15")
                        {
                            if (System.Convert.ToInt16(lotemps.Rows[SR]["chktieup"]) == 0)
                            {
                                if (System.Convert.ToDouble(lotemps.Rows[SR]["theamount"]) != 0)
                                {
                                    // Convert.ToString turns DBNull into an empty string, so a
                                    // null buyer code also lands in the cn correction list. A
                                    // whitespace-only code is not empty and goes to the en file.
                                    if (string.IsNullOrEmpty(System.Convert.ToString(lotemps.Rows[SR]["th_buycode"])))
                                    {
                                        gofilewrite.WriteLine("金额为：" + System.Convert.ToString(lotemps.Rows[SR]["theamount"]) + "\t"
                                                                           + System.Convert.ToString(lotemps.Rows[SR]["theamount"]) + "\t"
                                                                           + System.Convert.ToString(lotemps.Rows[SR]["serial"]).Trim() + "\t买受人/卖出人经纪人:\t"
                                                                           + System.Convert.ToString(lotemps.Rows[SR]["fullname"]).Trim() + "\t请填写完整买受人经纪号！！！"
                                                                          );
                                    }
                                    else
                                    {
                                        // The number is padded to 7 characters, so row 12 starts
                                        // "No:12      " with five pad spaces and one separator.
                                        gofilewrite1.WriteLine("No:" + lnrowid.ToString().PadRight(7, ' ') + " "
                                                                   + System.Convert.ToString(lotemps.Rows[SR]["th_buycode"])
                                                                   + "       " + System.Convert.ToString(lotemps.Rows[SR]["th_sellcode"])
                                                                   + "     " + System.Convert.ToString(lotemps.Rows[SR]["theamount"])
                                                                   + "     " + System.Convert.ToString(lotemps.Rows[SR]["fullname"])
                                                                   + "\t");
                                        // Only en lines are numbered, so numbering stays
                                        // consecutive even when cn lines are skipped.
                                        lnrowid++;
                                    }
                                }

                            }

                        }

                    }


                }

                // Closing flushes the buffered text before the variables are reused for the next
                // pass.
                if (gofilewrite != null)
                {
                    gofilewrite.Close();
                }

                if (gofilewrite1 != null)
                {
                    gofilewrite1.Close();
                }


                // The second pass writes the tie-up rows (chktieup not 0) to malphod_tieup_ names,
                // with the same date and user suffix.
                lccfdatapath = lcFilepath + System.IO.Path.DirectorySeparatorChar + "malphod_tieup_" + System.DateTime.Now.ToString("yyyyMMdd") + loLdcommon.gcUserid.Trim() + "cn.dat";
                gofilewrite = new System.IO.StreamWriter(lccfdatapath);

                lccfdatapath1 = lcFilepath + System.IO.Path.DirectorySeparatorChar + "malphod_tieup_" + System.DateTime.Now.ToString("yyyyMMdd") + loLdcommon.gcUserid.Trim() + "en.dat";
                gofilewrite1 = new System.IO.StreamWriter(lccfdatapath1);

                loTempr6 = lotemps4.NewRow();
                loTempr6["cabousename"] = lccfdatapath;
                lotemps4.Rows.Add(loTempr6);

                loTempr6 = lotemps4.NewRow();
                loTempr6["cabousename"] = lccfdatapath1;
                lotemps4.Rows.Add(loTempr6);

                // Numbering restarts at 1 for each en file.
                lnrowid = 1;
                for (int SR = 0; SR <= (lotemps.Rows.Count - 1); SR++)
                {

                    if (System.Convert.ToInt32(lotemps.Rows[SR]["ttype"]) == 2)
                    {
                        if (System.Convert.ToString(lotemps.Rows[SR]["ctype"]).Trim() == "15")
                        {
                            if (System.Convert.ToInt16(lotemps.Rows[SR]["chktieup"]) != 0)
                            {
                                if (System.Convert.ToDouble(lotemps.Rows[SR]["theamount"]) != 0)
                                {
                                    if (string.IsNullOrEmpty(System.Convert.ToString(lotemps.Rows[SR]["th_buycode"])))
                                    {
                                        gofilewrite.WriteLine("金额为：" + System.Convert.ToString(lotemps.Rows[SR]["theamount"]) + "\t"
                                                                           + System.Convert.ToString(lotemps.Rows[SR]["theamount"]) + "\t"
                                                                           + System.Convert.ToString(lotemps.Rows[SR]["serial"]).Trim() + "\t买受人/卖出人经纪人:\t"
                                                                           + System.Convert.ToString(lotemps.Rows[SR]["fullname"]).Trim() + "\t请填写完整买受人经纪号！！！"
                                                                          );
                                    }
                                    else
                                    {
                                        gofilewrite1.WriteLine("No:" + lnrowid.ToString().PadRight(7, ' ') + " "
                                                                   + System.Convert.ToString(lotemps.Rows[SR]["th_buycode"])
                                                                   + "       " + System.Convert.ToString(lotemps.Rows[SR]["th_sellcode"])
                                                                   + "     " + System.Convert.ToString(lotemps.Rows[SR]["theamount"])
                                                                   + "     " + System.Convert.ToString(lotemps.Rows[SR]["fullname"])
                                                                   + "\t");
                                        lnrowid++;
                                    }
                                }

                            }

                        }

                    }


                }

                if (gofilewrite != null)
                {
                    gofilewrite.Close();
                }

                if (gofilewrite1 != null)
                {
                    gofilewrite1.Close();
                }

                gofilewrite?.Dispose();
                // Nulling the writers keeps the catch block from closing them a second time.
                gofilewrite = null;

                gofilewrite1?.Dispose();
                gofilewrite1 = null;

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                loTempr6 = null;
                lotemps?.Dispose();
                lotemps = null;

                // This total counts file paths, not records written.
                loLdcommon.gcErrormessage = "send finish total:" + lotemps4.Rows.Count.ToString();
                returnvalue = lotemps4;
                goto EndSteps2;

            }
            catch (Exception Ex)
            {
                string laGetstackname = string.Empty;
                if (System.Text.RegularExpressions.Regex.IsMatch(Ex.StackTrace, "line:+?[0-9]{1,3}"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(Ex.StackTrace, "line:+?[0-9]{1,3}").Index > 0)
                    {
                        // Takes the stack trace text 6 characters past the match, to report where
                        // the failure happened.
                        laGetstackname = Ex.StackTrace.Substring(System.Text.RegularExpressions.Regex.Match(Ex.StackTrace, "line:+?[0-9]{1,3}").Index + 6);
                    }
                }
                loLdcommon.gcErrormessage = "message :" + Ex.Message + Environment.NewLine + "function:"
                                          + System.Reflection.MethodBase.GetCurrentMethod().Name + "\nline:" + laGetstackname;

                if (gofilewrite != null)
                {
                    gofilewrite.Close();
                }

                if (gofilewrite1 != null)
                {
                    gofilewrite1.Close();
                }

                gofilewrite?.Dispose();
                gofilewrite = null;

                gofilewrite1?.Dispose();
                gofilewrite1 = null;

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // The user id and login IP are joined into a single log field.
                loLdcommon.WriteToErrorLog("transfer:图檔匯出錯誤", Ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);
                returnvalue = null;
                goto EndSteps2;

            }
            finally
            {
                // The finally block also runs on every goto leaving the try, including the early
                // failure exits.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;

                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }


        EndSteps2:
            return returnvalue;



        }








    }
}
