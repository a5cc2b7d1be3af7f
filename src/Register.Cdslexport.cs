/*
 * Converts the rows of an XML file into a comma-separated transfer file for CDSL and reports the
 * outcome through fields on the shared ldclasslibrary object. Input is checked first, then the XML
 * is read into a DataTable and filtered twice with identical conditions: once to count qualifying
 * rows and find the source code used in the file name, and once to write them. An Oracle sequence
 * numbers each file, and per-file statistics are recorded after the writer is closed. Every exit
 * path leaves gcErrormessage set and the shared connection and adapter disposed and nulled.
 */
using System;
using System.Linq;
using Oracle.ManagedDataAccess.Client;
using System.Data;
using Ldcommon;
using System.IO;
namespace commonregister
{
    public partial class Register : BLL.BllDisposable
    {
        /// <summary>
        /// Returns a table whose shortname column carries the written file path in an added row, or
        /// null on any validation failure or exception. When no row qualifies, no file is written
        /// and the table holds only what the branch query returned. Because the finally block
        /// disposes gcConn and sets it to null, the caller must give loLdcommon a new open
        /// connection before each call.
        /// </summary>
        public DataTable cdslexport(ldclasslibrary loLdcommon, string tcXmlfilename, string tcFilepath,DateTime tdExecutiondate)
        {
            string lcSqlstring = string.Empty;
            StreamWriter loStreamwriter = null;
            try
            {
                // On a 64-bit OS the method refuses to run in a 32-bit process; on a 32-bit OS the
                // check is skipped.
                if (Environment.Is64BitOperatingSystem)
                {
                    if(!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "Cannot perform operation. Please try it in 64 bit mode";
                        if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                        return null;
                    }
                }
                if (loLdcommon.gcConn.State != ConnectionState.Open) { loLdcommon.gcErrormessage = "Cannot Established Connection to backend DBMS"; return null; }
                // A blank path falls back to the user's temp folder. A null tcFilepath throws on
                // Trim and lands in the outer catch.
                string lcExportpath; if (tcFilepath.Trim() == "") { lcExportpath = Path.GetTempPath(); } else { lcExportpath = tcFilepath.Trim(); }
                // A folder that cannot be created ends the call with its own message and an error
                // log entry, not the generic error in the outer catch.
                if (!Directory.Exists(lcExportpath))
                {
                    try { Directory.CreateDirectory(lcExportpath); }
                    catch (Exception exc)
                    {
                        string lcErrorline = string.Empty;
                        if (System.Text.RegularExpressions.Regex.IsMatch(exc.StackTrace, "Line"))
                        {
                            if (System.Text.RegularExpressions.Regex.Match(exc.StackTrace, "Line").Index > 0)
                            {
                                lcErrorline = exc.StackTrace.Substring(exc.StackTrace.IndexOf("Commonregistery.dll", 0) + 6);
                            }
                        }
                        loLdcommon.gcErrormessage = "Root path ( " + lcExportpath + " ) is not available, Please contact Support Team";
                        loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, exc.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "DPTEST", lcSqlstring); if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                        return null;
                    }
                }
                // This check runs only after the export folder has already been made, so a bad
                // file name can still leave a new folder behind.
                if (String.IsNullOrEmpty(tcXmlfilename))
                {
                    loLdcommon.gcErrormessage = "Invalid Parameter Passed Exiting the Process";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }
                if (!File.Exists(tcXmlfilename))
                {
                    loLdcommon.gcErrormessage = "File : " + tcXmlfilename.Trim() + " not found Exiting the Process";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }
                DataTable loXmltable = new DataTable();
                // Column names such as MILETYPE, DELITAG and FROMREGCODE are looked up by name
                // below, so an XML file without them throws and ends in the outer catch.
                loXmltable.ReadXml(tcXmlfilename);
                if (loXmltable.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "File : " + tcXmlfilename.Trim() + " Does Not Contains any Data, Please Contact Support Team";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }
                DataTable loBranchshortnamedt = new DataTable();

                // Run here mainly to give loBranchshortnamedt its shortname column, which later
                // holds the file path rather than a branch name.
                lcSqlstring = "Select shortname from branch where regcode=''";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstring, loLdcommon.gcConn); loLdcommon.moDataadapter.Fill(loBranchshortnamedt);
                int totalrec = 0; double lnTotalvalue = 0; string fromregcode = "";
                // Counts only rows with MILETYPE 1220, DELITAG 0 and a FROMREGCODE not starting
                // with 50. A FROMREGCODE shorter than two characters throws in Substring. The last
                // qualifying row's code names the file.
                for (int count = 0; count <= loXmltable.Rows.Count - 1; count++)
                {
                    if (Convert.ToString(loXmltable.Rows[count]["MILETYPE"]) == "1220")
                    {
                        if (Convert.ToInt16(loXmltable.Rows[count]["DELITAG"].ToString()) == 0)
                        {
                            if (Convert.ToString(loXmltable.Rows[count]["FROMREGCODE"]).Substring(0, 2) != "50")
                            {
                                totalrec++;
                                lnTotalvalue = lnTotalvalue + Convert.ToDouble(loXmltable.Rows[count]["CDSLVALUE"]);
                                fromregcode = Convert.ToString(loXmltable.Rows[count]["FROMREGCODE"]);
                            }
                        }

                    }
                }
                DataTable loCounttable = new DataTable();
                DataRow drRow = loBranchshortnamedt.NewRow();
                string lcFilename = string.Empty;

