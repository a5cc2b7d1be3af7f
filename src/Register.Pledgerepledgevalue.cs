/*
 * Builds and runs an Oracle query that returns pledge rows keyed by credit trcode, with quantity,
 * rate, value and opening quantity over a date range, plus zero-valued rows taken from a
 * closing-balance table. Connection, firm, branch, user and filter settings are read from the
 * ldclasslibrary object, and status or error text is written back to its gcErrormessage. Branch,
 * client and scrip filters are built first as SQL fragments whose bind parameters go on one
 * OracleCommand. tnAngleselection then picks one of two query bodies, and a shared exclusion
 * clause and tail are appended before a DataTable is filled. The finally block disposes and nulls
 * the connection on every exit, so each call needs a freshly opened connection.
 */
using System;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;

namespace commonregister
{
    public partial class Register : BLL.BllDisposable
    {
        //#33272 start........
        public DataTable getPledgerepledgevalue(int tnAngleselection,DateTime tdStartdate, DateTime tdEnddate ,ldclasslibrary loLdcommon,DateTime tdMarketdate,int tnAddmethod,bool tlMobile,string tcClientcode,string tcScripcode, DateTime tdVardate)
        {
            // Declared outside the try so the catch can hand whatever SQL text has been built so
            // far to the error log.
            string sqlcommand = string.Empty;
            try
            {
                // The caller must open gcConn before calling. On this early return the finally
                // block still runs, so the connection is disposed and set to null here too.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Connection Failed";
                    return null;
                }
               // Only a 64-bit operating system running a 32-bit process is refused. In that case
               // the connection is closed, null is returned, and finally disposes the connection.
               if (System.Environment.Is64BitOperatingSystem == true)
                {
                    if (System.Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "பல்வேறு நிதியியல் சேவைகள் version  uninstall செய்து x64 version install செய்யவும்.";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        return null;
                    }

                }
                // One command carries every bind parameter. BindByName makes placeholders match
                // parameters by name instead of position, so the many :pfirmnumber references all
                // bind to the single parameter added below.
                OracleCommand loCommand = new OracleCommand();
                loCommand.BindByName = true;
                loCommand.Parameters.Add(new OracleParameter("pfirmnumber", loLdcommon.gcFirmnumber));

                // Both fragments stay empty unless the branch rules below set them. Empty
                // fragments add no branch restriction to the query.
                string lcRptbranchhosearch = "";
                string lcRptbranchsearch = "";

                // Only branch ids that start with "S" and are not "SHO" get a restriction. An
                // empty gcBranchid makes Substring throw, and the catch then returns null.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "S")
                {
                    if (loLdcommon.gcBranchid != "SHO")
                    {
                        // When gnSubho is 1 the restriction uses a list of head-office codes.
                        // Otherwise it uses the single gcBranchcode in the else part below.
                        if (loLdcommon.gnSubho == 1)
                        {
                            var lnCounter = 1;
                            // Lists of up to 75 entries, or any individual login, become one
                            // placeholder per code. Longer lists switch to the user-id condition
                            // instead.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                lcRptbranchhosearch = " and (";
                                // Each code becomes one psubhoN placeholder, joined by OR. A blank
                                // next entry, or the last one, closes the group and ends the list,
                                // so codes after a blank are ignored.
                                for (lnCounter = 0; lnCounter <= loLdcommon.gaSubbranchho.Length - 1; lnCounter++)
                                {
                                    // Example: gaSubbranchho {"A","B",""} gives " and (
                                    // b.chobranchcode = :psubho0 OR b.chobranchcode = :psubho1)".
                                    // Only psubho0 and psubho1 are bound, because the blank third
                                    // entry stops the loop.
                                    lcRptbranchhosearch = lcRptbranchhosearch + " b.chobranchcode = :psubho" + lnCounter;
                                    loCommand.Parameters.Add(new OracleParameter("psubho" + lnCounter, loLdcommon.gaSubbranchho[lnCounter]));
                                    // Look ahead only while a next element exists, so the index
                                    // never runs past the array. The final element closes the
                                    // group instead.
                                    if (lnCounter + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[lnCounter + 1].Trim() != string.Empty)
                                            lcRptbranchhosearch += " OR";
                                        else
                                        {
                                            lcRptbranchhosearch += ")";
                                            break;
                                        }
                                    }
                                    else lcRptbranchhosearch += ")";
                                }

                                // The secondary filter is built only inside the up-to-75 path. It
                                // is built only when one of these eight flags is 1. If several
                                // flags are set, the first match in the if-chain below decides the
                                // column.
                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 ||
                                    loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1
                                    || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
                                {
                                    lcRptbranchsearch += " and (";
                                    for (lnCounter = 0; lnCounter <= loLdcommon.gaSubbranchcode.Length - 1; lnCounter++)
                                    {
                                        // Same pattern as the head-office loop, but the psubbrN
                                        // placeholders bind to gaSubbranchcode. The cross-dealer
                                        // case names one placeholder twice, and it is bound once
                                        // by name.
                                        string lcSubbrparam = ":psubbr" + lnCounter;
                                        if (loLdcommon.gnFamilyfilter == 1)
                                            lcRptbranchsearch = lcRptbranchsearch + " b.familybranchcode = " + lcSubbrparam;
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                            lcRptbranchsearch = lcRptbranchsearch + " b.subfamilybranchcode= " + lcSubbrparam;
                                        else if (loLdcommon.gnDealerfilter == 1)
                                            lcRptbranchsearch = lcRptbranchsearch + " b.branchcode = " + lcSubbrparam;
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                            lcRptbranchsearch = lcRptbranchsearch + " b.curbranchcode = " + lcSubbrparam;
                                        else if (loLdcommon.gnCrossdealerfilter == 1)
                                            lcRptbranchsearch = lcRptbranchsearch + " b.branchcode = " + lcSubbrparam + " or b.curbranchcode =" + lcSubbrparam;
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                            lcRptbranchsearch = lcRptbranchsearch + " b.teambranchcode = " + lcSubbrparam;
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                            lcRptbranchsearch = lcRptbranchsearch + " d.introducerbranchcode = " + lcSubbrparam;
                                        else
                                            lcRptbranchsearch = lcRptbranchsearch + " b.relationbranchcode = " + lcSubbrparam;
                                        // This loop also stops at the first blank entry and closes
                                        // the group there, so later codes are never bound.
                                        loCommand.Parameters.Add(new OracleParameter("psubbr" + lnCounter, loLdcommon.gaSubbranchcode[lnCounter]));
                                        if (lnCounter + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[lnCounter + 1].Trim() != string.Empty)
                                                lcRptbranchsearch += " OR";
                                            else
                                            {
                                                lcRptbranchsearch += ")";
                                                break;
                                            }
                                        }
                                        else lcRptbranchsearch += ")";
                                    }
                                }
                            }
                            else
                            {
                                // This branch uses k and a aliases, so every query part that
                                // appends lcRptbranchhosearch must join vhabranch as k.
                                lcRptbranchhosearch = " and(";
                                lcRptbranchhosearch = lcRptbranchhosearch + " k.firmnumber = :pfirmnumber and  a.userid = :puserid";
                                // Binds the logged-in user id for the a.userid condition in the
                                // fragment.
                                loCommand.Parameters.Add(new OracleParameter("puserid", loLdcommon.gcUserid));
                                lcRptbranchhosearch += ") ";
                            }
                        }
                        else
                        {
                            // Single-branch case: rows are limited to the head-office branch code
                            // held in gcBranchcode.
                            lcRptbranchhosearch = " and b.chobranchcode = :pbranchcode";
                            loCommand.Parameters.Add(new OracleParameter("pbranchcode", loLdcommon.gcBranchcode));
                        }
                    }
                }

                string lcClientcodefilter = String.Empty;
                string lcScripcodefilter = String.Empty;

                // The filter uses instr, so tcClientcode can hold several codes in one string. For
                // example, "'0001','0002'" becomes "0001,0002" once quotes are removed, and a row
                // with credittrcode 0002 matches because instr is above zero.
                if (!string.IsNullOrEmpty(tcClientcode))
                {
                    // The fragment is written against a.credittrcode. Each subquery then rewrites
                    // it to the column its own aliases expose.
                    lcClientcodefilter = @"and instr(:pclientcode,  a.credittrcode)>0 ";
                    loCommand.Parameters.Add(new OracleParameter("pclientcode", tcClientcode.Replace("'", "")));
                }

                if (!string.IsNullOrEmpty(tcScripcode))
                {
                    // Same instr matching as the client filter, with its own pscripcode parameter.
                    // Single quotes are stripped here as well.
                    lcScripcodefilter = @"and instr( :pscripcode,  a.credittrcode)>0 ";
                    loCommand.Parameters.Add(new OracleParameter("pscripcode", tcScripcode.Replace("'", "")));
                }

               
                // Value 1 filters transactions by the packet-trail document date (d1) and counts
                // only movements whose movementtype is 'R'. Any other value filters by the
                // slip-analysis date (d) and sums movements of all movement types.
                if (tnAngleselection == 1)
                {
                    // pledgerate is -value1/valueqty. value1 is -sum(amount), so the rate equals
                    // sum(amount)/sum(qty); for example, qty 100 and amount 5000 give 50. The
                    // decode returns 0 when valueqty is 0 to avoid dividing by zero. PLEDGEPERCENT
                    // uses the identical expression.
                    sqlcommand += @"select a1.pledgeclienttrcode, a1.pledgeclientfirstname ,
      decode(a1.pledgeclientlegalflag,1,to_char(a.value1),('Etd Of '|| a1.pledgeclientfirstname)) pledgename,
       a.valueqty pledgeqty,decode(a.valueqty,0,0,nvl(-a.value1/a.valueqty,0)) pledgerate,
       decode(a.valueqty,0,0,nvl(-a.value1/a.valueqty,0)) PLEDGEPERCENT,
       a.mtmamount pledgevalue,a.startqty fdqty
        from 
        ( select * from ";

                    // First union leg: per-code totals of quantity and amount from transactions.
                    // Its startqty and mtmrate are fixed at 0 inside, so this leg adds nothing to
                    // the opening quantity.
                    sqlcommand += "(select  a.credittrcode,  sum(a.qty) valueqty, -sum(a.amount) value1,sum(a.startqty) startqty, "
                          + "sum(a.qty * a.mtmrate) mtmamount   from (select  a.credittrcode, a.qty, a.amount,0 startqty ,0 pamount,0 mtmrate from "
                      + "vyasriptranfo a " + @"  
                     left join vhaindspanalysis3 db on db.slipnumber = a.documentnumber
                     left join vhatrsegment d on d.seriesrefno = db.seriesrefno
                     left  join vyaspotredeemdet db1 on db1.documentnumber = a.documentnumber and db1.tradecode = a.tradecode  
                     left join vhaindspanalysis3 b on b.scripcode = a.credittrcode
                     and b.packetnumber = a.packetnumber and b.lotnumber = a.lotnumber
                     join vyasscripmast c on c.trcode = a.credittrcode
                     left join vhapackettrail a1 on
                  a1.packetnumber = nvl(a.packetnumber,  0)
             left join vhatrsegment d1 on d1.seriesrefno = a1.seriesrefno
";
                    // vhabranch is joined as k so that the user-id restriction, which names k,
                    // resolves in this leg. The firm number is checked both in the join and in the
                    // where clause.
                    sqlcommand = sqlcommand + @" join vhabranch k on k.branchcode = a.branchcode and k.firmnumber = :pfirmnumber";
                    sqlcommand += @"
        where ";
                    sqlcommand = sqlcommand + @" a.firmnumber = :pfirmnumber";
                    // Dates are formatted with the invariant culture, so the text is always a
                    // two-digit day, English month abbreviation and four-digit year, whatever the
                    // machine's locale.
                    sqlcommand = sqlcommand + @" and d1.documentdate between '" + tdStartdate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "'";
                    sqlcommand = sqlcommand + @" and '" + tdEnddate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "'";
                    // The branch fragments are applied only in this transaction leg. The opening
                    // and movement legs are limited by firm number alone.
                    sqlcommand = sqlcommand + @"  " + lcRptbranchhosearch + lcRptbranchsearch;
                    // c.trcode equals a.credittrcode through the scrip-master join, so the
                    // rewritten filters test the same code through alias c.
                    sqlcommand = sqlcommand + @" " + lcClientcodefilter.Replace("a.credittrcode", "c.trcode") + @" " + lcScripcodefilter.Replace("a.credittrcode", "c.trcode") + @" ";
                    // Second union leg: opening quantities only, with valueqty, value1 and
                    // mtmamount fixed at 0. It is grouped again by credittrcode, so a code can
                    // appear once from each leg.
                    sqlcommand += @")
               a group by a.credittrcode
        union all
         (select credittrcode,
       0 valueqty,
       0 value1,nvl(sum(a.startqty),0) startqty,0 mtmamount  from (select credittrcode,sum(a.qty) startqty, 0 fdqty from vyaspotopenning a
        join vyasscripmast d on d.trcode = a.credittrcode
        ";
                    sqlcommand = sqlcommand + @" join vhabranch k on k.branchcode = a.branchcode and k.firmnumber = :pfirmnumber";
                    sqlcommand += @"
        where ";
                    sqlcommand = sqlcommand + @" a.firmnumber = :pfirmnumber";
                    sqlcommand = sqlcommand + @" and a.documentdate between '" + tdStartdate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "'";
                    sqlcommand = sqlcommand + @" and '" + tdEnddate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "'";
                    sqlcommand = sqlcommand + @"    ";
                    // In this leg alias d is the scrip master, so the filters are rewritten to
                    // d.trcode.
                    sqlcommand = sqlcommand + @" " + lcClientcodefilter.Replace("a.credittrcode", "d.trcode") + @" " + lcScripcodefilter.Replace("a.credittrcode", "d.trcode") + @" ";
                    // The inner union joins opening rows (transtype 'R') with pledge-movement
                    // rows. Movement rows carry startqty 0, so the outer sum counts only opening
                    // quantities.
                    sqlcommand += @"
and a.transtype = 'R'  
           group by a.credittrcode
        union all
        select a.credittrcode,0 startqty, (nvl(a.qty,0)) fdqty from vyaspotpledgemovement a
                    join vyasscripmast d on d.trcode = a.credittrcode
left
          join vhatrsegment db4 on db4.seriesrefno = a.seriesrefno
left join vhapackettrail db3 on
                  db3.packetnumber = nvl(a.packetnumber,  0) 
";
                    sqlcommand = sqlcommand + @" join vhabranch k on k.branchcode = a.branchcode and k.firmnumber = :pfirmnumber";
                    sqlcommand = sqlcommand + @"
        where 
              a.firmnumber = :pfirmnumber";
                    sqlcommand = sqlcommand + @" and db4.documentdate between '" + tdStartdate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "'";
                    sqlcommand = sqlcommand + @" and '" + tdEnddate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "'";
                    sqlcommand = sqlcommand + @"   ";
                    // vyaspotpledgemovement is aliased a and has credittrcode itself, so the
                    // filters are used unchanged.
                    sqlcommand = sqlcommand + @" " + lcClientcodefilter + @" " + lcScripcodefilter + @" ";
                    sqlcommand += @"
and a.transtype = 'R' and a.movementtype = 'R' group by a.credittrcode,a.qty) a
     group by credittrcode
)";
                    // Closes the union and wraps it with a left join to the scrip master. The
                    // combined rows become alias a for the outer select.
                    sqlcommand += @"
    ) a1
                     left join vyasscripmast c
    on c.trcode = a1.credittrcode) a";
                    // A left join, so codes with no pledge-client master row still come back, with
                    // null names and flag.
                    sqlcommand += @" left join vhapledgeclientmast a1 on a1.pledgeclienttrcode = a.credittrcode ";

                    sqlcommand += @"left join vhablmast d on d.trcode = a.credittrcode  ";
                }
                else
                {
                    sqlcommand += @"select a1.pledgeclienttrcode, a1.pledgeclientfirstname,
       decode(a1.pledgeclientlegalflag,1,to_char(a.value1), ('Etd Of ' ||a1.pledgeclientfirstname)) pledgename,
       a.valueqty pledgeqty,decode(a.valueqty,0,0,nvl(-a.value1/a.valueqty,0)) pledgerate,
       decode(a.valueqty,0,0,nvl(-a.value1/a.valueqty,0)) PLEDGEPERCENT,
       a.mtmamount pledgevalue, a.startqty fdqty
        from 
        ( select * from ";

                    sqlcommand += "(select  a.credittrcode,  sum(a.qty) valueqty, -sum(a.amount) value1,sum(a.startqty) startqty, "
                          + "sum(a.qty * a.mtmrate) mtmamount   from (select  a.credittrcode, a.qty, a.amount,0 startqty ,0 pamount,0 mtmrate   from "
                      + "vyasriptranfo a " + @"  
                     left join vhaindspanalysis3 db on db.slipnumber = a.documentnumber
                     left join vhatrsegment d on d.seriesrefno = db.seriesrefno
                     left  join vyaspotredeemdet db1 on db1.documentnumber = a.documentnumber and db1.tradecode = a.tradecode  
                     left join vhaindspanalysis3 b on b.scripcode = a.credittrcode
                     and b.packetnumber = a.packetnumber and b.lotnumber = a.lotnumber
                     join vyasscripmast c on c.trcode = a.credittrcode
";
                    // Else-branch transaction leg. It matches the first branch except that the
                    // date filter uses d, the segment reached through the slip analysis.
                    sqlcommand = sqlcommand + @" join vhabranch k on k.branchcode = a.branchcode and k.firmnumber = :pfirmnumber";
                    sqlcommand += @"
        where ";
                    sqlcommand = sqlcommand + @" a.firmnumber = :pfirmnumber";
                    sqlcommand = sqlcommand + @" and d.documentdate between '" + tdStartdate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "'";
                    sqlcommand = sqlcommand + @" and '" + tdEnddate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "'";
                    sqlcommand = sqlcommand + @"  " + lcRptbranchhosearch + lcRptbranchsearch;
                    sqlcommand = sqlcommand + @" " + lcClientcodefilter.Replace("a.credittrcode", "c.trcode") + @" " + lcScripcodefilter.Replace("a.credittrcode", "c.trcode") + @" ";
                    sqlcommand += @")
               a group by a.credittrcode
        union all
         (select credittrcode,
       0 valueqty,
       0        value1,sum(a.startqty) startqty,0 mtmamount   from (select credittrcode,sum(a.qty) startqty, 0 fdqty from vyaspotopenning a
        join vyasscripmast d on d.trcode = a.credittrcode
        left join vyaspotredeemdet db2 on db2.documentnumber = a.documentnumber and db2.tradecode = a.tradecode 
";
                    sqlcommand = sqlcommand + @" join vhabranch k on k.branchcode = a.branchcode and k.firmnumber = :pfirmnumber";
                    sqlcommand += @"
        where ";
                    sqlcommand = sqlcommand + @" a.firmnumber = :pfirmnumber";
                    sqlcommand = sqlcommand + @" and a.documentdate between '" + tdStartdate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "'";
                    sqlcommand = sqlcommand + @" and '" + tdEnddate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "'";
                    sqlcommand = sqlcommand + @"    ";
                    sqlcommand = sqlcommand + @" " + lcClientcodefilter.Replace("a.credittrcode", "d.trcode") + @" " + lcScripcodefilter.Replace("a.credittrcode", "d.trcode") + @" ";
                    sqlcommand += @"
and a.transtype = 'R'   
           group by a.credittrcode
        union all
        select a.credittrcode,0 startqty, sum(case when a.transtype = 'R' and a.MOVEMENTTYPE = 'R' 
            THEN nvl(a.qty,0)ELSE nvl(a.QTY,0) end) fdqty from vyaspotpledgemovement a
                    join vyasscripmast d on d.trcode = a.credittrcode
                         left
          join vhatrsegment db4 on db4.seriesrefno = a.seriesrefno
left join vhapackettrail db3 on
                  db3.packetnumber = nvl(a.packetnumber,  0) 
";
                    sqlcommand = sqlcommand + @" join vhabranch k on k.branchcode = a.branchcode and k.firmnumber = :pfirmnumber";
                    sqlcommand = sqlcommand + @"
        where 
              a.firmnumber = :pfirmnumber";
                    sqlcommand = sqlcommand + @" and db4.documentdate between '" + tdStartdate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "'";
                    sqlcommand = sqlcommand + @" and '" + tdEnddate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "'";
                    sqlcommand = sqlcommand + @"   ";
                    sqlcommand = sqlcommand + @" " + lcClientcodefilter + @" " + lcScripcodefilter + @" ";
                    sqlcommand += @"
and a.transtype = 'R' group by a.credittrcode,a.qty) a
     group by credittrcode
)";
                    sqlcommand += @"
    ) a1
                     left join vyasscripmast c
    on c.trcode = a1.credittrcode) a";
                    // Same joins as the first branch for client name, legal flag and the vhablmast
                    // lookup.
                    sqlcommand += @" left join vhapledgeclientmast a1 on a1.pledgeclienttrcode = a.credittrcode ";

                    sqlcommand += @"left join vhablmast d on d.trcode = a.credittrcode  ";

                }

                // Shared by both branches: codes listed as brokerage credits, or in the log for
                // tdMarketdate, are dropped from the main rows.
                sqlcommand += @"where a.credittrcode not in ( select blcredittrcode from vyasblbrokerage where  BLTYPE ='S'
       and ((trancode <'0' and (CREDITTRCODE <> '0029999' or CREDITTRCODE is null))";
                sqlcommand = sqlcommand + @"
       and firmnumber = :pfirmnumber";
                sqlcommand += @"
       and blloanpandlvalue not between -0.1 and 0.1
       and creditclientcode is not null
       and (debittrcode > '0')
       and blbrokeragetype <> 'TV')
       UNION
       SELECT blcredittrcode FROM vyasbllogfile b JOIN vhabrachslip_log c ON  c.glaccountcode  = b.clientcode JOIN
       vhatrsegment d on d.seriesrefno = c.seriesrefno
       where blType = 'S'
          AND trancode <= '0'";
                sqlcommand = sqlcommand + @"
          and b.firmnumber = :pfirmnumber";
                // Fixed client codes are excluded from the log part of the exclusion list.
                sqlcommand += @"
       and clientcode NOT in ('0046081','0046473','0022678','0018922','0046917') and blloanpandlvalue not between -.1 and .1";
                sqlcommand = sqlcommand + @"
          and c.firmnumber = :pfirmnumber";
                sqlcommand += @"
       and (DEBITTRCODE = '0029999' OR DEBITTRCODE = '0030002' OR DEBITTRCODE = '0029994' )";
                sqlcommand = sqlcommand + @"
          and d.firmnumber = :pfirmnumber";
                // Only log rows whose closing date equals tdMarketdate take part in the exclusion.
                sqlcommand = sqlcommand + @"
       and closingdate = '" + tdMarketdate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "'";
                // The union all adds codes from the closing-balance table with empty names and
                // zero figures, so those codes are listed even without pledge activity. Its eight
                // columns line up with the main select.
                sqlcommand += @"
       )
       union all
    select a.pledgeclienttrcode,'',''
        ,0 pledgeqty,0 pledgerate,0 pledgepercent,0 pledgevalue,0 fdqty
        from vyasblconclosingbalancence a";
                sqlcommand = sqlcommand + @"
        where a.firmnumber = :pfirmnumber";
                // Trade codes are kept only when tdVardate falls between their begin and end
                // dates.
                sqlcommand += @"
        and a.tradecode in (select tradecode from vyastranfo";
                sqlcommand = sqlcommand + @" where '" + tdVardate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "'";
                sqlcommand += @" between begindate and enddate)";
                // The latest documentdate is taken over the whole closing-balance table, not per
                // firm.
                sqlcommand += @"
        and a.documentdate = (select max(documentdate) documentdate from vyasblconclosingbalancence) ";

                loCommand.CommandText = sqlcommand;
                loCommand.Connection = loLdcommon.gcConn;
                // The adapter is stored on loLdcommon so the finally block can dispose it
                // whichever way the method exits.
                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                DataTable loPledgetable = new DataTable();
                loLdcommon.moDataadapter.Fill(loPledgetable);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                sqlcommand = null;

                // On success gcErrormessage holds the row count, so callers read this field for
                // status as well as for errors.
                loLdcommon.gcErrormessage = "Number of rows : " + loPledgetable.Rows.Count.ToString();
                return loPledgetable;
            }

            catch (Exception loErr)
            {
                string strStackTrace = string.Empty;
                // Keeps only the stack-trace text after the first "---" marker. If the marker is
                // missing, or sits at index 0, the line part stays empty.
                if (Regex.IsMatch(loErr.StackTrace, "---"))
                {
                    if (Regex.Match(loErr.StackTrace, "---").Index > 0)
                    {
                        // Index + 6 skips the three dashes and the three characters after them.
                        strStackTrace = loErr.StackTrace.Substring(Regex.Match(loErr.StackTrace, "---").Index + 6);
                    }
                }
                // The method name is read by reflection and added to the message.
                loLdcommon.gcErrormessage = "Error description  : " + loErr.Message
                    + System.Environment.NewLine + " at function : " + MethodBase.GetCurrentMethod().Name + " line no : " + strStackTrace;

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                // The partial or complete SQL is logged with the error. The user id and login IP
                // address are joined into one argument.
                loLdcommon.WriteToErrorLog("Pledge Debit", loErr.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, sqlcommand);
                // Callers get null on any failure and should read gcErrormessage for the reason.
                return null;
            }
            finally
            {
                // Runs after every return, including the two early ones. Both the adapter and the
                // connection are disposed and nulled on the shared object, so neither can be
                // reused afterwards.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }

        }
        //#33272 end........
    }
}
