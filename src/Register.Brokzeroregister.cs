/*
 * Builds and runs an Oracle query that lists receipt and payment entries for clients in the N2Y4
 * zero-brokerage scheme, and returns a DataTable or null. The one method first checks the shared
 * ldclasslibrary context: the connection must be open, the process must be 64-bit on a 64-bit OS,
 * and the zero-brokerage mode must be 1 to 4. It then builds branch and hierarchy filter fragments
 * from the context's arrays and flags. Next it assembles one of two UNION ALL queries, chosen by
 * the angle selection, and appends firm, date, type and scheme-window conditions. Finally it fills
 * a table through the context's adapter and rescales quantities row by row. Success and failure
 * are both reported through the context's error message field, and the connection and adapter are
 * disposed and cleared on every exit.
 */
using System;
using System.Data;
using System.Reflection;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;
using BLL;
using Ldcommon;
namespace commonregister
{
    public partial class Register : BllDisposable
    {
        /// <summary>
        /// tnAngleselection of 1 picks the compact ledger layout; any other value picks the wide
        /// party-level layout. tcTransactiontype narrows the result to 'R' or 'P' after trimming,
        /// and any other text keeps both. The two dates are compared with DENTRY using &gt;= and
        /// &lt;=. loLdcommon.gcConn must be non-null and open. Because the finally block disposes
        /// and nulls it, the caller has to supply a new open connection before each call.
        /// </summary>
        public DataTable getBrokzeroregister(int tnAngleselection, DateTime tdStartTransactiondate, ldclasslibrary loLdcommon, int tnZeroBrokerage, DateTime tdEndTransactiondate, string tcTransactiontype)
        {

            // Declared outside the try so the catch can pass whatever SQL text has been built so
            // far to the error log.
            string lcSqlcmd = string.Empty;

            try
            {
                // Every early return below still passes through finally, so the connection is
                // disposed and nulled even when validation fails.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Database Connection is not Open..!";
                    return null;
                }
                // Only a 32-bit process on a 64-bit OS is rejected; on a 32-bit OS this check
                // passes.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "Change the Platform target to x64 in Project->Properties->Build";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                // The switches further down depend on this check. Each of the four modes opens an
                // "in (select ..." that the later "))x" closes, so a mode outside 1 to 4 would
                // leave that parenthesis unbalanced.
                if ((tnZeroBrokerage != 1) && (tnZeroBrokerage != 2) && (tnZeroBrokerage != 3) && (tnZeroBrokerage != 4))
                {
                    loLdcommon.gcErrormessage = "Zero brokerage Current Date, Transaction date Or Account opening date Between selection not proper...!";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                // Each of the three fragments is either empty or starts with "and". lcWhere tests
                // alias a for the ledger layout, lcWheredirect tests alias a1 for the wide layout,
                // and lcWheresub tests a1 in both. All three stay empty when the branch id does
                // not start with "1" or equals "1000", and then no branch or hierarchy restriction
                // applies.
                string lcWhere = "";
                string lcWheresub = "";
                string lcWheredirect = "";

                if (loLdcommon.gcBranchid.Substring(0, 1) == "1")
                {
                    if (loLdcommon.gcBranchid != "1000")
                    {
                        // With gnSubho set, the user may see several head-office branches;
                        // otherwise the else part restricts rows to the user's own gcBranchcode.
                        if (loLdcommon.gnSubho == 1)
                        {

                            // Up to 75 branch codes, or any number of codes for an individual
                            // login, become an explicit OR list. A longer array is replaced by one
                            // condition on the row's sub-head-office flag, firm and user, which
                            // keeps the SQL the same size whatever the array length.
                            if (((loLdcommon.gaSubbranchho.Length <= 75) || (loLdcommon.gnIndividuallogin == 1)))
                            {
                                lcWhere = "and (";
                                lcWheredirect = "and (";

                                // Each entry adds "(col='x') or ". An empty next entry, or the end
                                // of the array, closes the list with "1=0)" and stops the loop, so
                                // blank trailing slots in the array are ignored.
                                for (int lnI = 0; lnI <= loLdcommon.gaSubbranchho.Length - 1; lnI++)
                                {
                                    // Worked example: for {"A","B",""} the loop appends A, sees
                                    // "B" next and continues, then appends B, sees "" next and
                                    // closes. The result is "and ((a.svchobranchcode='A') or
                                    // (a.svchobranchcode='B') or 1=0)", where the trailing 1=0
                                    // takes up the dangling "or" without matching any row.
                                    lcWhere = lcWhere + "(a.svchobranchcode=" + "'" + EscapeSqlLiteral(loLdcommon.gaSubbranchho[lnI]) + "'" + ")" + " or ";
                                    lcWheredirect = lcWheredirect + "( a1.svchobranchcode=" + "'" + EscapeSqlLiteral(loLdcommon.gaSubbranchho[lnI]) + "'" + ")" + " or ";

                                    if ((lnI + 1) <= loLdcommon.gaSubbranchho.Length - 1 && loLdcommon.gaSubbranchho[lnI + 1].Trim() != string.Empty)
                                    {
                                    }
                                    else
                                    {
                                        lcWhere += "1=0)";
                                        lcWheredirect += "1=0)";
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // The "(1=0)" tail gives this form the same parenthesised OR-chain
                                // shape as the list form. Only rows with nsubho=1 for this firm
                                // and user match.
                                lcWhere = "and ( (a.nsubho=1 and a.sfirmnumber=" + "'" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "'" + " and a.suserid=" + "'" + EscapeSqlLiteral(loLdcommon.gcUserid) + "'" + ")" + " or ";
                                lcWhere += "(1=0) ) ";
                                lcWheredirect = "and ( (a1.nsubho=1 and a1.sfirmnumber=" + "'" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "'" + " and a1.suserid=" + "'" + EscapeSqlLiteral(loLdcommon.gcUserid) + "'" + ")" + " or ";
                                lcWheredirect += "(1=0) ) ";
                            }
                            // Any one of these eight flags turns on a hierarchy filter over
                            // gaSubbranchcode, but only one column is tested. The chain below
                            // picks the first flag that is set, in the order family, sub-family,
                            // dealer, current dealer, cross dealer, team leader, introducer. When
                            // none of those is set it falls through to the relationship code.
                            if ((loLdcommon.gnFamilyfilter == 1) || (loLdcommon.gnSubFamilyfilter == 1) || (loLdcommon.gnDealerfilter == 1) || (loLdcommon.gnTeamleaderfilter == 1) || (loLdcommon.gnIntroducerfilter == 1) || (loLdcommon.gnRelationshipfilter == 1) || (loLdcommon.gnCurDealerfilter == 1) || (loLdcommon.gnCrossdealerfilter == 1))
                            {
                                int lnI = 0;
                                lcWheresub = lcWheresub + "and (";
                                for (lnI = 0; lnI <= loLdcommon.gaSubbranchcode.Length - 1; lnI++)
                                {

                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcWheresub = lcWheresub + "( a1.sfamilycode=" + "'" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnI]) + "'" + ")" + " or ";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcWheresub = lcWheresub + "( a1.ssubfamilycode=" + "'" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnI]) + "'" + ")" + " or ";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcWheresub = lcWheresub + "( a1.sdealercode=" + "'" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnI]) + "'" + ")" + " or ";
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        // This term has no parentheses; it is a single comparison,
                                        // so the surrounding ORs still group it correctly.
                                        lcWheresub = lcWheresub + "a1.curdealercode=" + "'" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnI]) + "'" + " or ";
                                    }
                                    else if (loLdcommon.gnCrossdealerfilter == 1)
                                    {
                                        // Matches clients whose dealer is the code but whose
                                        // current dealer differs. SQL gives AND higher precedence
                                        // than OR, so "(dealer='x') and cur<>'x' or ..." groups as
                                        // one term in the chain without extra parentheses.
                                        lcWheresub = lcWheresub + "( a1.sdealercode=" + "'" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnI]) + "'" + ") and a1.curdealercode<>" + "'" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnI]) + "'" + " or ";
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcWheresub = lcWheresub + "( a1.steamleadercode=" + "'" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnI]) + "'" + ")" + " or ";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcWheresub = lcWheresub + "( a1.sintroducercode=" + "'" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnI]) + "'" + ")" + " or ";
                                    }
                                    else
                                    {
                                        lcWheresub = lcWheresub + "( a1.srelcode=" + "'" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnI]) + "'" + ")" + " or ";
                                    }

                                    // Uses the same terminate rule as the branch list: "1=0)" plus
                                    // stop on an empty next code or the end of the array.
                                    if ((lnI + 1) <= loLdcommon.gaSubbranchcode.Length - 1 && loLdcommon.gaSubbranchcode[lnI + 1].Trim() != string.Empty)
                                    {
                                    }
                                    else
                                    {
                                        lcWheresub += "1=0)";
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Users who are not sub-head-office see only their own branch code, as
                            // a single closed clause with no OR chain.
                            lcWhere = "and (a.svchobranchcode=" + "'" + EscapeSqlLiteral(loLdcommon.gcBranchcode) + "'" + ")";
                            lcWheredirect = "and (a1.svchobranchcode=" + "'" + EscapeSqlLiteral(loLdcommon.gcBranchcode) + "'" + ")";
                        }
                    }
                }

                // Layout 1 is a UNION ALL of TRANSACT rows (marked 'E') and MULTIBILL rows (marked
                // 'M'). It is wrapped as derived table x so the whole union can be ordered by its
                // aliases.
                if (tnAngleselection == 1)
                {
                    lcSqlcmd += "select x.* from ";
                    // DISTINCT applies only to this first SELECT; UNION ALL keeps duplicates
                    // between the two branches.
                    lcSqlcmd += "(SELECT  distinct 'E' AS lctrnselection,A.STYPE as \"Tran_Type\" , to_char(A.dEntry,'dd/mm/yyyy') as \"Tran_Date\"  , A.NRECEIPTNO as \"Bill_No\"";
                    lcSqlcmd += ", A.SCLICODE as \"Client_Code\" , A.SCLISCRIP as \"ScripCode\" , ";
                    // If the linked account has a non-blank sactcode, Type is 'C'. If that code is
                    // null or blank, or no a1 row was joined, Type falls back to the entry's
                    // SFORACC.
                    lcSqlcmd += "decode(nvl(a1.sactcode,' '),' ',A.SFORACC,'C') as \"Type\", ";
                    lcSqlcmd += "CASE WHEN A.STYPE in ('B') THEN 'BUY'";
                    lcSqlcmd += "WHEN A.STYPE in ('S') THEN 'SELL' ";
                    lcSqlcmd += "WHEN A.STYPE in ('D','C') THEN 'DELIVERY'";
                    lcSqlcmd += "WHEN  A.stype in ('P') THEN 'PAYMENT'";
                    lcSqlcmd += "WHEN A.STYPE in ('R') THEN  'RECEIPT' END AS \"Transaction_type\" ,A.STRANS as \"BUY/SELL\"";

                    lcSqlcmd += ",NVL(A.NVALUE,0) AS \"Amount\" , NVL(A.NQUANTITY,0) AS \"QTY\"  ,NVL(A.MNARRATION,'-') AS \"NARRATION\",NVL(A.NTRNID,0) AS \"ID\" ,A.SVCHBRANCHCODE AS \"Branch_Code\" ";
                    lcSqlcmd += " , A.suserid \"User_Id\" , custmst.sclitype as \"Client_Type\",custmst.sclitype";
                    // CASE takes the first true branch, so the order decides the label. Example:
                    // an 'R' row with nappid -2 skips the two B/S tests and matches "CHQ TO ac
                    // paye". It never reaches the later "CHQ TO CLIENT" test, which also checks
                    // for nappid -2.
                    lcSqlcmd += " ,( case when a.stype='B' AND dchequedate<=dentry  and nappid>=0 and dtstarttime<dchequedate then 'LATE BILL'  ";
                    lcSqlcmd += "when a.stype='S' AND dchequedate<=dentry  and nappid>=0 and dtstarttime<dchequedate then 'LATE BILL' ";
                    lcSqlcmd += "when nappid =-2 then 'CHQ TO ac paye' ";
                    lcSqlcmd += "when nappid =-3 then 'CHQ TO Dealer' ";
                    lcSqlcmd += "when   PAYIN_CHG_FLAG='Y' then 'CHQ Later' when  ALTER_FLAG='U' AND REASONS='A' then 'BILL EDITED' ";
                    lcSqlcmd += "when  ALTER_FLAG='U' AND REASONS='N' then 'NEW CLIENB'when a.stype in('C','D') and a.nquantity<>0 then 'Delivery Pending' ";
                    lcSqlcmd += "when (A.stype in ('R','P') AND (nappid in(-3,-4) or (DCHEQUEDATE IS NULL) ))then 'CHQ TO DEALER'when (A.stype in ('R','P') AND nappid =-2 ) then'CHQ TO CLIENT' else 'REAL'end) as TranType";
                    // Joins the client's ACCOUNT rows whose creation date equals the latest
                    // creation date among its non-MAIN N2Y4 accounts. Clients with no such account
                    // still appear, with the a1 columns null.
                    lcSqlcmd += " from TRANSACT A left outer join ACCOUNT a1 on a.SCLICODE=A1.SCLICODE and a1.DCREATION=( select max(DCREATION) from ACCOUNT where SCLICODE=A.SCLICODE  and SCHEMECODE='N2Y4' and sightype!='MAIN') ";
                    // Only clients not marked deleted in CUSTMST are kept.
                    lcSqlcmd += ",CUSTMST where A.SCLICODE=CUSTMST.SCLICODE AND custmst.DDELDATE IS NULL   ";

                    // The TRANSACT branch carries only these conditions. The firm, security,
                    // branch, date, type, rate and zero-brokerage conditions appended from the
                    // security check onward land in the WHERE of the MULTIBILL branch that
                    // follows.
                    lcSqlcmd += "and A.stype in ('R','P')   ";

                    lcSqlcmd += " union all ";
                    // A UNION takes its column names from the first SELECT, so aliases here such
                    // as SCLICODE and ScripCodee surface as Client_Code and ScripCode; only
                    // position and type have to line up. The constant 0 fills the BUY/SELL
                    // position.
                    lcSqlcmd += " select 'M' AS lctrnselection,   A.stype \"Tran_Type\"  ,  to_char(A.dEntry,'dd/mm/yyyy') as \"Tran_Date\" , A.nrno as \"Bill_No\",A.sclicode as SCLICODE,'-' as ScripCodee,  ";
                    lcSqlcmd += "  decode(nvl(a1.sactcode,' '),' ',A.SFORACC,'C') as \"Type\",    ";
                    lcSqlcmd += " CASE WHEN A.STYPE in ('B') THEN 'BUY'  ";
                    lcSqlcmd += " WHEN A.STYPE in ('S') THEN 'SELL'  ";
                    lcSqlcmd += " WHEN A.STYPE in ('D','C') THEN 'DELIVERY'  ";
                    lcSqlcmd += " WHEN  A.stype in ('P') THEN 'PAYMENT'  ";
                    lcSqlcmd += " WHEN A.STYPE in ('R') THEN  'RECEIPT' END AS \"Transaction_type\" ,  ";
                    lcSqlcmd += " 0 as strans  ,NVL(A.NVALUE,0) AS \"Amount\" , NVL(A.NQUANTITY,0) AS \"QTY\",NVL(A.MNARRATION,'-') AS \"NARRATION\",  ";
                    lcSqlcmd += " A.NRNO as \"ID\" ,A.SVCHBRANCHCODE AS \"Branch_Code\" , A.suserid \"User_Id\",  ";
                    lcSqlcmd += " custmst.sclitype as \"Client_Type\",custmst.sclitype,( case   ";
                    lcSqlcmd += " when  a.stype in('C','D') and a.nquantity<>0 then 'Delivery Pending' ";
                    // For MULTIBILL rows, receipts and payments are labelled 'Manual Bill'.
                    lcSqlcmd += " when (A.stype in ('R','P') )then 'Manual Bill' else 'REAL'end) as  TranType";
                    lcSqlcmd += " from  MULTIBILL a left outer join ACCOUNT a1 on a.SCLICODE=A1.SCLICODE and a1.DCREATION=( select max(DCREATION) from ACCOUNT where SCLICODE=A.SCLICODE  and SCHEMECODE='N2Y4' and sightype!='MAIN') ";
                    lcSqlcmd += " ,CUSTMST where A.SCLICODE=CUSTMST.SCLICODE and custmst.DDELDATE is null ";

                    // With security on, only clients granted to this firm and user in usersecurity
                    // are returned.
                    if (loLdcommon.glEnablesecurity)
                    {
                        lcSqlcmd += " and A.SCLICODE in (select sclicode from usersecurity";
                        lcSqlcmd += " where sfirmnumber=" + "'" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "'";
                        lcSqlcmd += " and suserid=" + "'" + EscapeSqlLiteral(loLdcommon.gcUserid) + "'";
                        lcSqlcmd += ") ";
                    }

                    lcSqlcmd += " AND A.sfirmnumber=" + "'" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "'";
                    // Both fragments are either empty or begin with "and", so plain concatenation
                    // keeps the WHERE clause well formed.
                    lcSqlcmd += " " + lcWhere + lcWheresub;
                    // Both dates go in as quoted text in dd-MMM-yyyy form, and Oracle converts
                    // that text implicitly to compare it with DENTRY.
                    lcSqlcmd += " AND A.DENTRY >=" + "'" + tdStartTransactiondate.ToString("dd-MMM-yyyy") + "'";
                    lcSqlcmd += " and A.DENTRY <=" + "'" + tdEndTransactiondate.ToString("dd-MMM-yyyy") + "'";
                    lcSqlcmd += "and A.stype in ('R','P')   ";

                    // A trimmed "R" or "P" narrows the result to that type; any other value,
                    // including an empty string, keeps both.
                    if (tcTransactiontype.Trim() == "R")
                    {
                        lcSqlcmd += " and A.stype='R' ";
                    }
                    else if (tcTransactiontype.Trim() == "P")
                    {
                        lcSqlcmd += " and A.stype='P' ";
                    }

                    string lcZerobrokerage = "0";
                    // The rate is compared with the text '0'. A client with no linked a1 account
                    // gets nvl(...) = 0 and so still passes.
                    lcSqlcmd += " and nvl(a1.nbrokrate,0)=" + "'" + lcZerobrokerage + "'";

                    // Each mode keeps only clients listed in zerobrokerage for scheme N2Y4; the
                    // modes differ in which date must fall inside the scheme window. In modes 1 to
                    // 3, a null dtodate makes the window run up to the date being tested.
                    switch (tnZeroBrokerage)
                    {
                        // Mode 1: the window must include today.
                        case 1:
                            lcSqlcmd += " and A.SCLICODE in (select zb.sclicode from zerobrokerage zb where zb.schemecode='N2Y4' ";
                            lcSqlcmd += " and trunc(sysdate) between zb.dfromdate and nvl(zb.dtodate,trunc(sysdate)) ";
                            // zb is matched to the entry's firm only when security is on;
                            // otherwise enrolment under any firm counts.
                            if (loLdcommon.glEnablesecurity)
                            {
                                lcSqlcmd += " and zb.sfirmnumber=A.sfirmnumber ";
                            }
                            break;
                        // Mode 2: the window must include the entry's own date, so a client counts
                        // only for entries made while enrolled.
                        case 2:
                            lcSqlcmd += " and A.SCLICODE in (select zb.sclicode from zerobrokerage zb where zb.schemecode='N2Y4' ";
                            lcSqlcmd += " and trunc(A.dentry) between zb.dfromdate and nvl(zb.dtodate,trunc(A.dentry)) ";
                            if (loLdcommon.glEnablesecurity)
                            {
                                lcSqlcmd += " and zb.sfirmnumber=A.sfirmnumber ";
                            }
                            break;
                        // Mode 3: the client's earliest account creation date must fall inside the
                        // window.
                        case 3:
                            lcSqlcmd += " and A.SCLICODE in (select zb.sclicode from zerobrokerage zb where zb.schemecode='N2Y4' ";
                            lcSqlcmd += " and (select min(ac.dcreation) from ACCOUNT ac where ac.sclicode=A.SCLICODE) between zb.dfromdate and nvl(zb.dtodate,trunc(sysdate)) ";
                            if (loLdcommon.glEnablesecurity)
                            {
                                lcSqlcmd += " and zb.sfirmnumber=A.sfirmnumber ";
                            }
                            break;
                        // Mode 4: the window must start between the client's earliest account
                        // creation and the entry date; dtodate is not used.
                        case 4:
                            lcSqlcmd += " and A.SCLICODE in (select zb.sclicode from zerobrokerage zb where zb.schemecode='N2Y4' ";
                            lcSqlcmd += " and zb.dfromdate between (select min(ac.dcreation) from ACCOUNT ac where ac.sclicode=A.SCLICODE) and trunc(A.dentry) ";
                            if (loLdcommon.glEnablesecurity)
                            {
                                lcSqlcmd += " and zb.sfirmnumber=A.sfirmnumber ";
                            }
                            break;
                    }

                    // One parenthesis closes the "in (select" opened by the mode switch, and the
                    // other closes the derived table opened before the first SELECT.
                    lcSqlcmd += "))x";
                    lcSqlcmd += " order by \"Tran_Type\"";
                    lcSqlcmd += " ,\"Tran_Date\"";

                    // Secondary sort keys follow the mode: user for 1, branch for 2, client type
                    // for 3, and nothing beyond type and date for 4.
                    switch (tnZeroBrokerage)
                    {
                        case 1:
                            lcSqlcmd += " ,\"User_Id\"";
                            break;
                        case 2:
                            lcSqlcmd += " ,\"Branch_Code\"";
                            break;
                        case 3:
                            lcSqlcmd += " ,\"Client_Type\"";
                            break;
                        case 4:
                            break;
                    }
                }
                else
                {
                    lcSqlcmd += "select x.* from ";
                    // First branch: payment entries that carry a pay-in change flag, joined to the
                    // client's MAIN N2Y4 account and its bank. Optional depository, POA and
                    // order-type details are left-joined.
                    lcSqlcmd += " ( select 'E' AS lctrnselection, CUSTMST.SBRANCH \"Branch_Code\", CUSTMST.suserid \"User_Id\" ,    ";
                    lcSqlcmd += " CUSTMST.SCLICODE \"Party_Code\",CUSTMST.SCLITYPE \"Client_Type\",a.stype \"Tran_Type\", topeninglederid \"Set_Row_No\",  ";
                    lcSqlcmd += " CUSTMST.SNAME \"Party_Name\", to_char(a.DENTRY,'dd-MM-yyyy') \"Tran_Date\",a.stype \"Transaction_Type\",  ";

                    // Both this column and ChequeBounce_Amount carry the value only when
                    // PAYIN_CHG_FLAG is 'Y'; any other flag gives 0.
                    lcSqlcmd += "  (CASE WHEN PAYIN_CHG_FLAG='Y' THEN a.NVALUE ELSE 0 END) AS \"Cheque_Amount\",  ";

                    // Deliveries are tested first. SFORACC codes outside the listed sets give
                    // null.
                    lcSqlcmd += " (CASE WHEN a.stype='D' then 'DELIVERY' WHEN a.SFORACC in ('A','E') THEN 'CASH' WHEN a.SFORACC in ('L','N') THEN 'CHEQUE' WHEN a.SFORACC in ('C','x') THEN 'TRANSFER'  END) AS \"Mode_of_Pay\",  ";

                    lcSqlcmd += " 0  as \"Cheque_No\",(case when ldcleared='Y' THEN to_char(dclearingdate,'dd-mm-yyyy') ELSE   '-' end ) \"Enchashment_Date\",";

                    lcSqlcmd += " aa.BANK_NAME                        \"BankName\",   aa.BRANCH                          \"Branch\",  ";

                    // The Trans_Cr, Receipt and Trans_Dr columns split one entry by type. B, S, C
                    // and D fill the transfer-credit columns, R and P fill the receipt columns,
                    // and the columns that do not apply get 0 or '-'.
                    lcSqlcmd += " (case WHEN a.stype in ('D','C','B','S') then a.nvalue ELSE 0 end) as \"Trans_Cr_Amount\",     ";

                    lcSqlcmd += " (case when a.stype in ('D','C','B','S') then a.nquantity ELSE 0 end) as \"Trans_Cr_Qty\" ,  ";

                    lcSqlcmd += " (case when a.stype in ('R','P') then a.NVALUE else 0 end) as \"Receipt_Amount\" ,    ";

                    lcSqlcmd += " (case WHEN a.stype in ('D','C','B','S') then a.ntrnid else 0 end) as \"Trans_Cr_ID\" ,   ";

                    lcSqlcmd += " (case when a.stype in ('R','P') then a.NTRNID else 0 end) as \"Receipt_ID\" ,   ";

                    // trim(';' FROM ...) strips leading and trailing semicolons from the
                    // order-number text.
                    lcSqlcmd += " (case WHEN a.stype in ('D','C','B','S') then trim(';' FROM lcorderno) ELSE '-' end) AS \"Trans_Cr_OrderNo\" ,   ";

                    lcSqlcmd += " (case WHEN a.stype in ('R','P') then lcorderno ELSE '-' end) AS \"Receipt_OrderNo\" ,    ";

                    lcSqlcmd += " (case WHEN PAYIN_CHG_FLAG='Y' THEN a.NVALUE ELSE 0 END )  AS \"ChequeBounce_Amount\",   ";

                    lcSqlcmd += " NVL(a.MNARRATION,'-')  \"Narration\" ,    ";

                    lcSqlcmd += " bill_noa,     ";

                    lcSqlcmd += " (case when a.stype in ('R','P') THEN 0 ELSE NVL(a.NVALUE,0) END )  AS \"Trans_Dr_Amount\" ,   ";

                    // When PAYIN_CHG_FLAG is null, "<>'Y'" is not true, so such rows get 0 here
                    // and '-' in Trans_Dr_OrderNo.
                    lcSqlcmd += " (case when PAYIN_CHG_FLAG <>'Y' THEN nquantity ELSE 0 END )  AS \"Trans_Dr_Qty\",    ";

                    lcSqlcmd += " (case when PAYIN_CHG_FLAG <>'Y' THEN lcorderno ELSE '-' END )  AS \"Trans_Dr_OrderNo\",    ";

                    lcSqlcmd += " (case when a.stype in ('R','P') THEN 0 ELSE a.NTRNID END )  AS \"Trans_Dr_ID\",   ";

                    lcSqlcmd += " (CASE WHEN a.stype='D' then 'DL' WHEN a.SFORACC in ('A','E') and a.stype in ('R','P') THEN 'CSH' WHEN a.SFORACC in ('L','N') and a.stype in ('R','P') THEN 'CHQ' WHEN a.SFORACC in ('C','x') and a.stype in ('R','P')  THEN 'TRF'  END) AS \"Rec_Mode_of_Pay\",  ";

                    lcSqlcmd += " NVL(a.MNARRATION,'-')  \"Rec_Narration\",NVL(a.MNARRATION,'-')  \"Trans_Cr_Narration\",NVL(a.MNARRATION,'-')  \"Trans_Dr_Narration\", ";

                    lcSqlcmd += " 0 	\"Rec_Cheque_No\",0    	\"Rec_ChequeSettled_Date\", aa.BANK_NAME 	\"Rec_Bank_Name\",  ";

                    lcSqlcmd += " aa.BRANCH    	\"Rec_Branch_Name\",   ";

                    // R and P rows are 'REAL'. Other types are 'SECURITY' when the linked account
                    // has a non-blank activity code, and 'MONEY' otherwise.
                    lcSqlcmd += " (case when a.stype IN ('R','P') then 'REAL' else decode(nvl(a1.sactcode,' '),' ','MONEY','SECURITY')   end) as \"Trans_Type\",  ";

                    lcSqlcmd += " 0 as \"Chq_Bounce\",    ";

                    // Same rule as Trans_Type, except that rows with a pay-in change flag of 'Y'
                    // are marked 'CHQB' first.
                    lcSqlcmd += " (case when payin_chg_flag = 'Y' then 'CHQB'  else  (case when a.stype IN ('R','P') then 'REAL' else decode(nvl(a1.sactcode,' '),' ','MONEY','SECURITY')   end) end) as \"TranType\"   ";

                    lcSqlcmd += " ,ACCOUNT.SBANKCODE \"Bank_Code\"  ,custmst.mdepositoryparticulars as \"Depository_Particulars\",";

                    // The first true test wins: a gen value of 'G' gives GEN even if Pd or Mid is
                    // 'Y'. A client with no drpoa1 row gets the space-padded ONLINE label.
                    lcSqlcmd += " (CASE WHEN pd.gen='G' THEN 'GEN' WHEN pd.Pd='Y' THEN '     PD' WHEN pd.Mid='Y' THEN 'MID'  Else '     ONLINE' End) \"Order_Type\",   ";

                    // A cleared entry is CRD when its clearing date equals its entry date and PDC
                    // otherwise; uncleared entries show '-'. isselected joins three CUSTMST flags
                    // into one string.
                    lcSqlcmd += " custmst.sarn as \"ARN_No\",(case when ldcleared='Y' THEN (case when dclearingdate=dentry then 'CRD' else 'PDC' end) ELSE    '-' end ) \"MArkInner_Type\" , custmst.sphyisind || custmst.sphyisweb || custmst.sphyisapp \"isselected\"    ";

                    // Unlike the a1 left join, these inner joins to ACCOUNT and BANKMST drop
                    // clients that have no bank-linked account. The WHERE clause later keeps only
                    // the MAIN N2Y4 rows of that join.
                    lcSqlcmd += " from   transact A left outer join ACCOUNT a1 on a.SCLICODE=A1.SCLICODE and a1.DCREATION=( select max(DCREATION) from ACCOUNT where SCLICODE=A.SCLICODE  and SCHEMECODE='N2Y4' and sightype!='MAIN') join custmst on a.SCLICODE=CUSTMST.SCLICODE join ACCOUNT on CUSTMST.sclicode=ACCOUNT.sclicode join BANKMST aa on ACCOUNT.sbankcode=aa.CODE    ";

                    // The dpid_table key is e.dpid up to its last hyphen, with the hyphens
                    // removed. For 'AB-CD-123', instr finds the last hyphen at 6, substr gives
                    // 'AB-CD-', and replace gives 'ABCD'. POA status rows count only for the two
                    // listed email status codes.
                    lcSqlcmd += " left join dmatcurrentholding_pa e on custmst.sclicode=e.sclicode left join dmatbomas2 f on custmst.sclicode=f.sclicode left join parameter1 g on custmst.scsegcode=g.scsegment left join dpid_table h on replace(substr(e.dpid,1,instr(e.dpid,'-',-1)),'-')=h.dpid left join client_poa_status i on i.txml_email_status in ('CLM12','CLM22') and custmst.sclicode=i.sclicode  ";

                    // sb lists clients from the latest MID bo_confirmation batch and the latest
                    // active demat_conf batch; UNION drops duplicate (sclicode, ldpma) pairs. Any
                    // left join can repeat an entry when a client has several matching rows.
                    lcSqlcmd += " left join drpoa1 pd on pd.sclicode=custmst.sclicode left join (   select sclicode,ldpma from bo_confirmation where dentry= (select max(dentry) from bo_confirmation where post='MID' )  ";

                    lcSqlcmd += " union  select sclicode,ldpma from demat_conf where dentry=  (select max(dentry) from demat_conf where dclosing=0 and ltvalidupto>sysdate) and status='ACTIVE' )   ";

                    // The late-clearing override is joined on the same calendar day, using trunc
                    // on both sides.
                    lcSqlcmd += " sb on sb.sclicode=custmst.sclicode left join lateclg_fees_payin_details a_overrides on custmst.sclicode=a_overrides.sclicode and trunc(a.dentry) = trunc(a_overrides.dbillentryfrom) where a.stype='P'   ";
                    // Together with a.stype='P', this branch keeps non-default payments whose
                    // pay-in change flag is set.
                    lcSqlcmd += " and a.ddefault='N' and a.payin_chg_flag is not null ";

                    lcSqlcmd += " and ACCOUNT.sightype in ('MAIN') AND ACCOUNT.SCHEMECODE='N2Y4' and a.stype='P'  ";

                    lcSqlcmd += "and a.stype in ('R','P')   ";



                    // The second branch takes TRANSACT payments that have neither an
                    // afternoon-cheque flag nor a pay-in change flag; the bank columns are filled
                    // with '-'.
                    lcSqlcmd += " union all select 'E' AS lctrnselection,custmst.sbranch \"Branch_Code\", a.suserid \"User_Id\" , custmst.sclicode    \"Party_Code\",custmst.sclitype \"Client_Type\", a.stype \"Tran_Type\", 0 \"Set_Row_No\" ,   ";
                    lcSqlcmd += " custmst.sname \"Party_Name\",  to_char(a.dentry,'dd-MM-yyyy') \"Tran_Date\" , a.stype \"Transaction_Type\",   ";
                    lcSqlcmd += " (CASE WHEN PAYIN_CHG_FLAG='Y' THEN a.NVALUE ELSE 0 END) AS \"Cheque_Amount\" ,(CASE WHEN a.stype='D' THEN 'DELIVERY' WHEN a.SFORACC='A' THEN 'CASH' WHEN a.SFORACC='L' THEN 'CHEQUE' WHEN a.SFORACC='C' THEN 'TRANSFER'  END) AS \"Mode_of_Pay\",   ";
                    lcSqlcmd += " 0  as \"Cheque_No\",(case when ldcleared='Y' THEN to_char(dclearingdate,'dd-mm-yyyy') ELSE   '-' end ) \"Enchashment_Date\", '-'  \"BankName\",'-'   \"Branch\", (case WHEN a.stype in ('D','C','B','S') then a.nvalue ELSE 0 end) as \"Trans_Cr_Amount\" ,   ";

                    lcSqlcmd += " (case when a.stype in ('D','C','B','S') then a.nquantity ELSE 0 end) as \"Trans_Cr_Qty\" ,   ";

                    lcSqlcmd += " (case when a.stype in ('R','P') then a.NVALUE else 0 end) as \"Receipt_Amount\" ,    ";

                    lcSqlcmd += " (case WHEN a.stype in ('D','C','B','S') then a.ntrnid else 0 end) as \"Trans_Cr_ID\" ,   ";

                    lcSqlcmd += " (case when a.stype in ('R','P') then a.NTRNID else 0 end) as \"Receipt_ID\" ,   ";

                    lcSqlcmd += " (case WHEN a.stype in ('D','C','B','S') then trim(';' FROM lcorderno) ELSE '-' end) AS \"Trans_Cr_OrderNo\" ,   ";

                    lcSqlcmd += " (case WHEN a.stype in ('R','P') then  lcorderno ELSE '-' end) AS \"Receipt_OrderNo\" ,    ";

                    // P_9999 sits in the ChequeBounce_Amount position, and the union takes the
                    // first branch's alias. PAYIN_CHG_FLAG is null throughout this branch, so this
                    // column and Cheque_Amount are 0 for every row here.
                    lcSqlcmd += " (case WHEN PAYIN_CHG_FLAG='Y' THEN a.NVALUE ELSE 0 END )  AS \"P_9999\",  NVL(a.MNARRATION,'-')  \"Narration\"  ,   ";

                    lcSqlcmd += " bill_noa,  ";

                    lcSqlcmd += " (case when a.stype in ('R','P') THEN 0 ELSE NVL(a.NVALUE,0) END )  AS \"Trans_Dr_Amount\" ,   ";

                    lcSqlcmd += " (case when PAYIN_CHG_FLAG <>'Y' THEN nquantity ELSE 0 END )  AS \"Trans_Dr_Qty\",   ";

                    lcSqlcmd += " (case when PAYIN_CHG_FLAG <>'Y' THEN lcorderno ELSE '-' END )  AS \"Trans_Dr_OrderNo\",   ";

                    lcSqlcmd += " (case when a.stype in ('R','P') THEN 0 ELSE a.NTRNID END )  AS \"Trans_Dr_ID\",   ";

                    // Only A, L and C map to a mode here, compared with the wider code sets in the
                    // first branch; other codes give null.
                    lcSqlcmd += " (CASE WHEN a.stype='D' THEN 'DL' WHEN a.SFORACC='A' and a.stype in ('R','P') THEN 'CSH' WHEN a.SFORACC='L' and a.stype in ('R','P') THEN 'CHQ' WHEN a.SFORACC='C' and a.stype in ('R','P')THEN 'TRF'  END) AS \"Rec_Mode_of_Pay\",   ";

                    lcSqlcmd += " NVL(a.MNARRATION,'-')  \"Rec_Narration\",NVL(a.MNARRATION,'-')  \"Trans_Cr_Narration\",NVL(a.MNARRATION,'-')  \"Trans_Dr_Narration\",0  	\"Rec_Cheque_No\",0    	\"Rec_ChequeSettled_Date\",  ";
                    lcSqlcmd += " '-' 	\"Rec_Bank_Name\",   '-'    	\"Rec_Branch_Name\", (case when a.stype IN ('R','P') then 'REAL' else decode(nvl(a1.sactcode,' '),' ','MONEY','SECURITY') end) as \"Trans_Type\",";
                    lcSqlcmd += " 0 as \"Chq_Bounce\",   ";

                    lcSqlcmd += " (case when payin_chg_flag = 'Y' then 'CHQB'  else  (case when a.stype IN ('R','P') then 'REAL' else decode(nvl(a1.sactcode,' '),' ','MONEY','SECURITY') end) end) as \"TranType\"   ";

                    lcSqlcmd += ", '-' \"Bank_Code\"  ,custmst.mdepositoryparticulars as \"Depository_Particulars\",  '-'   \"Order_Type\",custmst.sarn as \"ARN_No\",";
                    lcSqlcmd += "   (case when ldcleared='Y' THEN (case when dclearingdate=dentry then 'CRD' else 'PDC' end) ELSE  '-' end ) \"MArkInner_Type\",  custmst.sphyisind || custmst.sphyisweb || custmst.sphyisapp \"isselected\"";

                    // The same a1 rule as in the first branch; here it only drives the MONEY or
                    // SECURITY choice.
                    lcSqlcmd += " from transact a left outer join ACCOUNT a1 on a.SCLICODE=A1.SCLICODE and a1.DCREATION=( select max(DCREATION) from ACCOUNT where SCLICODE=A.SCLICODE  and SCHEMECODE='N2Y4' and sightype!='MAIN') ";

                    lcSqlcmd += ",custmst where a.sclicode=custmst.sclicode and a.stype='P' AND AFTERNOON_CHEQ_FLG is  null   and a.PAYIN_CHG_FLAG is null ";

                    lcSqlcmd += "and a.stype in ('R','P')   ";

                    lcSqlcmd += " union all  ";
                    // The third branch takes the same columns from MULTIBILL, marked 'M', with the
                    // same flag conditions as the second branch.
                    lcSqlcmd += " select 'M' AS lctrnselection,  ";
                    lcSqlcmd += " custmst.sbranch \"Branch_Code\", a.suserid \"User_Id\",custmst.sclicode    \"Party_Code\",custmst.sclitype \"Client_Type\",a.stype \"Tran_Type\", 0 \"Set_Row_No\" , ";
                    lcSqlcmd += " custmst.sname \"Party_Name\",  to_char(a.DENTRY,'dd-MM-yyyy') \"Tran_Date\" ,a.stype \"Transaction_Type\",   ";
                    lcSqlcmd += " (CASE WHEN PAYIN_CHG_FLAG='Y' THEN a.NVALUE ELSE 0 END) AS \"Cheque_Amount\" ,(CASE WHEN a.stype='D' THEN 'DELIVERY' WHEN a.SFORACC='A' THEN 'CASH' WHEN a.SFORACC='L' THEN 'CHEQUE' WHEN a.SFORACC='C' THEN 'TRANSFER'  END) AS \"Mode_of_Pay\",   ";
                    lcSqlcmd += " 0  as \"Cheque_No\",(case when ldcleared='Y' THEN to_char(dclearingdate,'dd-mm-yyyy') ELSE '-' end ) \"Enchashment_Date\", '-'  \"BankName\",'-'   \"Branch\", (case WHEN a.stype in ('D','C','B','S') then a.nvalue ELSE 0 end) as \"Trans_Cr_Amount\" ,   ";

                    lcSqlcmd += " (case when a.stype in ('D','C','B','S') then a.nquantity ELSE 0 end) as \"Trans_Cr_Qty\" ,   ";

                    lcSqlcmd += " (case when a.stype in ('R','P') then a.NVALUE else 0 end) as \"Receipt_Amount\" ,    ";

                    lcSqlcmd += " (case WHEN a.stype in ('D','C','B','S') then a.ntrnid else 0 end) as \"Trans_Cr_ID\" ,   ";

                    lcSqlcmd += " (case when a.stype in ('R','P') then a.NTRNID else 0 end) as \"Receipt_ID\" ,   ";

                    lcSqlcmd += " (case WHEN a.stype in ('D','C','B','S') then trim(';' FROM lcorderno) ELSE '-' end) AS \"Trans_Cr_OrderNo\" ,   ";

                    lcSqlcmd += " (case WHEN a.stype in ('R','P') then  lcorderno ELSE '-' end) AS \"Receipt_OrderNo\" ,    ";

                    lcSqlcmd += " (case WHEN PAYIN_CHG_FLAG='Y' THEN a.NVALUE ELSE 0 END )  AS \"P_9999\",  NVL(a.MNARRATION,'-')  \"Narration\"  ,   ";

                    lcSqlcmd += " bill_noa,  ";

                    lcSqlcmd += " (case when a.stype in ('R','P') THEN 0 ELSE NVL(a.NVALUE,0) END )  AS \"Trans_Dr_Amount\" ,   ";

                    lcSqlcmd += " (case when PAYIN_CHG_FLAG <>'Y' THEN nquantity ELSE 0 END )  AS \"Trans_Dr_Qty\",   ";

                    lcSqlcmd += " (case when PAYIN_CHG_FLAG <>'Y' THEN lcorderno ELSE '-' END )  AS \"Trans_Dr_OrderNo\",   ";

                    lcSqlcmd += " (case when a.stype in ('R','P') THEN 0 ELSE a.NTRNID END )  AS \"Trans_Dr_ID\",   ";

                    lcSqlcmd += " (CASE WHEN a.stype='D' THEN 'DL' WHEN a.SFORACC='A' and a.stype in ('R','P') THEN 'CSH' WHEN a.SFORACC='L' and a.stype in ('R','P') THEN 'CHQ' WHEN a.SFORACC='C' and a.stype in ('R','P')THEN 'TRF'  END) AS \"Rec_Mode_of_Pay\",   ";

                    lcSqlcmd += " NVL(a.MNARRATION,'-')  \"Rec_Narration\",NVL(a.MNARRATION,'-')  \"Trans_Cr_Narration\",NVL(a.MNARRATION,'-')  \"Trans_Dr_Narration\",0  	\"Rec_Cheque_No\",0    	\"Rec_ChequeSettled_Date\",  ";
                    lcSqlcmd += " '-' 	\"Rec_Bank_Name\",   '-'    	\"Rec_Branch_Name\", (case when a.stype IN ('R','P') then 'REAL' else decode(nvl(a1.sactcode,' '),' ','MONEY','SECURITY')    end) as \"Trans_Type\",";
                    lcSqlcmd += " 0 as \"Chq_Bounce\",   ";

                    lcSqlcmd += " (case when payin_chg_flag = 'Y' then 'CHQB'  else  (case when a.stype IN ('R','P') then 'REAL' else decode(nvl(a1.sactcode,' '),' ','MONEY','SECURITY')    end) end) as \"TranType\"   ";

                    lcSqlcmd += ", '-' \"Bank_Code\"  ,custmst.mdepositoryparticulars as \"Depository_Particulars\",  '-'   \"Order_Type\",custmst.sarn as \"ARN_No\",";
                    lcSqlcmd += "     (case when ldcleared='Y' THEN (case when dclearingdate=dentry then 'CRD' else 'PDC' end) ELSE    '-' end ) \"MArkInner_Type\" , custmst.sphyisind || custmst.sphyisweb || custmst.sphyisapp \"isselected\"";

                    lcSqlcmd += " from multibill a left outer join ACCOUNT a1 on a.SCLICODE=A1.SCLICODE and a1.DCREATION=( select max(DCREATION) from ACCOUNT where SCLICODE=A.SCLICODE  and SCHEMECODE='N2Y4' and sightype!='MAIN') ";

                    lcSqlcmd += ",custmst where a.sclicode=custmst.sclicode and a.stype='P' AND AFTERNOON_CHEQ_FLG is  null   and a.PAYIN_CHG_FLAG is null ";

                    // The conditions from here through the mode switch attach to the WHERE of this
                    // MULTIBILL branch; the two TRANSACT branches above keep only their own
                    // conditions.
                    if (loLdcommon.glEnablesecurity)
                    {
                        lcSqlcmd += " and a.sclicode in (select sclicode from usersecurity";
                        lcSqlcmd += " where sfirmnumber=" + "'" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "'";
                        lcSqlcmd += " and suserid=" + "'" + EscapeSqlLiteral(loLdcommon.gcUserid) + "'";
                        lcSqlcmd += ") ";
                    }

                    lcSqlcmd += " AND a.sfirmnumber=" + "'" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "'";
                    // lcWheredirect tests a1.svchobranchcode, the linked non-MAIN account. With an
                    // explicit branch list, rows that have no linked account get null there and do
                    // not match.
                    lcSqlcmd += " " + lcWheredirect + lcWheresub;
                    lcSqlcmd += " and a.DENTRY >=" + "'" + tdStartTransactiondate.ToString("dd-MMM-yyyy") + "'";
                    lcSqlcmd += " and a.DENTRY <=" + "'" + tdEndTransactiondate.ToString("dd-MMM-yyyy") + "'";
                    lcSqlcmd += "and a.stype in ('R','P')   ";

                    if (tcTransactiontype.Trim() == "R")
                    {
                        lcSqlcmd += " and a.stype='R' ";
                    }
                    else if (tcTransactiontype.Trim() == "P")
                    {
                        lcSqlcmd += " and a.stype='P' ";
                    }

                    // The same four scheme-window modes as layout 1, written against alias a.
                    // Unlike layout 1, no nbrokrate condition is added in this layout.
                    switch (tnZeroBrokerage)
                    {
                        case 1:
                            lcSqlcmd += " and a.sclicode in (select zb.sclicode from zerobrokerage zb where zb.schemecode='N2Y4' ";
                            lcSqlcmd += " and trunc(sysdate) between zb.dfromdate and nvl(zb.dtodate,trunc(sysdate)) ";
                            if (loLdcommon.glEnablesecurity)
                            {
                                lcSqlcmd += " and zb.sfirmnumber=a.sfirmnumber ";
                            }
                            break;
                        case 2:
                            lcSqlcmd += " and a.sclicode in (select zb.sclicode from zerobrokerage zb where zb.schemecode='N2Y4' ";
                            lcSqlcmd += " and trunc(a.dentry) between zb.dfromdate and nvl(zb.dtodate,trunc(a.dentry)) ";
                            if (loLdcommon.glEnablesecurity)
                            {
                                lcSqlcmd += " and zb.sfirmnumber=a.sfirmnumber ";
                            }
                            break;
                        case 3:
                            lcSqlcmd += " and a.sclicode in (select zb.sclicode from zerobrokerage zb where zb.schemecode='N2Y4' ";
                            lcSqlcmd += " and (select min(ac.dcreation) from ACCOUNT ac where ac.sclicode=a.sclicode) between zb.dfromdate and nvl(zb.dtodate,trunc(sysdate)) ";
                            if (loLdcommon.glEnablesecurity)
                            {
                                lcSqlcmd += " and zb.sfirmnumber=a.sfirmnumber ";
                            }
                            break;
                        case 4:
                            lcSqlcmd += " and a.sclicode in (select zb.sclicode from zerobrokerage zb where zb.schemecode='N2Y4' ";
                            lcSqlcmd += " and zb.dfromdate between (select min(ac.dcreation) from ACCOUNT ac where ac.sclicode=a.sclicode) and trunc(a.dentry) ";
                            if (loLdcommon.glEnablesecurity)
                            {
                                lcSqlcmd += " and zb.sfirmnumber=a.sfirmnumber ";
                            }
                            break;
                    }

                    // Closes the mode's "in (select" and the derived table, as in layout 1.
                    lcSqlcmd += "))x";
                    lcSqlcmd += " order by \"Tran_Type\"";
                    lcSqlcmd += " ,\"Tran_Date\"";

                    // The same secondary sort keys per mode as layout 1.
                    switch (tnZeroBrokerage)
                    {
                        case 1:
                            lcSqlcmd += " ,\"User_Id\"";
                            break;
                        case 2:
                            lcSqlcmd += " ,\"Branch_Code\"";
                            break;
                        case 3:
                            lcSqlcmd += " ,\"Client_Type\"";
                            break;
                        case 4:
                            break;
                    }
                }

                // The adapter is stored on the shared context, and finally disposes and clears it.
                // Fill leaves an already open connection open, so the connection is closed
                // explicitly right after.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcmd, loLdcommon.gcConn);
                DataTable loDatatable = new DataTable();
                loLdcommon.moDataadapter.Fill(loDatatable);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // Walks the rows from last to first and rescales Qty only where the trimmed
                // Tran_Type is 'B'; option codes outside the listed cases leave Qty unchanged. The
                // loop reads ContractNoteSecurity_Brok_Type_Single, SegCode, Scripclose and the
                // divisor columns by name, so any query feeding it has to supply them.
                for (int i = loDatatable.Rows.Count - 1; i >= 0; i--)
                {

                    if (Convert.ToString(loDatatable.Rows[i]["Tran_Type"]).Trim() == "B")
                    {
                        string lcBrokoption = Convert.ToString(loDatatable.Rows[i]["ContractNoteSecurity_Brok_Type_Single"]).Trim();
                        switch (lcBrokoption)
                        {
                            case "E":
                            case "X":
                            case "CX":
                                // These codes hand the conversion to the context's
                                // Qtytounitconversion, passing quantity, segment, scrip, brokerage
                                // charge and option code.
                                loDatatable.Rows[i]["Qty"] = loLdcommon.Qtytounitconversion(Convert.ToDouble(loDatatable.Rows[i]["Qty"]), Convert.ToString(loDatatable.Rows[i]["SegCode"]).Trim(), Convert.ToString(loDatatable.Rows[i]["ScripCode"]).Trim(), Convert.ToDouble(loDatatable.Rows[i]["B_BROK_CHG"]), Convert.ToString(loDatatable.Rows[i]["ContractNoteSecurity_Brok_Type_Single"]));
                                break;
                            case "M":
                            case "CG":
                            case "CS":
                                // Example: Qty 10, Scripclose 50, COMMDIVISOR 100 and COMMCHANGER
                                // 1 give 10*50/(100*1) = 5. A zero divisor gives infinity or NaN
                                // in double arithmetic rather than an exception.
                                loDatatable.Rows[i]["Qty"] = Convert.ToDouble(loDatatable.Rows[i]["Qty"]) * Convert.ToDouble(loDatatable.Rows[i]["Scripclose"]) / (Convert.ToDouble(loDatatable.Rows[i]["COMMDIVISOR"]) * Convert.ToDouble(loDatatable.Rows[i]["COMMCHANGER"]));
                                break;
                            case "U":
                            case "CT":
                                // Extends the M formula with CHGNELLIST over CHGDIVLIST. With the
                                // numbers above plus 2 and 4, it gives 10*50*2/(100*1*4) = 2.5.
                                loDatatable.Rows[i]["Qty"] = Convert.ToDouble(loDatatable.Rows[i]["Qty"]) * Convert.ToDouble(loDatatable.Rows[i]["Scripclose"]) * Convert.ToDouble(loDatatable.Rows[i]["CHGNELLIST"]) / (Convert.ToDouble(loDatatable.Rows[i]["COMMDIVISOR"]) * Convert.ToDouble(loDatatable.Rows[i]["COMMCHANGER"]) * Convert.ToDouble(loDatatable.Rows[i]["CHGDIVLIST"]));
                                break;
                        }
                    }
                }

                // On success the message holds the row count, so callers read gcErrormessage in
                // both outcomes and treat a null return as failure.
                loLdcommon.gcErrormessage = "Transaction records Count is : " + loDatatable.Rows.Count;
                // Once this is cleared, a failure from here on reaches the log with null SQL text.
                lcSqlcmd = null;
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                return loDatatable;
            }
            catch (Exception ex)
            {
                string lcStrTrace = string.Empty;

                // Finds the first "at " in the stack trace. Only a match past index 0 is used:
                // text is kept from six characters after the match, so a match at index 3 keeps
                // text from index 9. A match at index 0, or no match, leaves the trace part empty.
                var match = Regex.Match(ex.StackTrace, "at ");

                if (Regex.IsMatch(ex.StackTrace, "at "))
                {
                    if (match.Index > 0)
                    {
                        lcStrTrace = ex.StackTrace.Substring(match.Index + 6);
                    }

                }
                // The message puts the exception text, this method's name and the trimmed trace on
                // separate lines.
                loLdcommon.gcErrormessage = "Error is:" + ex.Message + Environment.NewLine + "Method name is:" + MethodBase.GetCurrentMethod().Name + Environment.NewLine + lcStrTrace;

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The log receives the stack trace, the composed message, the firm, the user id
                // joined directly to the login IP, and the SQL built so far.
                loLdcommon.WriteToErrorLog("Select", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlcmd);

                // A null return tells the caller to read gcErrormessage for the reason.
                return null;
            }
            finally
            {
                // Runs on every exit, including the validation returns, and leaves the context
                // with both the adapter and the connection references null.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
