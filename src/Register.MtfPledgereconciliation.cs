/*
 * Reads an exchange margin file in XML form and posts a batch of rows into iNTegro3.liVertrans
 * inside one Oracle transaction. Each file row whose chosen margin amount has the right sign
 * becomes one entry spread across parallel lists. Each entry gets a contract number counted up
 * from the highest one already stored for the transaction date. After the loop, one array-bound
 * INSERT writes every entry at once, the transaction commits and the method returns "SUCCESS". Any
 * failure sets gcErrormessage on the shared ldclasslibrary object and returns null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;
using BLL;
using Microsoft.VisualBasic;
using System.IO;
using System.Reflection;

namespace commonregister
{
    public partial class Register : BllDisposable
    {
        /// <summary>
        /// Returns the literal "SUCCESS" after posting, or null on any failure with the reason left
        /// in loLdcommon.gcErrormessage. tnMaxPositionlimit picks the source column: 0 reads CMPLUS
        /// and posts only negative values, and any other value reads premarginamount and posts both
        /// signs. loLdcommon.gcConn must be open on entry, and it is closed before the method
        /// returns.
        /// </summary>
        public string MtfPledgereconciliation(Ldcommon.ldclasslibrary loLdcommon, string tcMarginreqfile, DateTime tdTransactiondate, string tcMachineIP, string tcEntryDoneAt, int tnSegmentid, int tnMaxPositionlimit)
        {
            string lcSql = string.Empty;
            OracleTransaction loTran = null;
            // The command is created from the shared connection before any check, outside the try
            // block. A null gcConn therefore throws here and reaches the caller as an exception,
            // not as a null result.
            OracleCommand loCmd = loLdcommon.gcConn.CreateCommand();

            // This check and the next run before the try block. Their early returns skip the
            // finally block, so the connection and adapter on loLdcommon stay as they were.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Problem in opening the database connection." + Environment.NewLine + "Pl contact with EDP team";
                return null;
            }

            // A 32-bit process on a 64-bit operating system is refused and the connection is
            // closed. On a 32-bit operating system this check passes.
            if (Environment.Is64BitOperatingSystem)
            {
                if (!Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = "Please use '64 BIT'" + Environment.NewLine + "PLEASE CONTACT TO ERP TEAM";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
            }
            try
            {
                // From here on every return, early or not, goes through the finally block. That
                // block disposes the adapter and connection held by loLdcommon and sets both to
                // null.
                if (string.IsNullOrWhiteSpace(tcMarginreqfile))
                {
                    loLdcommon.gcErrormessage = "Invalid File Path " + tcMarginreqfile + " for Exchange Margin File.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                if (!File.Exists(tcMarginreqfile))
                {
                    loLdcommon.gcErrormessage = "Invalid File Path " + tcMarginreqfile + " for Exchange Margin File." + Environment.NewLine + "Pl. Contact to IT.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                DataTable ldt_Exchangefile = new DataTable();
                // ReadXml fills the table from the file. The loop reads the columns CMPLUS or
                // premarginamount, branchcode, tradingmemberid, settlementstatus, type, cashtype,
                // reserved and filler64. A missing column or a value that will not convert throws
                // into the catch block.
                ldt_Exchangefile.ReadXml(tcMarginreqfile);

                // An empty file is reported as an error. A file whose rows all fail both amount
                // checks is not: it commits an empty transaction and still returns SUCCESS.
                if (ldt_Exchangefile.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "No Records found in the Exchange Margin File";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    ldt_Exchangefile?.Dispose();
                    ldt_Exchangefile = null;
                    return null;
                }
                DataTable ldt_data = new DataTable();
                DataTable ldt_data1 = new DataTable();
                // Holds the contract number from the first of the two lookups in each branch, and
                // that number is stored as the entry's scrip code.
                long lnContractno = 0;

                // The lists are parallel: index n in each holds one field of entry n. Any branch
                // that adds an entry must add to every list bound to the INSERT, or the array
                // lengths will not match ArrayBindCount. laBranchcode doubles as the entry
                // counter, since its Count sets both the contract number offset and the bind
                // count.
                List<string> laBranchcode = new List<string>();
                List<string> laExchcode = new List<string>();
                List<string> laSegcode = new List<string>();
                List<DateTime> laLDate = new List<DateTime>();
                List<DateTime> laRDate = new List<DateTime>();
                List<double> laAmount = new List<double>();
                List<int> lanContractflag = new List<int>();
                List<double> laQty = new List<double>();
                List<double> laRate = new List<double>();
                List<Int64> laSrno = new List<Int64>();
                List<Int64> laScripcode = new List<Int64>();
                List<Int64> laDpid = new List<Int64>();
                List<Int64> laBlsavingsbranchcode = new List<Int64>();
                List<Int64> laBlsavingsaccountnumber = new List<Int64>();
                List<Int64> laContractnumber = new List<Int64>();
                List<string> laBsecashsegment = new List<string>();
                List<string> laNsecashsegment = new List<string>();
                List<string> laBldpclientid = new List<string>();
                List<string> laCltdpno = new List<string>();
                List<double> laTurnoverTaxableamount = new List<double>();
                List<int> lanFiller = new List<int>();
                for (int i = 0; i <= ldt_Exchangefile.Rows.Count - 1; i++)
                {
                    // With tnMaxPositionlimit 0 the amount comes from CMPLUS. Only this negative
                    // branch can then post, because the second check below sees 0.
                    double lnAmount = Convert.ToDouble(tnMaxPositionlimit == 0 ? ldt_Exchangefile.Rows[i]["CMPLUS"] : ldt_Exchangefile.Rows[i]["premarginamount"]);
                    // A negative amount posts as a positive entry. For example, a CMPLUS of -250
                    // adds an amount of 250 and a turnover of 250.
                    if (lnAmount < 0)
                    {
                        ldt_data = new DataTable();
                        // The next contract number is the highest lContractno for the transaction
                        // date plus one, or 1 when no rows match.
                        // Inserts happen only after the loop, so every query in one run sees the
                        // same table state; the entries already listed are added, so each entry
                        // gets the next number.
                        lcSql = "select NVL(MAX(lContractno), 0)+" + (laBranchcode.Count + 1) + " AS lContractno from iNTegro3.liVertrans where dspeed='F' AND btTime='N' AND  LEXCHCODE='NSE' AND LSEGCODE='CM' AND coharead='Y' and dxdate=TO_DATE('" + tdTransactiondate.ToString("dd/MM/yyyy") + "', 'dd/MM/yyyy')";
                        // The same lookup runs twice with the same text. The first result goes to
                        // lnContractno; the table is then cleared and refilled, and the second
                        // result feeds the contract number, serial and savings branch fields.
                        // Nothing is inserted between the two reads in this run.
                        loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                        loLdcommon.moDataadapter.Fill(ldt_data);
                        lnContractno = Convert.ToInt64(ldt_data.Rows[0]["lContractno"]);
                        ldt_data.Clear();
                        lcSql = "select NVL(MAX(lContractno), 0)+" + (laBranchcode.Count + 1) + " AS lContractno from iNTegro3.liVertrans where dspeed='F' AND btTime='N' AND  LEXCHCODE='NSE' AND LSEGCODE='CM' AND coharead='Y' and dxdate=TO_DATE('" + tdTransactiondate.ToString("dd/MM/yyyy") + "', 'dd/MM/yyyy')";
                        loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                        loLdcommon.moDataadapter.Fill(ldt_data);
                        // laExchcode takes tradingmemberid and laSegcode takes settlementstatus.
                        // Both are bound as p_EXCHCODE and p_SEGCODE in the INSERT.
                        laBranchcode.Add(Convert.ToString(ldt_Exchangefile.Rows[i]["branchcode"]));
                        laExchcode.Add(Convert.ToString(ldt_Exchangefile.Rows[i]["tradingmemberid"]));
                        laSegcode.Add(Convert.ToString(ldt_Exchangefile.Rows[i]["settlementstatus"]));
                        laLDate.Add(tdTransactiondate);
                        laRDate.Add(tdTransactiondate);
                        laAmount.Add(Math.Abs(lnAmount));
                        laScripcode.Add(lnContractno);
                        // tradingmemberid fills the exchange code, DP id and savings account
                        // number lists alike. Binding laDpid for the savings account number
                        // therefore gives the same values. Converting it to Int64 throws when the
                        // id is not numeric.
                        laDpid.Add(Convert.ToInt64(ldt_Exchangefile.Rows[i]["tradingmemberid"]));
                        laBlsavingsaccountnumber.Add(Convert.ToInt64(ldt_Exchangefile.Rows[i]["tradingmemberid"]));
                        // The serial number is the contract number plus one. With a stored maximum
                        // of 40, the first entry gets contract 41 and serial 42. The second entry
                        // is offset by Count 1, so it gets contract 42 and serial 43.
                        laSrno.Add(Convert.ToInt64(ldt_data.Rows[0]["lContractno"]) + 1);
                        laContractnumber.Add(Convert.ToInt64(ldt_data.Rows[0]["lContractno"]));
                        laBsecashsegment.Add(Convert.ToString(ldt_Exchangefile.Rows[i]["type"]));
                        laNsecashsegment.Add(Convert.ToString(ldt_Exchangefile.Rows[i]["cashtype"]));
                        laBldpclientid.Add(Convert.ToString(ldt_Exchangefile.Rows[i]["reserved"]));
                        laCltdpno.Add(Convert.ToString(ldt_Exchangefile.Rows[i]["filler64"]));
                        // The savings branch code column receives the contract number, not the
                        // file's branchcode.
                        laBlsavingsbranchcode.Add(Convert.ToInt64(ldt_data.Rows[0]["lContractno"]));
                        laTurnoverTaxableamount.Add(Math.Abs(lnAmount));
                        // Every entry is posted with contract flag 0.
                        lanContractflag.Add(0);

                    }
                    // This second check runs only when tnMaxPositionlimit is not 0, and it reads
                    // premarginamount again. A positive value posts a row with the sign flipped,
                    // while the turnover keeps the absolute value. For example, a premarginamount
                    // of 500 posts an amount of -500 with a turnover of 500. One file row can
                    // therefore add at most one entry, as the two checks
                    // read premarginamount with opposite signs.
                    lnAmount = tnMaxPositionlimit == 0 ? 0 : Convert.ToDouble(ldt_Exchangefile.Rows[i]["premarginamount"]);
                    if (lnAmount > 0)
                    {
                        ldt_data = new DataTable();
                        // These lookups repeat those of the negative branch. Both branches share
                        // the same lists, so the Count offset keeps numbering continuous across
                        // positive and negative entries in file order.
                        lcSql = "select NVL(MAX(lContractno), 0)+" + (laBranchcode.Count + 1) + " AS lContractno from iNTegro3.liVertrans where dspeed='F' AND btTime='N' AND  LEXCHCODE='NSE' AND LSEGCODE='CM' AND coharead='Y' and dxdate=TO_DATE('" + tdTransactiondate.ToString("dd/MM/yyyy") + "', 'dd/MM/yyyy')";
                        loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                        loLdcommon.moDataadapter.Fill(ldt_data);
                        lnContractno = Convert.ToInt64(ldt_data.Rows[0]["lContractno"]);
                        ldt_data.Clear();
                        lcSql = "select NVL(MAX(lContractno), 0)+" + (laBranchcode.Count + 1) + " AS lContractno from iNTegro3.liVertrans where dspeed='F' AND btTime='N' AND  LEXCHCODE='NSE' AND LSEGCODE='CM' AND coharead='Y' and dxdate=TO_DATE('" + tdTransactiondate.ToString("dd/MM/yyyy") + "', 'dd/MM/yyyy')";
                        loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                        loLdcommon.moDataadapter.Fill(ldt_data);
                        laBranchcode.Add(Convert.ToString(ldt_Exchangefile.Rows[i]["branchcode"]));
                        laExchcode.Add(Convert.ToString(ldt_Exchangefile.Rows[i]["tradingmemberid"]));
                        laSegcode.Add(Convert.ToString(ldt_Exchangefile.Rows[i]["settlementstatus"]));
                        laLDate.Add(tdTransactiondate);
                        laRDate.Add(tdTransactiondate);
                        // The sign is flipped here, so a positive premarginamount becomes a
                        // negative posting, while the turnover below stays positive.
                        laAmount.Add((lnAmount) * -1);
                        laScripcode.Add(lnContractno);
                        laDpid.Add(Convert.ToInt64(ldt_Exchangefile.Rows[i]["tradingmemberid"]));
                        laBlsavingsaccountnumber.Add(Convert.ToInt64(ldt_Exchangefile.Rows[i]["tradingmemberid"]));
                        laSrno.Add(Convert.ToInt64(ldt_data.Rows[0]["lContractno"]) + 1);
                        laContractnumber.Add(Convert.ToInt64(ldt_data.Rows[0]["lContractno"]));
                        laBsecashsegment.Add(Convert.ToString(ldt_Exchangefile.Rows[i]["type"]));
                        laNsecashsegment.Add(Convert.ToString(ldt_Exchangefile.Rows[i]["cashtype"]));
                        laBldpclientid.Add(Convert.ToString(ldt_Exchangefile.Rows[i]["reserved"]));
                        laCltdpno.Add(Convert.ToString(ldt_Exchangefile.Rows[i]["filler64"]));
                        laBlsavingsbranchcode.Add(Convert.ToInt64(ldt_data.Rows[0]["lContractno"]));
                        laTurnoverTaxableamount.Add(Math.Abs(lnAmount));
                        lanContractflag.Add(0);
                    }

                }


                // Each parameter is built once and later given a whole array of values, one
                // element per entry. The numeric Int64 lists are bound through NChar parameters,
                // and the date lists through Date parameters.
                OracleParameter loExchcodeParam = new OracleParameter("p_EXCHCODE", OracleDbType.Char);
                OracleParameter loBranchcodeParam = new OracleParameter("p_BRANCHCODE", OracleDbType.Char);
                OracleParameter loSegCodeParam = new OracleParameter("p_SEGCODE", OracleDbType.Char);
                OracleParameter loAmountParam = new OracleParameter("p_AMOUNT", OracleDbType.Double);
                OracleParameter loDxdateParam = new OracleParameter("p_dxdate", OracleDbType.Date);
                OracleParameter loDTTimeStampParam = new OracleParameter("p_DTTIMESTAMP", OracleDbType.Date);
                OracleParameter loLDateParam = new OracleParameter("p_LDATE", OracleDbType.Date);
                OracleParameter loScripcodeParam = new OracleParameter("p_SCRIPCODE", OracleDbType.NChar);
                OracleParameter loBlsavingsaccountnumberParam = new OracleParameter("p_BLSAVINGSACCOUNTNUMBER", OracleDbType.NChar);
                OracleParameter loDPIDParam = new OracleParameter("p_DPID", OracleDbType.NChar);
                OracleParameter loBlsavingsbranchcodeParam = new OracleParameter("p_BLSAVINGSBRANCHCODE", OracleDbType.NChar);
                OracleParameter loContractnumberParam = new OracleParameter("p_CONTRACTNUMBER", OracleDbType.NChar);
                OracleParameter loSctpParam = new OracleParameter("p_SCTP", OracleDbType.NChar);
                OracleParameter loContractsrnoParam = new OracleParameter("p_CONTRACTSRNO", OracleDbType.NChar);
                OracleParameter loBsecashsegmentParam = new OracleParameter("p_BSECASHSEGMENT", OracleDbType.Char);
                OracleParameter loNsecashsegmentParam = new OracleParameter("p_NSECASHSEGMENT", OracleDbType.Char);
                OracleParameter loBldpclientidParam = new OracleParameter("p_BLDPCLIENTID", OracleDbType.Char);
                OracleParameter loCltdpnoParam = new OracleParameter("p_CLTDPNO", OracleDbType.Char);
                OracleParameter loTurnoverTaxableamountParam = new OracleParameter("p_TURNOVERTAXABLEAMOUNT", OracleDbType.Double);
                OracleParameter loEntrydoneatParam = new OracleParameter("p_ENTEREDDONEAT", OracleDbType.Varchar2);
                OracleParameter loEnteredbyidParam = new OracleParameter("p_ENTEREDBYID", OracleDbType.Varchar2);
                OracleParameter loMachineipParam = new OracleParameter("p_MACHINEIP", OracleDbType.Varchar2);
                OracleParameter loContractflagParam = new OracleParameter("p_CONTRACTFLAG", OracleDbType.Int32);

                // The transaction starts only after every lookup, so the reads above are not part
                // of it; only the INSERT runs under it. loTran stays null until here, and the
                // catch block relies on that when it calls Rollback through the null-conditional.
                loTran = loLdcommon.gcConn.BeginTransaction();
                loCmd.Transaction = loTran;

                DateTime ldDxdate = DateTime.ParseExact(tdTransactiondate.ToString("dd/MM/yyyy 00:00:00"), "dd/MM/yyyy hh:mm:ss", new CultureInfo("en-US"));
                // With no qualifying entries no insert runs, but the transaction is still
                // committed and SUCCESS is returned.
                if (laBranchcode.Count() > 0)
                {
                    // One statement covers every entry. p_CONTRACTNUMBER fills both lContractno
                    // and contractnumber, p_SCRIPCODE fills scripcode and lscripcode1, p_EXCHCODE
                    // fills lexchcode and lexchcodenumber, and p_DTTIMESTAMP fills ldttimestamp
                    // and ldatentime. juliandate is the Julian day number of p_LDATE, produced by
                    // TO_CHAR with format J. ENTRYTIME and ENTRYDATE come from the database
                    // server's sysdate, not the client clock, and the remaining columns take fixed
                    // literals.
                    lcSql = @"INSERT INTO iNTegro3.liVertrans (lContractno, lcontractsrno, lxtime, lexchcode, lsegcode, lscripcode, lscripcode2,
                        lxorderinstns, bsflag, lxrate, lactrate, lxserialno, lcompcode,
                        loccode, dspeed, btspecs, pcommcode, ltradeto, ldate,updflag, dxdate, sterminalid,
                        ldttimestamp, sproductcode, lprorder, ctclid, lacsrno, ltsrno, juliandate,
                        lexchcodenumber, segtype, pselfclient, biflag, amount,
                        scripcode, sctp, dpid, blsavingsaccountnumber, blsavingsbranchcode,
                        contractnumber, ddispflag, bsecashsegment, nsecashsegment, bldpclientid,
                        btscripcode, ldatentime, idnamesrno, sdefault, lscripcode1, diler_id, cltdpno, turnovertaxableamount, sclearer, ENTEREDDONEAT,HOTRECONCILIATION,ENTRYTYPE,COHAREAD,CONTRACTFLAG,ENTEREDBYID,MACHINEIP,ENTRYTIME,ENTRYDATE)
                    VALUES ( :p_CONTRACTNUMBER, :p_CONTRACTSRNO , ' ', :p_EXCHCODE, :p_SEGCODE, 0, '0', 'PCB', 'G', 0, 0, 0, '0001',
                         '0001', 'F', 'N', '9001', 'Y', :p_LDATE, '9001', :p_dxdate, '0003',
                         :p_DTTIMESTAMP, '1004', '-1', '0', '0', '0', TO_CHAR(:p_LDATE, 'J'),
                         :p_EXCHCODE, 'C', 'Y', 'B', :p_AMOUNT,
                          :p_SCRIPCODE , :p_SCTP, :p_DPID, :p_BLSAVINGSACCOUNTNUMBER, :p_BLSAVINGSBRANCHCODE,
                         :p_CONTRACTNUMBER, '3', :p_BSECASHSEGMENT, :p_NSECASHSEGMENT, :p_BLDPCLIENTID,
                         'F', :p_DTTIMESTAMP, 10, 'B', :p_SCRIPCODE , '0', :p_CLTDPNO, :p_TURNOVERTAXABLEAMOUNT, 'Y',:p_ENTEREDDONEAT,'Y', '		I','O',:p_CONTRACTFLAG,:p_ENTEREDBYID,:p_MACHINEIP,to_Char(sysdate,'HH:MI'),sysdate)";

                    loCmd.CommandType = CommandType.Text;
                    loCmd.CommandText = lcSql;
                    // BindByName matches placeholders by name, so the Add order below need not
                    // follow the SQL. A placeholder used twice in the SQL is fed from the single
                    // parameter of that name.
                    loCmd.BindByName = true;
                    // ArrayBindCount makes the one ExecuteNonQuery call send every entry. Each
                    // added parameter's Value must be an array with exactly this many elements.
                    loCmd.ArrayBindCount = laBranchcode.Count();
                    loCmd.Parameters.Clear();
                    loExchcodeParam.Value = laExchcode.ToArray();
                    loDTTimeStampParam.Value = laRDate.ToArray();
                    loDxdateParam.Value = laLDate.ToArray();
                    loLDateParam.Value = laLDate.ToArray();
                    loBranchcodeParam.Value = laBranchcode.ToArray();
                    loBsecashsegmentParam.Value = laBsecashsegment.ToArray();
                    loNsecashsegmentParam.Value = laNsecashsegment.ToArray();
                    loBldpclientidParam.Value = laBldpclientid.ToArray();
                    loCltdpnoParam.Value = laCltdpno.ToArray();
                    loSegCodeParam.Value = laSegcode.ToArray();
                    loAmountParam.Value = laAmount.ToArray();
                    loTurnoverTaxableamountParam.Value = laTurnoverTaxableamount.ToArray();
                    loScripcodeParam.Value = laScripcode.ToArray();
                    loDPIDParam.Value = laDpid.ToArray();
                    loBlsavingsaccountnumberParam.Value = laDpid.ToArray();
                    loBlsavingsbranchcodeParam.Value = laBlsavingsbranchcode.ToArray();
                    loContractnumberParam.Value = laContractnumber.ToArray();
                    loContractsrnoParam.Value = laSrno.ToArray();
                    loContractflagParam.Value = lanContractflag.ToArray();
                    // No list holds an SCTP value, so every entry binds NULL for it.
                    loSctpParam.Value = new string[laBranchcode.Count()];
                    // Values that are the same for every entry are repeated into arrays, because
                    // an array-bound command takes one array per parameter.
                    loEntrydoneatParam.Value = Enumerable.Repeat(tcEntryDoneAt, laBranchcode.Count()).ToArray();
                    loEnteredbyidParam.Value = Enumerable.Repeat(loLdcommon.gcUserid, laBranchcode.Count()).ToArray();
                    loMachineipParam.Value = Enumerable.Repeat(tcMachineIP, laBranchcode.Count()).ToArray();

                    loCmd.Parameters.Add(loBlsavingsbranchcodeParam);
                    loCmd.Parameters.Add(loDxdateParam);
                    loCmd.Parameters.Add(loExchcodeParam);
                    loCmd.Parameters.Add(loSegCodeParam);
                    loCmd.Parameters.Add(loNsecashsegmentParam);
                    loCmd.Parameters.Add(loBsecashsegmentParam);
                    loCmd.Parameters.Add(loCltdpnoParam);
                    loCmd.Parameters.Add(loBldpclientidParam);
                    loCmd.Parameters.Add(loDTTimeStampParam);
                    loCmd.Parameters.Add(loAmountParam);
                    loCmd.Parameters.Add(loTurnoverTaxableamountParam);
                    loCmd.Parameters.Add(loScripcodeParam);
                    loCmd.Parameters.Add(loLDateParam);
                    loCmd.Parameters.Add(loContractnumberParam);
                    loCmd.Parameters.Add(loSctpParam);
                    loCmd.Parameters.Add(loContractsrnoParam);
                    loCmd.Parameters.Add(loDPIDParam);
                    loCmd.Parameters.Add(loBlsavingsaccountnumberParam);
                    loCmd.Parameters.Add(loEntrydoneatParam);
                    loCmd.Parameters.Add(loEnteredbyidParam);
                    loCmd.Parameters.Add(loMachineipParam);
                    loCmd.Parameters.Add(loContractflagParam);

                    // If the batch fails, the driver throws, the catch block rolls back the
                    // transaction and no entry from this run is kept.
                    loCmd.ExecuteNonQuery();

                    // The parameters are detached from the command before they are disposed.
                    loCmd.Parameters.Clear();
                    loExchcodeParam?.Dispose();
                    loDTTimeStampParam?.Dispose();
                    loDxdateParam?.Dispose();
                    loLDateParam?.Dispose();
                    loBranchcodeParam?.Dispose();
                    loBsecashsegmentParam?.Dispose();
                    loNsecashsegmentParam?.Dispose();
                    loBldpclientidParam?.Dispose();
                    loCltdpnoParam?.Dispose();
                    loSegCodeParam?.Dispose();
                    loAmountParam?.Dispose();
                    loTurnoverTaxableamountParam?.Dispose();
                    loScripcodeParam?.Dispose();
                    loDPIDParam?.Dispose();
                    loBlsavingsaccountnumberParam?.Dispose();
                    loBlsavingsbranchcodeParam?.Dispose();
                    loContractnumberParam?.Dispose();
                    loContractsrnoParam?.Dispose();
                    loEntrydoneatParam?.Dispose();
                    loEnteredbyidParam?.Dispose();
                    loMachineipParam?.Dispose();

                    loExchcodeParam = null;
                    loDTTimeStampParam = null;
                    loDxdateParam = null;
                    loLDateParam = null;
                    loBranchcodeParam = null;
                    loBsecashsegmentParam = null;
                    loNsecashsegmentParam = null;
                    loBldpclientidParam = null;
                    loCltdpnoParam = null;
                    loSegCodeParam = null;
                    loAmountParam = null;
                    loTurnoverTaxableamountParam = null;
                    loScripcodeParam = null;
                    loDPIDParam = null;
                    loBlsavingsaccountnumberParam = null;
                    loBlsavingsbranchcodeParam = null;
                    loContractnumberParam = null;
                    loContractsrnoParam = null;
                    loEntrydoneatParam = null;
                    loEnteredbyidParam = null;
                    loMachineipParam = null;
                }

                laBranchcode?.Clear();
                laExchcode?.Clear();
                laSegcode?.Clear(); 
                laLDate?.Clear();
                laRDate?.Clear();
                laAmount?.Clear();
                lanContractflag?.Clear();
                laQty?.Clear();
                laRate?.Clear();
                laSrno?.Clear();
                laScripcode?.Clear();
                laDpid?.Clear();
                laBlsavingsbranchcode?.Clear();
                laBlsavingsaccountnumber?.Clear();
                laContractnumber?.Clear();
                laBsecashsegment?.Clear();
                laNsecashsegment?.Clear();
                laBldpclientid?.Clear();
                laCltdpno?.Clear();
                laTurnoverTaxableamount?.Clear();
                lanFiller?.Clear();

                laBranchcode = null;
                laExchcode = null;
                laSegcode = null;
                laLDate = null;
                laRDate = null;
                laAmount = null;
                lanContractflag = null;
                laQty = null;
                laRate = null;
                laSrno = null;
                laScripcode = null;
                laDpid = null;
                laBlsavingsbranchcode = null;
                laBlsavingsaccountnumber = null;
                laContractnumber = null;
                laBsecashsegment = null;
                laNsecashsegment = null;
                laBldpclientid = null;
                laCltdpno = null;
                laTurnoverTaxableamount = null;
                lanFiller = null;

                // The commit is reached only after the insert and the list cleanup succeed. Any
                // exception before this point leads to the rollback in the catch block.
                loTran.Commit();
                loCmd?.Dispose();
                loCmd = null;
                loTran?.Dispose();
                loTran = null;
                ldt_data?.Dispose();
                ldt_data = null;
                ldt_data1?.Dispose();
                ldt_data1 = null;
                ldt_Exchangefile?.Dispose();
                ldt_Exchangefile = null;
                lcSql = null;
                // The connection is closed here and then disposed and set to null in the finally
                // block. A caller must therefore give loLdcommon a new connection before calling
                // again, because the command is created from gcConn at the start.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return "SUCCESS";
            }

            catch (Exception ex)
            {
                int lnLineNo = 0;
                // The line number is taken from the first "line N" in the stack trace and stays 0
                // when the trace carries no line information. A match always follows the text
                // "line ", so its Index is above 0 whenever IsMatch is true.
                if (Regex.IsMatch(ex.StackTrace, @"(?<=line )\d+"))
                {
                    if (Regex.Match(ex.StackTrace, @"(?<=line )\d+").Index > 0)
                    {
                        lnLineNo = Convert.ToInt32(Regex.Match(ex.StackTrace, @"(?<=line )\d+").Value);
                    }
                }

                loLdcommon.gcErrormessage = "Something went wrong" + ex.Message + Environment.NewLine + "CHECK LOGFILE FOR MORE DETAIL" + "    ||       " + MethodBase.GetCurrentMethod().Name + " : Line No : " + lnLineNo.ToString();
                // lcSql holds the last statement text built, either the contract number lookup or
                // the INSERT. The log therefore shows which statement was in use when the failure
                // occurred, next to the method name taken by reflection.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSql);
                // loTran is null when the failure came before BeginTransaction, so no rollback is
                // attempted in that case.
                loTran?.Rollback();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
                //Releasing objects.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                // This runs on every exit from the try block, including the early returns and the
                // error path. Afterwards loLdcommon has no adapter and no connection until the
                // caller sets new ones.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }

}
