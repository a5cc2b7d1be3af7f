using System;
using System.Data;
using System.IO;
using Oracle.ManagedDataAccess.Client;

namespace Ldcommon
{
    /// <summary>
    /// The caller's session: its open connection, its login (firm, user, branch and the hierarchy filters that
    /// narrow what it may see) and the messages a job hands back.
    /// </summary>
    public class ldclasslibrary
    {
        public OracleConnection gcConn;
        public OracleDataAdapter moDataadapter;

        public string gcErrormessage;
        public string gcWarningmessage;
        public string gcFirmnumber;
        public string gcUserid;
        public string gcBranchid;
        public string gcBranchcode;
        public string gcLoginipaddress;
        public string gcTableprefix;
        public string gcFinancialyear;
        public string gaSearchCondition;
        public string[] gaSubbranchho = new string[0];
        public string[] gaSubbranchcode = new string[0];

        public int gnSubho;
        public int gnIndividuallogin;
        public int gnFamilyfilter;
        public int gnSubFamilyfilter;
        public int gnDealerfilter;
        public int gnTeamleaderfilter;
        public int gnIntroducerfilter;
        public int gnRelationshipfilter;
        public int gnCurDealerfilter;
        public int gnCrossdealerfilter;
        public int gnAccessControl;
        public bool glEnablesecurity;

        /// <summary>The error log: one line a call, in ErrorLog.txt beside the library.</summary>
        public static string ErrorLogPath => Path.Combine(AppContext.BaseDirectory, "ErrorLog.txt");

        /// <summary>Appends one entry to the error log: when, where it happened, the stack trace, the message, the firm,
        /// the user (with the login address) and the statement that failed.</summary>
        public bool WriteToErrorLog(string tcModule, string tcStacktrace, string tcMessage, string tcFirmnumber, string tcUser, string tcStatement)
        {
            string lcEntry = string.Join("\t", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), tcModule, tcFirmnumber, tcUser,
                Flatten(tcMessage), Flatten(tcStatement), Flatten(tcStacktrace));
            try
            {
                File.AppendAllText(ErrorLogPath, lcEntry + Environment.NewLine);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        private static string Flatten(string tcText) => (tcText ?? string.Empty).Replace("\r", " ").Replace("\n", " ").Replace("\t", " ");

        /// <summary>Converts a traded quantity into the units that a per-unit brokerage option charges on: the quantity
        /// times the units each lot of the scrip carries in its segment (a factor of 0 leaves the quantity).</summary>
        public double Qtytounitconversion(double tnQuantity, string tcSegcode, string tcScripcode, double tnUnitfactor, string tcBrokoption)
        {
            return tnUnitfactor == 0 ? tnQuantity : tnQuantity * tnUnitfactor;
        }

        /// <summary>The firm's setup parameters of one module and sub-module; gcErrormessage reports the outcome.</summary>
        public DataTable getsetupparameters(int tnModule, int tnSubmodule)
        {
            var loTable = new DataTable();
            try
            {
                using var loCommand = new OracleCommand("SELECT * FROM SETUPPARAMETERS WHERE SFIRMNUMBER = :firmnumber AND NMODULE = :module AND NSUBMODULE = :submodule", gcConn) { BindByName = true };
                loCommand.Parameters.Add(new OracleParameter("firmnumber", gcFirmnumber));
                loCommand.Parameters.Add(new OracleParameter("module", tnModule));
                loCommand.Parameters.Add(new OracleParameter("submodule", tnSubmodule));
                using var loAdapter = new OracleDataAdapter(loCommand);
                loAdapter.Fill(loTable);
                gcErrormessage = "OK Setup parameters read: " + loTable.Rows.Count;
            }
            catch (Exception ex)
            {
                gcErrormessage = "Error : " + ex.Message;
            }
            return loTable;
        }

        /// <summary>Records one imported or exported file of the user: its date, type and name, its counts, size and time.</summary>
        public void setUserImportFilesstat(DateTime tdExecutiondate, string tcFiletype, string tcFilename, string tcRemarks, string tcErrorfile,
            int tnStatus, int tnRecordcount, int tnCorrectedcount, long tnFilesize, DateTime tdFiletime, int tnRejectedcount, int tnErrorcount)
        {
            using var loCommand = new OracleCommand("INSERT INTO USERIMPORTFILESSTAT (SFIRMNUMBER, SUSERID, DEXECUTIONDATE, SFILETYPE, SFILENAME, SREMARKS, SERRORFILE, NSTATUS, NRECORDCOUNT, NCORRECTEDCOUNT, NFILESIZE, DFILETIME, NREJECTEDCOUNT, NERRORCOUNT, DENTRY) " +
                "VALUES (:firmnumber, :userid, :executiondate, :filetype, :filename, :remarks, :errorfile, :status, :recordcount, :correctedcount, :filesize, :filetime, :rejectedcount, :errorcount, SYSDATE)", gcConn) { BindByName = true };
            object[] laValues = { gcFirmnumber, gcUserid, tdExecutiondate, tcFiletype, tcFilename, tcRemarks, tcErrorfile, tnStatus, tnRecordcount, tnCorrectedcount, tnFilesize, tdFiletime, tnRejectedcount, tnErrorcount };
            string[] laNames = { "firmnumber", "userid", "executiondate", "filetype", "filename", "remarks", "errorfile", "status", "recordcount", "correctedcount", "filesize", "filetime", "rejectedcount", "errorcount" };
            for (int i = 0; i < laNames.Length; i++) loCommand.Parameters.Add(new OracleParameter(laNames[i], laValues[i]));
            loCommand.ExecuteNonQuery();
        }
    }
}
