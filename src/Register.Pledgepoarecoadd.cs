/*
 * Loads an XML instruction file into a DataTable, keeps the rows that carry a nonzero amount, and
 * splits them into two groups by the value of one column. Each group is written to Oracle with its
 * own array-bound SQL statement, and both groups run inside one transaction. The method first
 * checks that the shared connection is open, that the process bitness matches the OS, that the
 * setup-parameter lookup succeeded and that the file exists; any failed check sets gcErrormessage
 * and returns false. Rows are buffered in parallel lists and flushed in batches of 100000, with a
 * final flush for the remainder before the commit. On any exception the error text is built, the
 * transaction is rolled back and the error is logged; the finally block then disposes the shared
 * connection and data adapter on loLdcommon.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;

namespace commonregister
{
   public partial class Register:BLL.BllDisposable
    {
       /// <summary>
       /// Returns true only after the transaction commits, and false on every check failure or
       /// exception, with the reason left in loLdcommon.gcErrormessage. The caller must pass a
       /// loLdcommon whose gcConn is already open. Because the finally block disposes gcConn and
       /// sets it to null, loLdcommon needs a new connection before it can do any further database
       /// work.
       /// </summary>
       public bool Pledgepoarecoadd(Ldcommon.ldclasslibrary loLdcommon,string tcInstructionxmlfile,DateTime tdTransactiondate)
       {
           string lcsqlcmd = string.Empty;
           // One command object is reused for every batch of both groups, and its text, array bind
           // count and parameter list are reset before each execution.
           OracleCommand cmd = loLdcommon.gcConn.CreateCommand();
           // Stays null until the transaction begins, so an exception thrown before that point
           // reaches the catch with nothing to roll back.
           OracleTransaction tran=null;
           try
           {
               // The method never opens the connection itself and requires the caller to have done
               // so.
               if (loLdcommon.gcConn.State != ConnectionState.Open)
               {
                   loLdcommon.gcErrormessage = Reference.LookupString(1);
                   return false;
               }

               // A 32-bit process on a 64-bit OS is refused before any database work.
               if (System.Environment.Is64BitOperatingSystem && !System.Environment.Is64BitProcess)
               {
                   loLdcommon.gcErrormessage = Reference.LookupString(205);
                   if (loLdcommon.gcConn.State == ConnectionState.Open)
                   {
                       loLdcommon.gcConn.Close();
                   }
                   return false;
               }


               // The call reports its outcome through gcErrormessage rather than through the
               // returned table, so success is judged by the first two characters of that message.
               // On any other prefix the method returns false and keeps the message that call set.
               DataTable dtparameters = loLdcommon.getsetupparameters(1, 1);
               if (loLdcommon.gcErrormessage.Substring(0, 2) != Reference.LookupString(464596))
               {
                   if (loLdcommon.gcConn.State == ConnectionState.Open)
                   {
                       loLdcommon.gcConn.Close();
                   }
                   
                    return false;
                }



               // A missing file is rejected before the transaction begins, so the early return
               // needs no rollback.
               if (System.IO.File.Exists(tcInstructionxmlfile) == false)
               {
                   loLdcommon.gcErrormessage = Reference.LookupString(464601);
                   if (loLdcommon.gcConn.State == ConnectionState.Open)
                   {
                       loLdcommon.gcConn.Close();
                   }
                   return false;
               }


               DataTable dtinstructions = new DataTable();
               // ReadXml infers the columns from the file. Every column is later read by name, so
               // a row set without an expected column throws and lands in the catch.
               dtinstructions.ReadXml(tcInstructionxmlfile);

               // Eight parallel lists hold the first group. Index k in each list comes from the
               // same source row, so all eight are added to and cleared together. This keeps every
               // array-bound parameter at the same length as ArrayBindCount.
               List<string> polist = new List<string>();
               List<string> valuedatelist = new List<string>();
               List<string> transactiondatelist = new List<string>();
               List<string> unittypelist = new List<string>();
               List<string> typelist = new List<string>();
               List<string> hteidlist = new List<string>();
               List<double> quantitybalancelist = new List<double>();
               List<double> rateforeignlist = new List<double>();

               // The same eight lists, kept for every qualifying row whose classifying column does
               // not match the first group's value.
               List<string> polistinter = new List<string>();
               List<string> valuedatelistinter = new List<string>();
               List<string> transactiondatelistinter = new List<string>();
               List<string> unittypelistinter = new List<string>();
               List<string> typelistinter = new List<string>();
               List<string> hteidlistinter = new List<string>();
               List<double> quantitybalancelistinter = new List<double>();
               List<double> rateforeignlistinter = new List<double>();

               // The transaction starts only after all checks pass. Every batch, including
               // mid-loop flushes, runs under it, so an exception in a later batch rolls back rows
               // inserted by earlier batches as well.
               tran = loLdcommon.gcConn.BeginTransaction();
               cmd.Transaction = tran;

               
               // The eight parameters are created once and reused for both groups and every batch.
               // With BindByName set, their looked-up names must match the bind names in the SQL
               // text. Quantity and rate bind as Decimal, while the lists hold double values.
               OracleParameter oValuedate = new OracleParameter(Reference.LookupString(375665), OracleDbType.Varchar2);
               OracleParameter oPocode = new OracleParameter(Reference.LookupString(375690), OracleDbType.Varchar2);
               OracleParameter oTransactiondate = new OracleParameter(Reference.LookupString(375717), OracleDbType.Varchar2);
               OracleParameter oUnittype = new OracleParameter(Reference.LookupString(464680), OracleDbType.Varchar2);

               OracleParameter oType = new OracleParameter(Reference.LookupString(464705), OracleDbType.Varchar2);
               OracleParameter oQuantitybalance = new OracleParameter(Reference.LookupString(464726), OracleDbType.Decimal);
               OracleParameter oRateforeign = new OracleParameter(Reference.LookupString(464753), OracleDbType.Decimal);
               OracleParameter oHteid = new OracleParameter(Reference.LookupString(464784), OracleDbType.Varchar2);

               

               for (int i = 0; i <= dtinstructions.Rows.Count - 1; i++)
               {

                   // A row is kept when either of two numeric columns is nonzero, and rows where
                   // both are zero are skipped. A value that cannot be converted to double throws
                   // into the catch.
                   if (Convert .ToDouble(dtinstructions.Rows[i][Reference.LookupString(464817)]) != 0.0 || Convert.ToDouble(dtinstructions.Rows[i][Reference.LookupString(464844)]) != 0.0)
                   {

                       // Rows whose classifying column equals the looked-up value go to the first
                       // group. Every other kept row goes to the second group.
                       if (Convert.ToString(dtinstructions.Rows[i][Reference.LookupString(464867)]) == Reference.LookupString(43085))
                       {
                           polist.Add(Convert.ToString(dtinstructions.Rows[i][Reference.LookupString(43118)]));
                           valuedatelist.Add(Convert.ToString(dtinstructions.Rows[i][Reference.LookupString(375538)]));
                           transactiondatelist.Add(Convert.ToString(dtinstructions.Rows[i][Reference.LookupString(375559)]));

                           unittypelist.Add(Convert.ToString(dtinstructions.Rows[i][Reference.LookupString(464900)]));
                           typelist.Add(Convert.ToString(dtinstructions.Rows[i][Reference.LookupString(464915)]));




                           hteidlist.Add(Convert.ToString(dtinstructions.Rows[i][Reference.LookupString(464926)]));
                           // Only quantity and rate are converted to numbers. The dates and codes
                           // stay as strings and are bound as Varchar2, so any conversion they
                           // need must happen in the SQL.
                           quantitybalancelist.Add(Convert.ToDouble(dtinstructions.Rows[i][Reference.LookupString(464955)]));
                           rateforeignlist.Add(Convert.ToDouble(dtinstructions.Rows[i][Reference.LookupString(464978)]));
                       }
                       else
                       {
                           polistinter.Add(Convert.ToString(dtinstructions.Rows[i][Reference.LookupString(43118)]));
                           valuedatelistinter.Add(Convert.ToString(dtinstructions.Rows[i][Reference.LookupString(375538)]));
                           transactiondatelistinter.Add(Convert.ToString(dtinstructions.Rows[i][Reference.LookupString(375559)]));

                           unittypelistinter.Add(Convert.ToString(dtinstructions.Rows[i][Reference.LookupString(464900)]));
                           typelistinter.Add(Convert.ToString(dtinstructions.Rows[i][Reference.LookupString(464915)]));




                           hteidlistinter.Add(Convert.ToString(dtinstructions.Rows[i][Reference.LookupString(464926)]));
                           quantitybalancelistinter.Add(Convert.ToDouble(dtinstructions.Rows[i][Reference.LookupString(464955)]));
                           rateforeignlistinter.Add(Convert.ToDouble(dtinstructions.Rows[i][Reference.LookupString(464978)]));
                       }





                   }
                   // This check runs after every row, including skipped ones. Rows are added one
                   // at a time and the lists are cleared at each flush, so the count always
                   // reaches exactly 100000 rather than passing it. Example: 250000 qualifying
                   // first-group rows give two flushes of 100000 inside the loop and one flush of
                   // 50000 after it.
                   if (polist.Count == 100000)
                   {
                       // The SQL is assembled from looked-up fragments. The firm number and the
                       // transaction date, formatted with a looked-up pattern, are concatenated
                       // into the text, while each row's values go through bind parameters. The
                       // first group's statement starts from fragment 465005 and shares many later
                       // fragments with the second group's statement.
                       lcsqlcmd = Reference.LookupString(465005);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(465070) + loLdcommon.gcFirmnumber + Reference.LookupString(465113);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(465150) + tdTransactiondate.ToString(Reference.LookupString(6761)) + Reference.LookupString(465209);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(465284);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(465385);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(465482);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(465575);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(465672);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(465761);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(465870);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(465971);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(466082);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(466131);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(466315);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(466481);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(466707);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(466746);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(466767);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(466862);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(466955);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(467002);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(467025);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(467251);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(467407);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(467428);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(467684);

                       cmd.CommandType = CommandType.Text;
                       cmd.CommandText = lcsqlcmd;
                       cmd.BindByName = true;
                       // With ArrayBindCount set, ODP.NET runs the statement once per array
                       // element. Each parameter's Value must therefore be an array of exactly
                       // this length.
                       cmd.ArrayBindCount = polist.Count();
                       // The parameter collection is cleared before the same eight objects are
                       // added again, so each batch holds each of them once.
                       cmd.Parameters.Clear();

                       // ToArray builds new arrays, so clearing the lists after execution leaves
                       // these bound values unchanged until the next batch reassigns them.
                       oHteid.Value = hteidlist.ToArray();
                       oPocode.Value = polist.ToArray();
                       oType.Value = typelist.ToArray();
                       oUnittype.Value = unittypelist.ToArray();
                       

                       oValuedate.Value = valuedatelist.ToArray();
                       oQuantitybalance.Value = quantitybalancelist.ToArray();
                       oRateforeign.Value = rateforeignlist.ToArray();
                       oTransactiondate.Value = transactiondatelist.ToArray();


                       cmd.Parameters.Add(oPocode);
                       cmd.Parameters.Add(oHteid);
                       cmd.Parameters.Add(oValuedate);
                       cmd.Parameters.Add(oType);
                       cmd.Parameters.Add(oUnittype);
                       cmd.Parameters.Add(oTransactiondate);
                       
                       cmd.Parameters.Add(oQuantitybalance);
                       cmd.Parameters.Add(oRateforeign);

                       cmd.ExecuteNonQuery();


                       // Clearing all eight lists together resets the batch count to zero, and the
                       // next flush happens only after another 100000 rows.
                       polist?.Clear();
                       hteidlist?.Clear();
                       valuedatelist?.Clear();
                       typelist?.Clear();

                       quantitybalancelist?.Clear();
                       rateforeignlist?.Clear();
                       transactiondatelist?.Clear();
                       unittypelist?.Clear();
                   }


                   // Second-group flush with the same batching rule. It uses its own statement,
                   // which starts from fragment 467820 and includes several fragments that differ
                   // from the first group's statement.
                   if (polistinter.Count == 100000)
                   {
                       lcsqlcmd = Reference.LookupString(467820);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(465070) + loLdcommon.gcFirmnumber + Reference.LookupString(465113);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(465150) + tdTransactiondate.ToString(Reference.LookupString(6761)) + Reference.LookupString(465209);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(465284);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(465385);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(465482);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(465575);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(465672);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(465761);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(465870);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(465971);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(467909);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(467958);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(468254);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(468580);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(466707);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(466746);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(468697);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(468792);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(466955);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(468885);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(468914);
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(469330);
                       // The mid-loop second-group statement ends with fragment 469359, while the
                       // after-loop second-group statement ends with 469711.
                       lcsqlcmd = lcsqlcmd + Reference.LookupString(469359);

                       cmd.CommandType = CommandType.Text;
                       cmd.CommandText = lcsqlcmd;
                       cmd.BindByName = true;
                       // The count comes from the second group's lists, because these are the
                       // arrays bound below.
                       cmd.ArrayBindCount = polistinter.Count();
                       cmd.Parameters.Clear();

                       oHteid.Value = hteidlistinter.ToArray();
                       oPocode.Value = polistinter.ToArray();
                       oType.Value = typelistinter.ToArray();
                       oUnittype.Value = unittypelistinter.ToArray();


                       oValuedate.Value = valuedatelistinter.ToArray();
                       oQuantitybalance.Value = quantitybalancelistinter.ToArray();
                       oRateforeign.Value = rateforeignlistinter.ToArray();
                       oTransactiondate.Value = transactiondatelistinter.ToArray();


                       cmd.Parameters.Add(oPocode);
                       cmd.Parameters.Add(oHteid);
                       cmd.Parameters.Add(oValuedate);
                       cmd.Parameters.Add(oType);
                       cmd.Parameters.Add(oUnittype);
                       cmd.Parameters.Add(oTransactiondate);

                       cmd.Parameters.Add(oQuantitybalance);
                       cmd.Parameters.Add(oRateforeign);

                        cmd.ExecuteNonQuery();


                       polistinter?.Clear();
                       hteidlistinter?.Clear();
                       valuedatelistinter?.Clear();
                       typelistinter?.Clear();

                       quantitybalancelistinter?.Clear();
                       rateforeignlistinter?.Clear();
                       transactiondatelistinter?.Clear();
                       unittypelistinter?.Clear();

                   }

               }




               // Flushes the first group's remaining rows after the loop. It is skipped when
               // nothing is left. Example: exactly 200000 qualifying rows are all written by the
               // two mid-loop flushes, so this block does not run.
               if (polist.Count > 0)
               {
                   lcsqlcmd = Reference.LookupString(465005);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(465070) + loLdcommon.gcFirmnumber + Reference.LookupString(465113);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(465150) + tdTransactiondate.ToString(Reference.LookupString(6761)) + Reference.LookupString(465209);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(465284);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(465385);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(465482);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(465575);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(465672);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(465761);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(465870);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(465971);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(466082);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(466131);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(466315);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(466481);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(466707);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(466746);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(466767);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(466862);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(466955);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(467002);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(467025);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(467251);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(467407);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(467428);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(467684);

                   cmd.CommandType = CommandType.Text;
                   cmd.CommandText = lcsqlcmd;
                   cmd.BindByName = true;
                   // The remaining count is between 1 and 99999 here, because a count of 100000
                   // would already have been flushed inside the loop.
                   cmd.ArrayBindCount = polist.Count();
                   cmd.Parameters.Clear();

                   oHteid.Value = hteidlist.ToArray();
                   oPocode.Value = polist.ToArray();
                   oType.Value = typelist.ToArray();
                   oUnittype.Value = unittypelist.ToArray();


                   oValuedate.Value = valuedatelist.ToArray();
                   oQuantitybalance.Value = quantitybalancelist.ToArray();
                   oRateforeign.Value = rateforeignlist.ToArray();
                   oTransactiondate.Value = transactiondatelist.ToArray();


                   cmd.Parameters.Add(oPocode);
                   cmd.Parameters.Add(oHteid);
                   cmd.Parameters.Add(oValuedate);
                   cmd.Parameters.Add(oType);
                   cmd.Parameters.Add(oUnittype);
                   cmd.Parameters.Add(oTransactiondate);

                   cmd.Parameters.Add(oQuantitybalance);
                   cmd.Parameters.Add(oRateforeign);

                   cmd.ExecuteNonQuery();
               }


               // Flushes the second group's remaining rows after the loop, on the same conditions
               // as the first group.
               if (polistinter.Count > 0)
               {
                   lcsqlcmd = Reference.LookupString(467820);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(465070) + loLdcommon.gcFirmnumber + Reference.LookupString(465113);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(465150) + tdTransactiondate.ToString(Reference.LookupString(6761)) + Reference.LookupString(465209);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(465284);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(465385);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(465482);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(465575);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(465672);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(465761);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(465870);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(465971);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(467909);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(467958);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(468254);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(468580);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(466707);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(466746);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(468697);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(468792);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(466955);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(468885);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(468914);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(469330);
                   lcsqlcmd = lcsqlcmd + Reference.LookupString(469711);

                   cmd.CommandType = CommandType.Text;
                   cmd.CommandText = lcsqlcmd;
                   cmd.BindByName = true;
                   // The count again comes from the second group's lists, so the bind arrays below
                   // match it.
                   cmd.ArrayBindCount = polistinter.Count();
                   cmd.Parameters.Clear();

                   oHteid.Value = hteidlistinter.ToArray();
                   oPocode.Value = polistinter.ToArray();
                   oType.Value = typelistinter.ToArray();
                   oUnittype.Value = unittypelistinter.ToArray();


                   oValuedate.Value = valuedatelistinter.ToArray();
                   oQuantitybalance.Value = quantitybalancelistinter.ToArray();
                   oRateforeign.Value = rateforeignlistinter.ToArray();
                   oTransactiondate.Value = transactiondatelistinter.ToArray();


                   cmd.Parameters.Add(oPocode);
                   cmd.Parameters.Add(oHteid);
                   cmd.Parameters.Add(oValuedate);
                   cmd.Parameters.Add(oType);
                   cmd.Parameters.Add(oUnittype);
                   cmd.Parameters.Add(oTransactiondate);

                   cmd.Parameters.Add(oQuantitybalance);
                   cmd.Parameters.Add(oRateforeign);

                   cmd.ExecuteNonQuery();



               }


               // The commit is reached only after every batch of both groups succeeds. A file with
               // no qualifying rows commits an empty transaction and still returns true.
               tran.Commit();


               // Closes the connection after the commit. The finally block disposes it in any
               // case.
               if (loLdcommon.gcConn.State == ConnectionState.Open)
               {
                   loLdcommon.gcConn.Close();
               }

               // The cleanup from here down runs only on the success path. The early returns and
               // the catch release none of these objects except the connection and adapter handled
               // in finally.
               tran?.Dispose();tran = null;

               cmd.Parameters.Clear();
               cmd?.Dispose(); cmd = null;

               dtinstructions?.Rows?.Clear();
               dtinstructions?.Dispose();dtinstructions = null;

               dtparameters?.Dispose();dtparameters = null;

               lcsqlcmd = null;

               // Each of the eight shared parameter objects is disposed once, after the last batch
               // that uses them.
               oPocode?.Dispose();
               oHteid?.Dispose();
               oValuedate?.Dispose();
               oType?.Dispose(); 
               oUnittype?.Dispose();
               oQuantitybalance?.Dispose();
               oRateforeign?.Dispose();
               oTransactiondate?.Dispose();

               oHteid = null;
               oPocode = null;
               oType = null;
               oUnittype = null;
               oValuedate = null;
               oQuantitybalance = null;
               oRateforeign = null;
               oTransactiondate = null;

               // The first group's lists are emptied and their references dropped before
               // returning.
               polist?.Clear();
               valuedatelist?.Clear();
               transactiondatelist?.Clear();
               unittypelist?.Clear();
               typelist?.Clear();
               hteidlist?.Clear();
               quantitybalancelist?.Clear();
               rateforeignlist?.Clear();

               polist = null; valuedatelist = null; transactiondatelist = null; unittypelist = null; typelist = null; hteidlist = null; quantitybalancelist = null;
               rateforeignlist = null;
               

               // The second group's lists are released the same way.
               polistinter?.Clear();
               valuedatelistinter?.Clear();
               transactiondatelistinter?.Clear();
               unittypelistinter?.Clear();
               typelistinter?.Clear();
               hteidlistinter?.Clear();
               quantitybalancelistinter?.Clear();
               rateforeignlistinter?.Clear();

               polistinter = null; valuedatelistinter = null; transactiondatelistinter = null; unittypelistinter = null; typelistinter = null; hteidlistinter = null; quantitybalancelistinter = null;
               rateforeignlistinter = null;
               return true;

           }
           catch (Exception ex)
           {
               // The line number stays 0 unless the stack trace matches the looked-up pattern
               // after its first character.
               int lnError = 0;


               // When the pattern matches at a position past 0, the text that starts six
               // characters after the first occurrence of a second looked-up marker is parsed as
               // the line number. Example: a marker at index 120 means parsing starts at index 126
               // and runs to the end of the trace.
               if (Regex.IsMatch(ex.StackTrace, Reference.LookupString(36676)) == true)
               {
                   if (Regex.Match(ex.StackTrace, Reference.LookupString(36676)).Index > 0)
                   {
                       lnError = Convert.ToInt32(ex.StackTrace.Substring(ex.StackTrace.IndexOf(Reference.LookupString(43735), 0) + 6));
                   }
               }


               // The error text combines a looked-up prefix, the exception message, this method's
               // name and the parsed line number. It replaces whatever gcErrormessage held before.
               loLdcommon.gcErrormessage = Reference.LookupString(36687) + ex.Message + Environment.NewLine + Reference.LookupString(36734) + System.Reflection.MethodBase.GetCurrentMethod().Name + Reference.LookupString(43748) + lnError;

               // Rolls back only when a transaction was started and still has a connection. A
               // failure before BeginTransaction leaves tran null, so this step is skipped.
               if (tran?.Connection != null)
               {
                   tran.Rollback();
               }

               if (loLdcommon.gcConn.State == ConnectionState.Open)
               {
                   loLdcommon.gcConn.Close();
               }
               // The logged SQL is the last statement text built. It is still empty if the failure
               // happened before any batch was assembled.
               loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcsqlcmd);
               return false;
           }
           finally
           {
               // The finally block runs after the early returns, the success path and the catch
               // alike. It disposes the shared data adapter and connection and sets both to null,
               // so loLdcommon holds no usable connection after this method.
               loLdcommon.moDataadapter?.Dispose();
               loLdcommon.moDataadapter = null;
               loLdcommon.gcConn.Dispose();
               loLdcommon.gcConn = null;
           }

       }

    }
}