                // With no qualifying rows, no file, sequence number or statistics entry is
                // produced and gcErrormessage is left unchanged.
                if (totalrec != 0)
                {
                    // The code is padded to 8 characters before taking characters 2 to 7, so
                    // 12345678 gives 345678 and the file becomes 345678_CDSL_ followed by the
                    // execution date as dd-MM-yyyy and .txt.
                    lcFilename = lcExportpath + Path.DirectorySeparatorChar + fromregcode.Trim().PadRight(8, ' ').Substring(2, 6) + @"_CDSL_"
                                + tdExecutiondate.ToString(@"dd-MM-yyyy") + ".txt";
                    try
                    {
                        // If the old file cannot be deleted, only a warning is set; the
                        // StreamWriter below still opens the path and overwrites it.
                        if (File.Exists(lcFilename))
                        {
                            File.Delete(lcFilename);
                        }
                    }
                    catch (Exception exc)
                    {

                        loLdcommon.gcWarningmessage = "File : " + lcFilename + " cannot be recreated , Please contact Support Team";
                    }
                    loStreamwriter = new StreamWriter(lcFilename);

                    drRow = loBranchshortnamedt.NewRow(); drRow["shortname"] = lcFilename; loBranchshortnamedt.Rows.Add(drRow);

                    // Each exported file uses a new value from this Oracle sequence as its batch
                    // number.
                    lcSqlstring = "Select dd_bulk_txn_seq.nextval from dual";

                    loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstring, loLdcommon.gcConn);
                    loLdcommon.moDataadapter.Fill(loCounttable);
                    int bulkseqno = System.Convert.ToInt32(loCounttable.Rows[0]["nextval"]);

