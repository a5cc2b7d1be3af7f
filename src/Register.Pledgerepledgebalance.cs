/*
 * Runs one Oracle report query that lists a firm's pledge balances alongside each customer's
 * summed holding value, and returns the rows as a DataTable. getPledgerepledgebalance first
 * requires the shared connection on the passed ldclasslibrary to be open and the process to be
 * 64-bit. It then builds combination-code and customer SQL fragments from that object's branch and
 * filter settings and picks one of five near-identical queries by the selection number. It fills
 * the table through an adapter stored on the same object. Status or error text goes into
 * gcErrormessage, and the connection and adapter are disposed and cleared before the method
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using Ldcommon;
using BLL;

namespace commonregister
{
    public partial class Register : BLL.BllDisposable
    {
        /// <summary>
        /// Returns null on any failure, with the reason in gcErrormessage; on success it returns
        /// the filled table, which may have no rows. tnAngleselection picks the query, and only 1,
        /// 2, 202, 203 and 205 have one; any other value leaves lcSql empty. loLdcommon must arrive
        /// with gcConn already opened and its branch, filter and sub-branch fields set.
        /// </summary>
        public DataTable getPledgerepledgebalance(int tnAngleselection, DateTime tdEnddate, Ldcommon.ldclasslibrary loLdcommon)
        {
            string lcSql = string.Empty;
            try
            {
                // Check if the connection is available and the process runs as 64 bit
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {

                    // An unopened connection ends the call here, but the finally block still runs
                    // and disposes gcConn.
                    loLdcommon.gcErrormessage = "Database Connection Creation Failed - 1";


                    return null;
                }
                // The bitness test applies only on a 64-bit operating system; on a 32-bit system a
                // 32-bit process carries on.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "Perform the action in the 64 bit Servers";

                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }

                        return null;
                    }
                }


                // Both filters start empty. Branch ids that don't start with "6", and "600"
                // itself, leave them empty, so the holding subquery is then limited only by date.
                string lcBranchfilter = "";
                string lcCustomerfilter = "";
                //Need SubBranch Filter if not empty
                if (loLdcommon.gcBranchid.Substring(0, 1) == "6")
                 {
                    // The enclosing test reads only the first character, so an empty gcBranchid
                    // makes Substring throw and the call ends in the catch block with null.
                    if (loLdcommon.gcBranchid != "600")
                    {


                        // With gnSubho set, the restriction comes from the sub-branch arrays or,
                        // for long lists, from a lookup by firm and user. Otherwise it is a single
                        // equality on gcBranchcode.
                        if (loLdcommon.gnSubho == 1)
                        {
                            int i = 1;
                            // Lists of up to 75 sub-branch codes, or lists of any length under an
                            // individual login, are written inline as literals. Longer lists use
                            // the L3COMRM subquery in the else branch. The customer filter is
                            // built only on this inline path.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                // Example trace: gaSubbranchho of {"A","B"," ","C"}. At i=0 the
                                // loop adds 'A' and a comma because "B" is not blank. At i=1 it
                                // adds 'B' and breaks on the blank, so the list ends as IN
                                // ('A','B') and "C" is dropped.
                                lcBranchfilter = " AND VW_CUSTOMERHOLDING.C_COMBCODE IN (\r\n";
                                for (i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                                {
                                    // Only the following entry is tested for blankness, so the
                                    // first entry is always written, even when it is blank itself.
                                    lcBranchfilter = lcBranchfilter + "'" + EscapeSqlLiteral(loLdcommon.gaSubbranchho[i]) + "'";
                                    // A blank entry ends the list. The loop stops there, so any
                                    // entries after the first blank one are ignored, and the
                                    // closing text is appended after the loop.
                                    if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty)
                                        {
                                            lcBranchfilter = lcBranchfilter + ",";
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }
                                lcBranchfilter = lcBranchfilter + "\r\n)";

                                // The customer filter is built only when at least one of these
                                // eight flags equals 1. The chain below then uses the first set
                                // flag in its own order, which differs from the order listed here.
                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 ||
                                    loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
                                {
                                    // lcCustomerfilter is emitted after lcBranchfilter inside the holding
                                    // subquery. It therefore narrows the summed holding value, and
                                    // through the inner join it narrows the pledge rows too.
                                    lcCustomerfilter = lcCustomerfilter + " AND VW_CUSTOMERHOLDING.C_CUSTCODE IN (\r\n";
                                    // The loop walks gaSubbranchcode, not gaSubbranchho, so the
                                    // two arrays may differ in length. The 75-entry limit above is
                                    // checked only on gaSubbranchho.
                                    for (i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                    {

                                        // Precedence inside the loop is family, sub-family,
                                        // dealer, current dealer, cross dealer, team leader, then
                                        // introducer. The flags are re-tested on every pass but
                                        // never change, so every code in the list gets the same
                                        // kind of SELECT.
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcCustomerfilter = lcCustomerfilter + "\r\n SELECT C_CUSTCODE AS C_CUSTCODE FROM VWFAMILYMEMBERSSELECTION \r\n" +
                                                " WHERE TRIM(C_FAMILYGROUPCODE) = '" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + "'  \r\n";
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            // Family and sub-family compare trimmed columns, while
                                            // dealer, team leader and introducer compare the
                                            // column as stored.
                                            lcCustomerfilter = lcCustomerfilter + "\r\n SELECT C_CUSTCODE AS C_CUSTCODE FROM VWFAMILYMEMBERSUBGROUPSELECTION \r\n" +
                                                " WHERE TRIM(C_MEMCODE) = '" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + "'  \r\n";
                                        }

                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcCustomerfilter = lcCustomerfilter + "\r\n SELECT C_CUSTCODE AS C_CUSTCODE FROM VWDEALERMEMBERSELECTION \r\n" +
                                               " WHERE C_DEALERCODE = '" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + "'\r\n";
                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            // Current dealer matches only the trimmed C_DEALER
                                            // column. The cross-dealer branch below also accepts
                                            // customers whose trimmed C_CROSSDEALER equals the
                                            // code.
                                            lcCustomerfilter = lcCustomerfilter + "\r\n SELECT C_CUSTCODE AS C_CUSTCODE FROM L3CUSTRMAND \r\n" +
                                                " WHERE TRIM(C_DEALER) = '" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + "'\r\n";
                                        }
                                        else if (loLdcommon.gnCrossdealerfilter == 1)
                                        {
                                            lcCustomerfilter = lcCustomerfilter + "\r\n SELECT C_CUSTCODE AS C_CUSTCODE FROM L3CUSTRMAND \r\n" +
                                                " WHERE TRIM(C_DEALER) = '" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + "' OR TRIM(C_CROSSDEALER) = '" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + "'  \r\n";
                                        }

                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcCustomerfilter = lcCustomerfilter + "\r\n SELECT C_CUSTCODE AS C_CUSTCODE FROM VWTEAMMEMBERSELECTION \r\n" +
                                               " WHERE C_TEAMLEADERCODE = '" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + "'\r\n";
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcCustomerfilter = lcCustomerfilter + "\r\n SELECT C_CUSTCODE AS C_CUSTCODE FROM VWINTRODUCERMEMBERSELECTION \r\n" +
                                                 " WHERE C_INTRODUCERCODE = '" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + "'\r\n";
                                        }
                                        else
                                        {
                                            // Reached only when gnRelationshipfilter is the one
                                            // flag set, because the condition above needs some
                                            // flag and each other flag has its own branch. The
                                            // code is then compared with the customer code itself.
                                            lcCustomerfilter = lcCustomerfilter + "\r\n SELECT C_CUSTCODE AS C_CUSTCODE FROM L3CUSTRMAND \r\n" +
                                                " WHERE TRIM(C_CUSTCODE) = '" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + "'\r\n";
                                        }
                                        // Each non-blank next code adds a UNION ALL between the
                                        // SELECTs, and the first blank code stops the loop, as a
                                        // blank entry ends the sub-branch list. The IN list is
                                        // closed after the loop.
                                        if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                            {
                                                // UNION ALL keeps duplicate customer codes, which
                                                // makes no difference inside an IN list. Example:
                                                // codes {"X","Y"} under the dealer flag give two
                                                // SELECTs from VWDEALERMEMBERSELECTION joined by one
                                                // UNION ALL.
                                                lcCustomerfilter = lcCustomerfilter + "\r\n UNION ALL";
                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    lcCustomerfilter = lcCustomerfilter + "\r\n)";
                                }
                            }
                            else
                            {
                                // With more than 75 sub-branches and no individual login, the
                                // allowed combination codes are read from the L3COMRM rows for the
                                // firm number and user id. No customer filter is added on this
                                // path.
                                lcBranchfilter = "\r\n AND VW_CUSTOMERHOLDING.C_COMBCODE IN \r\n";
                                lcBranchfilter = lcBranchfilter + "(SELECT DISTINCT C_COMBCODE FROM L3COMRM WHERE C_BRANCHCODE = '" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "' \r\n" +
                                    "AND C_USERID = '" + EscapeSqlLiteral(loLdcommon.gcUserid) + "')";
                            }
                        }
                        else
                        {
                            // Without gnSubho, holdings are limited to the single combination code
                            // in gcBranchcode.
                            lcBranchfilter = " \r\n AND VW_CUSTOMERHOLDING.C_COMBCODE = '" + EscapeSqlLiteral(loLdcommon.gcBranchcode) + "'";

                        }


                    }
                 }



                // All five queries share the same joins and select list. They differ only in the
                // REMARK value, the excluded PLEDGEE statuses and, for 205, the cut-off date for
                // holdings.
                switch (tnAngleselection)
                {
                    // Case 1 keeps PLEDGE rows and excludes only PLEDGEE status 'NL'. NVL turns a
                    // null status into 'U', so rows with no status pass instead of being dropped
                    // by a comparison with NULL.
                    case 1:
                        // PLEDGEE is the same summary table joined back on customer code. Each
                        // PLEDGER row therefore appears once for every summary row of that
                        // customer that passes the PLEDGEE checks, and once again per matching
                        // L3COMRM row. Three qualifying rows for one customer give up to nine.
                        // Both C_CUSTCODE columns are selected, and the adapter gives the second
                        // one a numbered name in the DataTable.
                        lcSql = " SELECT PLEDGER.C_CUSTCODE, PLEDGER.C_CUSTTRANNO, \r\n" +
                                   "PLEDGER.C_ISIN,PLEDGER.C_SECNAME,PLEDGER.C_TYPEOFSEC,PLEDGER.C_FUNDCODE, \r\n" +
                                   "PLEDGER.C_NAME,PLEDGER.N_PLEDGEBAL,PLEDGER.C_STATUS,PLEDGER.ADDR1, \r\n" +
                                   "PLEDGER.ADDR2 AS ADDR2,PLEDGER.ADDR3 AS ADDR3,PLEDGER.ADDR4 AS ADDR4,PLEDGER.MOBILE_NO,PLEDGER.C_COMBCODE, \r\n" +
                                   "L3CUSTRMAND.C_PRODUCT_TYPE,PLEDGEE.C_CUSTCODE,MARGIN.LOBALA \r\n" +
                                   "FROM L3CUSTRMAND \r\n" +
                                   "INNER JOIN mumbai_tempdb.L3PLEDGEBALANCESUMMARY PLEDGER ON PLEDGER.C_CUSTCODE = L3CUSTRMAND.C_CUSTCODE \r\n" +
                                   "INNER JOIN mumbai_tempdb.L3PLEDGEBALANCESUMMARY PLEDGEE ON PLEDGEE.C_CUSTCODE = PLEDGER.C_CUSTCODE \r\n" +
                                   "INNER JOIN \r\n" +
                                   "(SELECT VW_CUSTOMERHOLDING.C_CUSTCODE, \r\n" +
                                   "SUM(VW_CUSTOMERHOLDINGVALUE) AS LOBALA \r\n" +
                                   "FROM VW_CUSTOMERHOLDING \r\n" +
                                   "WHERE VM_DATE <= TO_DATE('" + tdEnddate.ToString("dd/MM/yyyy") + "','DD/MM/YYYY')   \r\n" + lcBranchfilter + lcCustomerfilter +
                                   "GROUP BY VW_CUSTOMERHOLDING.C_CUSTCODE) MARGIN ON PLEDGER.C_CUSTCODE = MARGIN.C_CUSTCODE \r\n" +
                                   "INNER JOIN L3COMRM ON PLEDGER.C_COMBCODE = L3COMRM.C_COMBCODE \r\n" +
                                   "WHERE PLEDGER.C_COMBCODE = '" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "' \r\n" +
                                   "AND PLEDGER.N_PLEDGEBAL > 0 \r\n" +
                                   "AND (PLEDGER.MERDATE <= TO_DATE('" + tdEnddate.ToString("dd/MM/yyyy") + "','DD/MM/YYYY') OR PLEDGER.MERDATE IS NULL) \r\n" +
                                   "AND (PLEDGER.C_USERCHECKED = 'Y' AND PLEDGER.C_CHECKED = 'Y') \r\n" +
                                   "AND (PLEDGEE.C_USERCHECKED = 'Y' AND PLEDGEE.C_CHECKED = 'Y') \r\n " +
                                   "AND PLEDGER.REMARK =  'PLEDGE' AND NVL(PLEDGEE.C_STATUS,'U') <> 'NL' "+
                                   " AND MARGIN.LOBALA > 0 ";
                        break;
                    // Case 2 matches case 1 except that PLEDGEE status 'T' is excluded as well as
                    // 'NL'.
                    case 2:
                        // MARGIN sums holding value per customer up to the end date, after the
                        // branch and customer filters. The inner join and LOBALA > 0 drop
                        // customers with no holdings or a non-positive total. PLEDGER rows with a
                        // null MERDATE count as within the period. The end date is written as
                        // two-digit day, two-digit month and four-digit year to match the TO_DATE
                        // mask.
                        lcSql = " SELECT   PLEDGER.C_CUSTCODE, PLEDGER.C_CUSTTRANNO,  \r\n" +
                                       "PLEDGER.C_ISIN,PLEDGER.C_SECNAME,PLEDGER.C_TYPEOFSEC,PLEDGER.C_FUNDCODE,  \r\n" +
                                       "PLEDGER.C_NAME,PLEDGER.N_PLEDGEBAL,PLEDGER.C_STATUS,PLEDGER.ADDR1,  \r\n" +
                                       "PLEDGER.ADDR2 AS ADDR2,PLEDGER.ADDR3 AS ADDR3,PLEDGER.ADDR4 AS ADDR4,PLEDGER.MOBILE_NO,PLEDGER.C_COMBCODE,  \r\n" +
                                       "L3CUSTRMAND.C_PRODUCT_TYPE,PLEDGEE.C_CUSTCODE,MARGIN.LOBALA  \r\n" +
                                       "FROM L3CUSTRMAND  \r\n" +
                                       "INNER JOIN mumbai_tempdb.L3PLEDGEBALANCESUMMARY PLEDGER ON PLEDGER.C_CUSTCODE = L3CUSTRMAND.C_CUSTCODE  \r\n" +
                                       "INNER JOIN mumbai_tempdb.L3PLEDGEBALANCESUMMARY PLEDGEE ON PLEDGEE.C_CUSTCODE = PLEDGER.C_CUSTCODE  \r\n" +
                                       "INNER JOIN  \r\n" +
                                       "(SELECT VW_CUSTOMERHOLDING.C_CUSTCODE,  \r\n" +
                                       "SUM(VW_CUSTOMERHOLDINGVALUE) AS LOBALA  \r\n" +
                                       "FROM VW_CUSTOMERHOLDING  \r\n" +
                                       "WHERE VM_DATE <= TO_DATE('" + tdEnddate.ToString("dd/MM/yyyy") + "','DD/MM/YYYY')   \r\n" + lcBranchfilter + lcCustomerfilter +
                                       "GROUP BY VW_CUSTOMERHOLDING.C_CUSTCODE) MARGIN ON PLEDGER.C_CUSTCODE = MARGIN.C_CUSTCODE  \r\n" +
                                       "INNER JOIN L3COMRM ON PLEDGER.C_COMBCODE = L3COMRM.C_COMBCODE  \r\n" +
                                       "WHERE PLEDGER.C_COMBCODE = '" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "'  \r\n" +
                                       "AND PLEDGER.N_PLEDGEBAL > 0  \r\n" +
                                       "AND (PLEDGER.MERDATE <= TO_DATE('" + tdEnddate.ToString("dd/MM/yyyy") + "','DD/MM/YYYY') OR PLEDGER.MERDATE IS NULL)  \r\n" +
                                       "AND (PLEDGER.C_USERCHECKED = 'Y' AND PLEDGER.C_CHECKED = 'Y')  \r\n" +
                                       "AND (PLEDGEE.C_USERCHECKED = 'Y' AND PLEDGEE.C_CHECKED = 'Y')  \r\n " +
                                       "AND PLEDGER.REMARK =  'PLEDGE' AND NVL(PLEDGEE.C_STATUS,'U') NOT IN ('NL','T')  \r\n "+
                                       " AND MARGIN.LOBALA > 0 ";
                        break;
                    // Cases 202, 203 and 205 select rows whose REMARK is 'PLEDGOR' instead of
                    // 'PLEDGE'. Case 202 otherwise mirrors case 1 and excludes only status 'NL'.
                    case 202:
                        lcSql = "SELECT PLEDGER.C_CUSTCODE, PLEDGER.C_CUSTTRANNO, \r\n" +
                                       " PLEDGER.C_ISIN,PLEDGER.C_SECNAME,PLEDGER.C_TYPEOFSEC,PLEDGER.C_FUNDCODE,  \r\n" +
                                       " PLEDGER.C_NAME,PLEDGER.N_PLEDGEBAL,PLEDGER.C_STATUS,PLEDGER.ADDR1,  \r\n" +
                                       " PLEDGER.ADDR2 AS ADDR2,PLEDGER.ADDR3 AS ADDR3,PLEDGER.ADDR4 AS ADDR4,PLEDGER.MOBILE_NO,PLEDGER.C_COMBCODE,  \r\n" +
                                       " L3CUSTRMAND.C_PRODUCT_TYPE,PLEDGEE.C_CUSTCODE,MARGIN.LOBALA  \r\n" +
                                       " FROM L3CUSTRMAND  \r\n" +
                                       " INNER JOIN mumbai_tempdb.L3PLEDGEBALANCESUMMARY PLEDGER ON PLEDGER.C_CUSTCODE = L3CUSTRMAND.C_CUSTCODE  \r\n" +
                                       " INNER JOIN mumbai_tempdb.L3PLEDGEBALANCESUMMARY PLEDGEE ON PLEDGEE.C_CUSTCODE = PLEDGER.C_CUSTCODE  \r\n" +
                                       " INNER JOIN  \r\n" +
                                       " (SELECT VW_CUSTOMERHOLDING.C_CUSTCODE,  \r\n" +
                                       " SUM(VW_CUSTOMERHOLDINGVALUE) AS LOBALA  \r\n" +
                                       " FROM VW_CUSTOMERHOLDING  \r\n" +
                                       " WHERE VM_DATE <= TO_DATE('" + tdEnddate.ToString("dd/MM/yyyy") + "','DD/MM/YYYY')   \r\n" + lcBranchfilter + lcCustomerfilter +
                                       " GROUP BY VW_CUSTOMERHOLDING.C_CUSTCODE) MARGIN ON PLEDGER.C_CUSTCODE = MARGIN.C_CUSTCODE  \r\n" +
                                       " INNER JOIN L3COMRM ON PLEDGER.C_COMBCODE = L3COMRM.C_COMBCODE  \r\n" +
                                       " WHERE PLEDGER.C_COMBCODE = '" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "'  \r\n" +
                                       " AND PLEDGER.N_PLEDGEBAL > 0  \r\n" +
                                       " AND (PLEDGER.MERDATE <= TO_DATE('" + tdEnddate.ToString("dd/MM/yyyy") + "','DD/MM/YYYY') OR PLEDGER.MERDATE IS NULL)  \r\n" +
                                       " AND (PLEDGER.C_USERCHECKED = 'Y' AND PLEDGER.C_CHECKED = 'Y')  \r\n" +
                                       " AND (PLEDGEE.C_USERCHECKED = 'Y' AND PLEDGEE.C_CHECKED = 'Y') \r\n " +
                                       "AND PLEDGER.REMARK = 'PLEDGOR' AND NVL(PLEDGEE.C_STATUS,'U') <> 'NL' " +
                                       " AND MARGIN.LOBALA > 0 \r\n ";
                        break;
                    // Case 203 is case 202 with status 'T' also excluded, mirroring case 2.
                    case 203:
                        lcSql = "SELECT PLEDGER.C_CUSTCODE, PLEDGER.C_CUSTTRANNO,  \r\n" +
                                       " PLEDGER.C_ISIN,PLEDGER.C_SECNAME,PLEDGER.C_TYPEOFSEC,PLEDGER.C_FUNDCODE,  \r\n" +
                                       " PLEDGER.C_NAME,PLEDGER.N_PLEDGEBAL,PLEDGER.C_STATUS,PLEDGER.ADDR1,  \r\n" +
                                       " PLEDGER.ADDR2 AS ADDR2,PLEDGER.ADDR3 AS ADDR3,PLEDGER.ADDR4 AS ADDR4,PLEDGER.MOBILE_NO,PLEDGER.C_COMBCODE,  \r\n" +
                                       " L3CUSTRMAND.C_PRODUCT_TYPE,PLEDGEE.C_CUSTCODE,MARGIN.LOBALA  \r\n" +
                                       " FROM L3CUSTRMAND  \r\n" +
                                       " INNER JOIN mumbai_tempdb.L3PLEDGEBALANCESUMMARY PLEDGER ON PLEDGER.C_CUSTCODE = L3CUSTRMAND.C_CUSTCODE  \r\n" +
                                       " INNER JOIN mumbai_tempdb.L3PLEDGEBALANCESUMMARY PLEDGEE ON PLEDGEE.C_CUSTCODE = PLEDGER.C_CUSTCODE  \r\n" +
                                       " INNER JOIN  \r\n" +
                                       " (SELECT VW_CUSTOMERHOLDING.C_CUSTCODE,  \r\n" +
                                       " SUM(VW_CUSTOMERHOLDINGVALUE) AS LOBALA  \r\n" +
                                       " FROM VW_CUSTOMERHOLDING  \r\n" +
                                       " WHERE VM_DATE <= TO_DATE('" + tdEnddate.ToString("dd/MM/yyyy") + "','DD/MM/YYYY')    \r\n" + lcBranchfilter + lcCustomerfilter +
                                       " GROUP BY VW_CUSTOMERHOLDING.C_CUSTCODE) MARGIN ON PLEDGER.C_CUSTCODE = MARGIN.C_CUSTCODE  \r\n" +
                                       " INNER JOIN L3COMRM ON PLEDGER.C_COMBCODE = L3COMRM.C_COMBCODE  \r\n" +
                                       " WHERE PLEDGER.C_COMBCODE = '" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "' \r\n" +
                                       " AND PLEDGER.N_PLEDGEBAL > 0  \r\n" +
                                       " AND (PLEDGER.MERDATE <= TO_DATE('" + tdEnddate.ToString("dd/MM/yyyy") + "','DD/MM/YYYY') OR PLEDGER.MERDATE IS NULL)  \r\n" +
                                       " AND (PLEDGER.C_USERCHECKED = 'Y' AND PLEDGER.C_CHECKED = 'Y')  \r\n" +
                                       " AND (PLEDGEE.C_USERCHECKED = 'Y' AND PLEDGEE.C_CHECKED = 'Y') \r\n" +
                                       "AND PLEDGER.REMARK = 'PLEDGOR' AND NVL(PLEDGEE.C_STATUS,'U') NOT IN ('NL','T') \r\n" +
                                       "AND MARGIN.LOBALA > 0  \r\n ";
                        break;
                    // Case 205 excludes only 'NL', but its holding cut-off ignores tdEnddate.
                    // Holdings are summed up to the day after LD_DATE in the L3LIEDETAIL row with
                    // the smallest N_SRNO, while the MERDATE test still uses tdEnddate.
                    case 205:
                        // The date comparison needs the scalar subquery to yield a single row,
                        // which holds while only one L3LIEDETAIL row has the minimum N_SRNO. An
                        // empty L3LIEDETAIL makes the comparison null, so no holdings qualify and
                        // the result is empty.
                        lcSql = "SELECT PLEDGER.C_CUSTCODE, PLEDGER.C_CUSTTRANNO,  \r\n" +
                                       " PLEDGER.C_ISIN,PLEDGER.C_SECNAME,PLEDGER.C_TYPEOFSEC,PLEDGER.C_FUNDCODE,  \r\n" +
                                       " PLEDGER.C_NAME,PLEDGER.N_PLEDGEBAL,PLEDGER.C_STATUS,PLEDGER.ADDR1,  \r\n" +
                                       " PLEDGER.ADDR2 AS ADDR2,PLEDGER.ADDR3 AS ADDR3,PLEDGER.ADDR4 AS ADDR4,PLEDGER.MOBILE_NO,PLEDGER.C_COMBCODE,  \r\n" +
                                       " L3CUSTRMAND.C_PRODUCT_TYPE,PLEDGEE.C_CUSTCODE,MARGIN.LOBALA  \r\n" +
                                       " FROM L3CUSTRMAND  \r\n" +
                                       " INNER JOIN mumbai_tempdb.L3PLEDGEBALANCESUMMARY PLEDGER ON PLEDGER.C_CUSTCODE = L3CUSTRMAND.C_CUSTCODE  \r\n" +
                                       " INNER JOIN mumbai_tempdb.L3PLEDGEBALANCESUMMARY PLEDGEE ON PLEDGEE.C_CUSTCODE = PLEDGER.C_CUSTCODE  \r\n" +
                                       " INNER JOIN  \r\n" +
                                       " (SELECT VW_CUSTOMERHOLDING.C_CUSTCODE,  \r\n" +
                                       " SUM(VW_CUSTOMERHOLDINGVALUE) AS LOBALA  \r\n" +
                                       " FROM VW_CUSTOMERHOLDING  \r\n" +
                                       " WHERE VM_DATE <= (SELECT LD_DATE +  1 AS DEL_DATE FROM mumbai_tempdb.L3LIEDETAIL WHERE N_SRNO IN (SELECT MIN(N_SRNO) FROM mumbai_tempdb.L3LIEDETAIL))  \r\n" + lcBranchfilter + lcCustomerfilter +
                                       " GROUP BY VW_CUSTOMERHOLDING.C_CUSTCODE) MARGIN ON PLEDGER.C_CUSTCODE = MARGIN.C_CUSTCODE  \r\n" +
                                       " INNER JOIN L3COMRM ON PLEDGER.C_COMBCODE = L3COMRM.C_COMBCODE  \r\n" +
                                       " WHERE PLEDGER.C_COMBCODE = '" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "'  \r\n" +
                                       " AND PLEDGER.N_PLEDGEBAL > 0  \r\n" +
                                       " AND (PLEDGER.MERDATE <= TO_DATE('" + tdEnddate.ToString("dd/MM/yyyy") + "','DD/MM/YYYY') OR PLEDGER.MERDATE IS NULL)  \r\n" +
                                       " AND (PLEDGER.C_USERCHECKED = 'Y' AND PLEDGER.C_CHECKED = 'Y')  \r\n" +
                                       " AND (PLEDGEE.C_USERCHECKED = 'Y' AND PLEDGEE.C_CHECKED = 'Y') \r\n" +
                                       " AND PLEDGER.REMARK = 'PLEDGOR' AND NVL(PLEDGEE.C_STATUS,'U') <> 'NL' \r\n" +
                                       " AND MARGIN.LOBALA > 0 ";
                        break;
                }

                // The adapter is kept on loLdcommon, where the finally block disposes and clears
                // it. The connection is already open, so Fill runs on it as it is.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                DataTable loDatatable = new DataTable();
                // Fill adds the query's columns and rows to the empty table. An Oracle error
                // raised here is handled by the catch block.
                int lnResult = loLdcommon.moDataadapter.Fill(loDatatable);

                // Closed here on success; the finally block disposes it afterwards anyway.
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                lcSql = null;
                // On success gcErrormessage carries the row count, so callers read it as status
                // text as well as error text.
                loLdcommon.gcErrormessage = "Total Recods : " + loDatatable.Rows.Count.ToString();
                return loDatatable;
            }
            catch (Exception objException)
            {
                string lcStackTrace = string.Empty;
                // Default Regex matching is case-sensitive, so only an upper-case "LDCOMMON" in
                // the stack trace is found. No match, or a match at position 0, leaves
                // lcStackTrace empty. Otherwise it holds the trace from six characters past the
                // start of the first match.
                if (Regex.IsMatch(objException.StackTrace, "LDCOMMON"))
                {
                    if (Regex.Match(objException.StackTrace, "LDCOMMON").Index > 0)
                    {
                        lcStackTrace = objException.StackTrace.Substring(Regex.Match(objException.StackTrace, "LDCOMMON").Index + 6);
                    }
                }
                // GetCurrentMethod names the running method, so the message reads "Method Name:
                // getPledgerepledgebalance".
                loLdcommon.gcErrormessage = "Error on executing command. Error Message: " + objException.Message + Environment.NewLine + "Method Name: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " Error Stack Line: " + lcStackTrace;
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The user id and login IP are concatenated into one log argument. lcSql is empty
                // if the error happened before a query was chosen.
                loLdcommon.WriteToErrorLog("getPledgerepledgebalance", objException.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);
                // A failure is signalled only by null and the text in gcErrormessage; the
                // exception does not leave the method.
                return null;
            }
            finally
            {
                // Runs after every return, including the early null returns. loLdcommon therefore
                // always leaves with moDataadapter and gcConn set to null, and a caller must
                // assign and open a new connection before calling again.
                if (loLdcommon.moDataadapter != null)
                {
                    loLdcommon.moDataadapter.Dispose();
                }
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }

        }

    }

}