                    // The value is padded to 5 digits and then to 8 in each line, so 42 becomes
                    // 00042 and then 00000042.
                    string lcPaddedseqno = bulkseqno.ToString().Trim().PadLeft(5, '0');
                    // Fixed header line written once before the detail lines.
                    loStreamwriter.WriteLine(@"01,0000,01");
                    int bulkcount = loXmltable.Rows.Count;
                    int corrected_count = 0;
                    int lnDocnumber = 1;
                    // This filter must stay the same as the counting loop above, or the file name
                    // and the rows written would come from different sets.
                    for (int count = 0; count <= loXmltable.Rows.Count - 1; count++)
                    {
                        if (Convert.ToString(loXmltable.Rows[count]["MILETYPE"]) == "1220")
                        {
                            if (Convert.ToInt16(loXmltable.Rows[count]["DELITAG"].ToString()) == 0)
                            {
                                if (Convert.ToString(loXmltable.Rows[count]["FROMREGCODE"]).Substring(0, 2) != "50")
                                {
                                    // If CDSLVALUE holds a number, the 0000 format pads it to at
                                    // least four digits, so 25 becomes 0025.
                                    string lcCdslvalue = (String.Format("{0:0000}", loXmltable.Rows[count]["CDSLVALUE"])).Trim();
                                    // Builds one detail line. FROMREGCODE characters 3 to 7 after
                                    // padding to 8 are written (12345678 gives 45678), the from
                                    // account and sub-account are joined, the to code and account
                                    // are joined with 10101 added, and the execution date is
                                    // written twice as ddMMyyyy.
                                    loStreamwriter.WriteLine(lcPaddedseqno.PadLeft(8, '0') + ","
                                        + loLdcommon.gcUserid +
                                          ",01,"
                                        +
                                          lnDocnumber.ToString().PadLeft(6, '0') + "," + Convert.ToString(loXmltable.Rows[count]["ISIN"]).Trim() + "," +
                                          Convert.ToString(loXmltable.Rows[count]["FROMREGCODE"]).Trim().PadRight(8, ' ').Substring(3, 5) + "," +
                                          Convert.ToString(loXmltable.Rows[count]["FROMACCTNO"]).Trim() + Convert.ToString(loXmltable.Rows[count]["FROMSUBACCTNO"]).Trim()
                                        + ","
                                        + Convert.ToString(loXmltable.Rows[count]["REASONCODE"]) + "," +
                                          lcCdslvalue + ",,"
                                        + Convert.ToString(loXmltable.Rows[count]["TOREGCODE"]).Trim() +
                                          Convert.ToString(loXmltable.Rows[count]["TOACCTNO"]).Trim()
                                          + "10101,0000000000,"
                                        + tdExecutiondate.ToString(@"ddMMyyyy") + "," + tdExecutiondate.ToString(@"ddMMyyyy")
                                        + @",,CS,10000,01,1,,,,1,"
                                        + Convert.ToString(loXmltable.Rows[count]["DPREF"]).Trim() + ",,,,,,,,,,,,,33)"
                                        );
                                    // Document numbers start at 1 and rise only for written lines,
                                    // padded to six digits, so the third line written carries
                                    // 000003.
                                    lnDocnumber = lnDocnumber + 1;
                                    corrected_count = corrected_count + 1;
                                }
                            }
                        }
                    }
                    // The writer is closed before FileInfo reads the length, so the recorded size
                    // and write time match the finished file.
                    if (loStreamwriter != null)
                    {
                        loStreamwriter.Close();
                        // Records all XML rows as bulkcount against the rows actually written as
                        // corrected_count.
                        loLdcommon.setUserImportFilesstat(tdExecutiondate, "CDSLEXPORT", lcFilename, "", "", 0, bulkcount, corrected_count, new FileInfo(lcFilename).Length,
                           File.GetLastWriteTime(lcFilename), 0, 0);
                    }
                    loLdcommon.gcErrormessage = "File Exported Successfully";
                }
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                // The writer was already closed above; disposing it again here does no harm and
                // clears the reference.
                lcSqlstring = null; if (loStreamwriter != null) { loStreamwriter.Dispose(); }; loStreamwriter = null;
                if (loCounttable != null) { loCounttable.Dispose(); }; loCounttable = null; return loBranchshortnamedt;
            }
            catch (Exception exc)
            {
                string lcErrorline = string.Empty;
                if (System.Text.RegularExpressions.Regex.IsMatch(exc.StackTrace, "Line"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(exc.StackTrace, "Line").Index > 0)
                    {
                        lcErrorline = exc.StackTrace.Substring(System.Text.RegularExpressions.Regex.Match(exc.StackTrace, "Line").Index + 6);
                    }
                }
                // The message holds the exception text and the method name, plus any stack trace
                // text found after the word Line.
                loLdcommon.gcErrormessage = "Error : " + exc.Message + System.Environment.NewLine + "Trace: "
                   + System.Reflection.MethodBase.GetCurrentMethod().Name + ",Line No " + lcErrorline;
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                loLdcommon.WriteToErrorLog("CDSLEXPORTERROR", exc.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber,
                   loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlstring);

                // Closes the writer so the partly written file is not left locked before returning
                // null.
                if (loStreamwriter != null) { loStreamwriter.Close(); } loStreamwriter?.Dispose(); loStreamwriter = null; return null;
            }
            finally
            {
                // Runs on every path, including the early returns, so gcConn and moDataadapter are
                // always disposed and cleared once the method ends.
                if (loLdcommon.moDataadapter != null) loLdcommon.moDataadapter.Dispose();
                loLdcommon.moDataadapter = null;
                if (loLdcommon.gcConn != null) loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }



    }
}
