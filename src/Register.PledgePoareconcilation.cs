/*
 * Builds one long Oracle SQL select from numbered StringTable fragments, runs it with an
 * OracleDataAdapter on loLdcommon.gcConn, and returns the rows as a DataTable, or null on failure.
 * tnAngleselection picks one of two base queries and decides which optional blocks join them;
 * tnOnlyError can add one more condition near the end. The firm number, the transaction date and
 * the branch lists built up front are spliced into the text as literals. Status and error text go
 * back through loLdcommon.gcErrormessage, and every exit disposes gcConn and sets it to null.
 */
using System;
using System.Data;
using System.Reflection;
using Oracle.ManagedDataAccess.Client;
using Ldcommon;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic;

namespace commonregister  // commonregister.Register 
{
    public partial class Register : BLL.BllDisposable
    {
        /// <summary>
        /// Returns null in three cases: the connection is not open on entry, the process is 32-bit
        /// on a 64-bit OS, or any exception is thrown while the query is built or run. tnOnlyError
        /// changes the text only when it equals 1. The values of tnAngleselection that are tested
        /// by name are 1, 2, 3, 30 and 203 to 206. Any other value gets the default base query and
        /// only the blocks that every value shares.
        /// </summary>
        public DataTable PledgePoareconcilation(int tnAngleselection, DateTime tdTransactiondate, Ldcommon.ldclasslibrary loLdcommon, int tnOnlyError)
        {
            // The query grows only by appending, in a fixed order. Many fragments only open or
            // close around an inserted value, as 304110 and 469 do around the firm number. Moving,
            // dropping or repeating an append therefore changes the single statement that Fill
            // sends and can break its syntax.
            string lcSqlstring = string.Empty;

            DataTable loDt = new DataTable();
            try
            {
                // This test runs before any other work, and a connection that is not open returns
                // null with message 1. That early return still passes through the finally block,
                // which disposes gcConn and clears it. gcConn must not be null on entry, because
                // its State is read directly.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = StringTable.Get(1);
                    return null;
                }
                //32Bit c# application Does not support 64bit Databases in this condition
                if (Environment.Is64BitOperatingSystem)
                {
                    // Only a 32-bit process on a 64-bit OS is refused. A 32-bit OS skips the test,
                    // and a 64-bit process passes it. The connection is closed before the return,
                    // and the finally block then disposes it.
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = StringTable.Get(205);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                #region Branchwise&Familywise selection
                // Both lists stay empty unless the branch test below passes. They are appended
                // verbatim after the date at each filtered point in the query, so when they are
                // empty they add nothing there.
                string lcSubbranchholist = "";
                string lcSubbranchcodelist = "";
                // Branch filtering applies only when the first character of gcBranchid equals
                // fragment 411 and the whole id differs from fragment 414. An empty gcBranchid
                // makes Substring throw, which ends in the catch block and a null result.
                if (loLdcommon.gcBranchid.Substring(0, 1) == StringTable.Get(411) && loLdcommon.gcBranchid != StringTable.Get(414))
                {
                    // When gnSubho is 1, the user covers the several sub-branches held in
                    // gaSubbranchho. Any other value narrows the query to the single gcBranchcode
                    // in the else branch further down.
                    if (loLdcommon.gnSubho == 1) // Branch Ho
                    {
                        int i = 1;
                        // More than 75 sub-branch codes are not listed one by one unless
                        // gnIndividuallogin is 1. Instead, one clause built from the firm number
                        // and the user id is used, and lcSubbranchcodelist stays empty because the
                        // filter list is built only in the else branch. For example, 76 codes with
                        // gnIndividuallogin 0 take this path, while 75 codes, or 76 codes with
                        // gnIndividuallogin 1, are listed.
                        if (loLdcommon.gaSubbranchho.Length > 75 && loLdcommon.gnIndividuallogin != 1)
                        {
                            lcSubbranchholist = StringTable.Get(37146);
                            lcSubbranchholist = lcSubbranchholist + StringTable.Get(1026) + loLdcommon.gcFirmnumber +
                                StringTable.Get(1099) + loLdcommon.gcUserid + StringTable.Get(469);
                            lcSubbranchholist = lcSubbranchholist + StringTable.Get(1160);
                        }
                        else
                        {
                            // The list opens with fragment 425, and i restarts at 0. The entry at
                            // index 0 is emitted whenever the array has at least one element, even
                            // if it is blank. A zero-length array skips the loop and yields only
                            // 425 followed by 483.
                            lcSubbranchholist = StringTable.Get(425);
                            i = 0;
                            // Each code is wrapped as one condition and joined to the next with
                            // the 474 fragment. A blank entry ends the list early, and the 483
                            // fragment closes it after the loop. For example, with codes A, B
                            // and a blank, only A and B are emitted, and 483 follows B.
                            for (; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                            {
                                lcSubbranchholist = lcSubbranchholist.ToString() + StringTable.Get(37064) + loLdcommon.gaSubbranchho[i] + StringTable.Get(469);
                                // Only the next entry is tested, and only after Trim, so an entry
                                // of spaces counts as blank. The bounds test keeps the last entry
                                // from reading past the end of the array.
                                if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    if (loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty)
                                    {
                                        lcSubbranchholist = lcSubbranchholist + StringTable.Get(474);
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }
                            lcSubbranchholist = lcSubbranchholist.ToString() + StringTable.Get(483);


                            // The second list is built only when at least one of these eight
                            // filter flags is 1, and only on the listed path above.
                            // gaSubbranchcode is wrapped between 425 and 483 in the same way, but
                            // the clause used for each code depends on which flag wins.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 ||
                                loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
                            {

                                lcSubbranchcodelist = lcSubbranchcodelist + StringTable.Get(425);
                                i = 0;
                                for (; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                {

                                    // Flags are tested in a fixed priority: Family, SubFamily,
                                    // Dealer, CurDealer, Crossdealer, Teamleader, Introducer. The
                                    // first flag set to 1 decides the clause for every code, so
                                    // with both gnDealerfilter and gnCrossdealerfilter set, the
                                    // Dealer form is used. The outer test names eight flags and
                                    // this chain names seven, so the final else is reached only
                                    // when gnRelationshipfilter is the flag that is set.
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcSubbranchcodelist = lcSubbranchcodelist + StringTable.Get(486) + loLdcommon.gaSubbranchcode[i] + StringTable.Get(469);
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcSubbranchcodelist = lcSubbranchcodelist + StringTable.Get(519) + loLdcommon.gaSubbranchcode[i] + StringTable.Get(469);
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcSubbranchcodelist = lcSubbranchcodelist + StringTable.Get(558) + loLdcommon.gaSubbranchcode[i] + StringTable.Get(469);
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcSubbranchcodelist = lcSubbranchcodelist + StringTable.Get(599) + loLdcommon.gaSubbranchcode[i] + StringTable.Get(469);
                                    }
                                    else if (loLdcommon.gnCrossdealerfilter == 1)
                                    {
                                        // The cross-dealer clause reuses the Dealer opening
                                        // fragment 558 and inserts the same code a second time
                                        // after fragment 648, so each code appears twice in the
                                        // text.
                                        lcSubbranchcodelist = lcSubbranchcodelist + StringTable.Get(558) + loLdcommon.gaSubbranchcode[i] + StringTable.Get(648) + loLdcommon.gaSubbranchcode[i] + StringTable.Get(469);
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcSubbranchcodelist = lcSubbranchcodelist + StringTable.Get(705) + loLdcommon.gaSubbranchcode[i] + StringTable.Get(469);
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcSubbranchcodelist = lcSubbranchcodelist + StringTable.Get(748) + loLdcommon.gaSubbranchcode[i] + StringTable.Get(469);
                                    }
                                    else
                                    {
                                        lcSubbranchcodelist = lcSubbranchcodelist + StringTable.Get(799) + loLdcommon.gaSubbranchcode[i] + StringTable.Get(469);
                                    }
                                    // This is the same look-ahead as in the sub-branch loop. A
                                    // blank next code ends the list, and 474 is placed only
                                    // between two emitted codes, never after the last one.
                                    if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                        {
                                            lcSubbranchcodelist = lcSubbranchcodelist + StringTable.Get(474);
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }
                                // The list is closed with 483 even when the loop broke early or
                                // never ran, so the closing fragment is present whatever the array
                                // holds.
                                lcSubbranchcodelist = lcSubbranchcodelist + StringTable.Get(483);

                            }
                        }
                    }
                    else
                    {
                        // A single-branch user gets one clause around gcBranchcode, closed by 469.
                        // lcSubbranchcodelist stays empty on this path.
                        lcSubbranchholist = StringTable.Get(37320) + loLdcommon.gcBranchcode + StringTable.Get(469);
                    }
                }
                #endregion


                #region Queries

                // Values 1, 3 and 203 to 206 build the first base query. Every other value,
                // including 2 and 30, falls to the default base query. Later blocks test
                // tnAngleselection on their own rather than following this grouping.
                switch (tnAngleselection)
                {
                    case 1:
                    case 203:
                    case 204:
                    case 205:
                    case 206:
                    case 3:
                        #region Queryselection 1

                        #region First Select
                        // Both base queries use fragments 378671, 326064 and 378738 in these
                        // opening positions. They differ in the fragments placed before them:
                        // 378614 and 325949 here, 381449 and 381514 in the default query.
                        lcSqlstring += StringTable.Get(378614);
                        lcSqlstring += StringTable.Get(378671);
                        #endregion

                        #region Select
                        lcSqlstring += StringTable.Get(325949);
                        lcSqlstring += StringTable.Get(326064);
                        #endregion

                        #region From
                        lcSqlstring += StringTable.Get(378738);
                        #endregion

                        #region Union 1

                        lcSqlstring += StringTable.Get(378839);

                        lcSqlstring += StringTable.Get(378924);

                        // Values 203 to 206 each add the same pair, 379017 and 379122. Value 3
                        // adds that pair plus 379235, and value 1 adds nothing at this point.
                        if (tnAngleselection == 203)
                        {
                            lcSqlstring += StringTable.Get(379017);
                            lcSqlstring += StringTable.Get(379122);
                        }
                        else if (tnAngleselection == 204)
                        {
                            lcSqlstring += StringTable.Get(379017);
                            lcSqlstring += StringTable.Get(379122);
                        }
                        else if (tnAngleselection == 205)
                        {
                            lcSqlstring += StringTable.Get(379017);
                            lcSqlstring += StringTable.Get(379122);
                        }
                        else if (tnAngleselection == 206)
                        {
                            lcSqlstring += StringTable.Get(379017);
                            lcSqlstring += StringTable.Get(379122);
                        }
                        else if (tnAngleselection == 3)
                        {
                            lcSqlstring += StringTable.Get(379017);
                            lcSqlstring += StringTable.Get(379122);
                            lcSqlstring += StringTable.Get(379235);
                        }

                        lcSqlstring += StringTable.Get(303114);

                        lcSqlstring += StringTable.Get(379365);

                        // Dates go into the text as literals. tdTransactiondate is formatted with
                        // the pattern held in fragment 6761, as at every date insertion in this
                        // method. Only the fragment that closes the literal varies, either 379782
                        // or 6782.
                        lcSqlstring += StringTable.Get(379667) + tdTransactiondate.ToString(StringTable.Get(6761)) + StringTable.Get(379782);

                        lcSqlstring += StringTable.Get(326951);

                        lcSqlstring += StringTable.Get(58802);

                        lcSqlstring += StringTable.Get(59979);

                        lcSqlstring += StringTable.Get(379827);

                        lcSqlstring += StringTable.Get(327316);

                        lcSqlstring += StringTable.Get(327500);

                        lcSqlstring += StringTable.Get(304027);

                        // The firm number goes into this union twice, each time between its own
                        // opening fragment and the closing 469. Fragment 469 closes every inserted
                        // firm number, branch code and user id in the method.
                        lcSqlstring += StringTable.Get(304110) + loLdcommon.gcFirmnumber + StringTable.Get(469);

                        lcSqlstring += StringTable.Get(327593);

                        lcSqlstring += StringTable.Get(327716) + loLdcommon.gcFirmnumber + StringTable.Get(469);

                        // The branch lists follow the date's closing fragment with nothing in
                        // between, so each list begins with its own leading fragment (425, 37146
                        // or 37320). When the branch test failed, both lists are empty and only
                        // the date part is added. The same date-plus-lists pattern recurs at each
                        // filtered union below.
                        lcSqlstring += StringTable.Get(327807) + tdTransactiondate.ToString(StringTable.Get(6761)) + StringTable.Get(6782) + lcSubbranchholist + lcSubbranchcodelist;

                        lcSqlstring += StringTable.Get(379902);

                        lcSqlstring += StringTable.Get(379999);

                        lcSqlstring += StringTable.Get(380096);
                        // This mirrors the choice above with other fragments. Values 203 to 206
                        // add 380189 and 380280, value 3 also adds 380375, and value 1 adds
                        // neither.
                        if (tnAngleselection == 203)
                        {
                            lcSqlstring += StringTable.Get(380189);
                            lcSqlstring += StringTable.Get(380280);
                        }
                        else if (tnAngleselection == 204)
                        {
                            lcSqlstring += StringTable.Get(380189);
                            lcSqlstring += StringTable.Get(380280);
                        }
                        else if (tnAngleselection == 205)
                        {
                            lcSqlstring += StringTable.Get(380189);
                            lcSqlstring += StringTable.Get(380280);
                        }
                        else if (tnAngleselection == 206)
                        {
                            lcSqlstring += StringTable.Get(380189);
                            lcSqlstring += StringTable.Get(380280);
                        }
                        else if (tnAngleselection == 3)
                        {
                            lcSqlstring += StringTable.Get(380189);
                            lcSqlstring += StringTable.Get(380280);
                            lcSqlstring += StringTable.Get(380375);
                        }

                        lcSqlstring += StringTable.Get(380474);

                        lcSqlstring += StringTable.Get(380559);
                        lcSqlstring += StringTable.Get(380646);

                        lcSqlstring += StringTable.Get(380663);

                        lcSqlstring += StringTable.Get(380694);

                        // The second date literal in this union opens with 380988 and closes with
                        // 379782, like the first.
                        lcSqlstring += StringTable.Get(380988) + tdTransactiondate.ToString(StringTable.Get(6761)) + StringTable.Get(379782);

                        lcSqlstring += StringTable.Get(381095);

                        lcSqlstring += StringTable.Get(83099);

                        lcSqlstring += StringTable.Get(381192);

                        lcSqlstring += StringTable.Get(381233);

                        lcSqlstring += StringTable.Get(381278);

                        lcSqlstring += StringTable.Get(381432);
                        #endregion


                        #endregion
                        break;
                    // This default base query is used for 2, 30 and any value not in the first
                    // case group. After its first union, the sequence that starts with 382031,
                    // 382150 and 382265 appears twice. The two copies differ in a few fragments,
                    // such as 382370/382463 against 386423/386512 and 384930 against 386993, so
                    // check both copies when changing either.
                    default:
                        #region Queryselection 2

                        #region First Select
                        lcSqlstring += StringTable.Get(381449);
                        lcSqlstring += StringTable.Get(378671);
                        #endregion

                        #region Select
                        lcSqlstring += StringTable.Get(381514);
                        lcSqlstring += StringTable.Get(326064);
                        #endregion

                        #region From
                        lcSqlstring += StringTable.Get(378738);
                        #endregion

                        #region Union 1

                        lcSqlstring += StringTable.Get(381648);
                        // Only 30 adds 379017 and 379122 here. This is the same pair that 203 to
                        // 206 and 3 add in the first base query, but here it is placed before
                        // 378839 rather than after it.
                        if (tnAngleselection == 30)
                        {
                            lcSqlstring += StringTable.Get(379017);
                            lcSqlstring += StringTable.Get(379122);
                        }
                        lcSqlstring += StringTable.Get(378839);

                        lcSqlstring += StringTable.Get(381794);

                        lcSqlstring += StringTable.Get(327500);

                        lcSqlstring += StringTable.Get(304027);

                        lcSqlstring += StringTable.Get(304110) + loLdcommon.gcFirmnumber + StringTable.Get(469);

                        lcSqlstring += StringTable.Get(327593);

                        lcSqlstring += StringTable.Get(327716) + loLdcommon.gcFirmnumber + StringTable.Get(469);

                        lcSqlstring += StringTable.Get(327807) + tdTransactiondate.ToString(StringTable.Get(6761)) + StringTable.Get(6782) + lcSubbranchholist + lcSubbranchcodelist;

                        lcSqlstring += StringTable.Get(381885);
                        lcSqlstring += StringTable.Get(381432);

                        lcSqlstring += StringTable.Get(381980);

                        lcSqlstring += StringTable.Get(378671);

                        lcSqlstring += StringTable.Get(382031);

                        lcSqlstring += StringTable.Get(382150);

                        lcSqlstring += StringTable.Get(382265);

                        lcSqlstring += StringTable.Get(382370);

                        lcSqlstring += StringTable.Get(382463);
                        // At this point in each copy, and again after 385371, value 30 adds three
                        // more fragments. The fragments differ between the copies: 382564, 382706
                        // and 382819 here, and 386609, 386767 and 386876 in the second copy.
                        if (tnAngleselection == 30)
                        {
                            lcSqlstring += StringTable.Get(382564);
                            lcSqlstring += StringTable.Get(382706);
                            lcSqlstring += StringTable.Get(382819);
                        }

                        lcSqlstring += StringTable.Get(382940);

                        lcSqlstring += StringTable.Get(383070);

                        lcSqlstring += StringTable.Get(303114);

                        lcSqlstring += StringTable.Get(383208);

                        lcSqlstring += StringTable.Get(383522) + tdTransactiondate.ToString(StringTable.Get(6761)) + StringTable.Get(379782);

                        lcSqlstring += StringTable.Get(383641);

                        lcSqlstring += StringTable.Get(58802);

                        lcSqlstring += StringTable.Get(59979);

                        lcSqlstring += StringTable.Get(379827);

                        lcSqlstring += StringTable.Get(383750);

                        lcSqlstring += StringTable.Get(383942);

                        lcSqlstring += StringTable.Get(384043);

                        lcSqlstring += StringTable.Get(384179);

                        lcSqlstring += StringTable.Get(384337);

                        lcSqlstring += StringTable.Get(384491);

                        lcSqlstring += StringTable.Get(384641);

                        lcSqlstring += StringTable.Get(304027);

                        lcSqlstring += StringTable.Get(304110) + loLdcommon.gcFirmnumber + StringTable.Get(469);

                        lcSqlstring += StringTable.Get(304181);

                        // The second firm clause in each copy opens with 384835 rather than
                        // 327716. The date and branch-list filter that follows opens with 385060.
                        lcSqlstring += StringTable.Get(384835) + loLdcommon.gcFirmnumber + StringTable.Get(469);

                        lcSqlstring += StringTable.Get(384930);

                        lcSqlstring += StringTable.Get(385060) + tdTransactiondate.ToString(StringTable.Get(6761)) + StringTable.Get(6782) + lcSubbranchholist + lcSubbranchcodelist;

                        lcSqlstring += StringTable.Get(385169);

                        lcSqlstring += StringTable.Get(385270);

                        lcSqlstring += StringTable.Get(385371);
                        if (tnAngleselection == 30)
                        {
                            lcSqlstring += StringTable.Get(385468);

                            lcSqlstring += StringTable.Get(385579);

                            lcSqlstring += StringTable.Get(385678);
                        }

                        lcSqlstring += StringTable.Get(385781);

                        lcSqlstring += StringTable.Get(385884);

                        lcSqlstring += StringTable.Get(385991);

                        lcSqlstring += StringTable.Get(386084);

                        lcSqlstring += StringTable.Get(380646);

                        lcSqlstring += StringTable.Get(386179);

                        lcSqlstring += StringTable.Get(386333);

                        lcSqlstring += StringTable.Get(386356);

                        lcSqlstring += StringTable.Get(382031);

                        lcSqlstring += StringTable.Get(382150);

                        lcSqlstring += StringTable.Get(382265);

                        lcSqlstring += StringTable.Get(386423);

                        lcSqlstring += StringTable.Get(386512);
                        if (tnAngleselection == 30)
                        {
                            lcSqlstring += StringTable.Get(386609);

                            lcSqlstring += StringTable.Get(386767);

                            lcSqlstring += StringTable.Get(386876);
                        }

                        lcSqlstring += StringTable.Get(382940);

                        lcSqlstring += StringTable.Get(383070);

                        lcSqlstring += StringTable.Get(303114);

                        lcSqlstring += StringTable.Get(383208);

                        lcSqlstring += StringTable.Get(383522) + tdTransactiondate.ToString(StringTable.Get(6761)) + StringTable.Get(379782);

                        lcSqlstring += StringTable.Get(383641);

                        lcSqlstring += StringTable.Get(58802);

                        lcSqlstring += StringTable.Get(59979);

                        lcSqlstring += StringTable.Get(379827);

                        lcSqlstring += StringTable.Get(383750);

                        lcSqlstring += StringTable.Get(383942);

                        lcSqlstring += StringTable.Get(304027);

                        lcSqlstring += StringTable.Get(304110) + loLdcommon.gcFirmnumber + StringTable.Get(469);

                        lcSqlstring += StringTable.Get(304181);

                        lcSqlstring += StringTable.Get(384835) + loLdcommon.gcFirmnumber + StringTable.Get(469);

                        lcSqlstring += StringTable.Get(386993);

                        lcSqlstring += StringTable.Get(385060) + tdTransactiondate.ToString(StringTable.Get(6761)) + StringTable.Get(6782) + lcSubbranchholist + lcSubbranchcodelist;

                        lcSqlstring += StringTable.Get(385169);

                        lcSqlstring += StringTable.Get(385270);

                        lcSqlstring += StringTable.Get(385371);
                        if (tnAngleselection == 30)
                        {
                            lcSqlstring += StringTable.Get(387125);

                            lcSqlstring += StringTable.Get(387252);

                            lcSqlstring += StringTable.Get(387347);
                        }

                        lcSqlstring += StringTable.Get(385781);

                        lcSqlstring += StringTable.Get(385884);

                        lcSqlstring += StringTable.Get(387446);

                        lcSqlstring += StringTable.Get(387535);

                        lcSqlstring += StringTable.Get(380646);

                        lcSqlstring += StringTable.Get(386179);

                        lcSqlstring += StringTable.Get(381432);

                        #endregion

                        #endregion
                        break;
                }

                // This block is appended for 203 and 205. It carries three firm clauses and a date
                // literal that, unlike the filters in the base queries, is not followed by the
                // branch lists. The block ends with 2229.
                if (tnAngleselection == 203 || tnAngleselection == 205)
                {
                    lcSqlstring += StringTable.Get(309462);

                    lcSqlstring += StringTable.Get(387626);

                    lcSqlstring += StringTable.Get(309598);

                    lcSqlstring += StringTable.Get(309705);

                    lcSqlstring += StringTable.Get(309796);

                    lcSqlstring += StringTable.Get(309903);

                    lcSqlstring += StringTable.Get(387760);

                    lcSqlstring += StringTable.Get(310134);

                    lcSqlstring += StringTable.Get(310229);

                    lcSqlstring += StringTable.Get(310312);

                    lcSqlstring += StringTable.Get(310369);

                    lcSqlstring += StringTable.Get(310442);

                    lcSqlstring += StringTable.Get(310507);

                    lcSqlstring += StringTable.Get(310610);

                    lcSqlstring += StringTable.Get(310731);

                    lcSqlstring += StringTable.Get(387811);

                    lcSqlstring += StringTable.Get(310970);

                    lcSqlstring += StringTable.Get(311083);

                    lcSqlstring += StringTable.Get(311170);

                    lcSqlstring += StringTable.Get(311261);

                    lcSqlstring += StringTable.Get(311348);

                    lcSqlstring += StringTable.Get(311433);

                    lcSqlstring += StringTable.Get(311536) + loLdcommon.gcFirmnumber + StringTable.Get(469);

                    lcSqlstring += StringTable.Get(311627);

                    lcSqlstring += StringTable.Get(311759);

                    lcSqlstring += StringTable.Get(311903) + tdTransactiondate.ToString(StringTable.Get(6761)) + StringTable.Get(6782);

                    lcSqlstring += StringTable.Get(311990);

                    lcSqlstring += StringTable.Get(312033);

                    lcSqlstring += StringTable.Get(312102);

                    lcSqlstring += StringTable.Get(312179);

                    lcSqlstring += StringTable.Get(312248);

                    lcSqlstring += StringTable.Get(388067);

                    lcSqlstring += StringTable.Get(312463);

                    lcSqlstring += StringTable.Get(312526);

                    lcSqlstring += StringTable.Get(312631);

                    lcSqlstring += StringTable.Get(312722);

                    lcSqlstring += StringTable.Get(312783);

                    lcSqlstring += StringTable.Get(312884);

                    lcSqlstring += StringTable.Get(312957);

                    lcSqlstring += StringTable.Get(388120);

                    lcSqlstring += StringTable.Get(313089);

                    lcSqlstring += StringTable.Get(313176);

                    lcSqlstring += StringTable.Get(313271);

                    lcSqlstring += StringTable.Get(313318);

                    lcSqlstring += StringTable.Get(313458);

                    lcSqlstring += StringTable.Get(313592);

                    lcSqlstring += StringTable.Get(313722);

                    lcSqlstring += StringTable.Get(313870);

                    lcSqlstring += StringTable.Get(314008);

                    lcSqlstring += StringTable.Get(314133);

                    lcSqlstring += StringTable.Get(314267);

                    lcSqlstring += StringTable.Get(314401) + loLdcommon.gcFirmnumber + StringTable.Get(469);

                    lcSqlstring += StringTable.Get(314474);

                    lcSqlstring += StringTable.Get(314567);

                    lcSqlstring += StringTable.Get(314686);

                    lcSqlstring += StringTable.Get(314809);

                    lcSqlstring += StringTable.Get(314842);

                    lcSqlstring += StringTable.Get(314891);

                    lcSqlstring += StringTable.Get(314942);

                    lcSqlstring += StringTable.Get(314961);

                    lcSqlstring += StringTable.Get(388237);

                    lcSqlstring += StringTable.Get(388364);

                    lcSqlstring += StringTable.Get(315180);

                    lcSqlstring += StringTable.Get(315229) + loLdcommon.gcFirmnumber + StringTable.Get(469);

                    lcSqlstring += StringTable.Get(315403);

                    lcSqlstring += StringTable.Get(388447);

                    lcSqlstring += StringTable.Get(315616);

                    lcSqlstring += StringTable.Get(388470);

                    lcSqlstring += StringTable.Get(388714);

                    lcSqlstring += StringTable.Get(315922);

                    lcSqlstring += StringTable.Get(316045);

                    lcSqlstring += StringTable.Get(316168);

                    lcSqlstring += StringTable.Get(316304);

                    lcSqlstring += StringTable.Get(316415);

                    lcSqlstring += StringTable.Get(316662);

                    lcSqlstring += StringTable.Get(316765);

                    lcSqlstring += StringTable.Get(388936);

                    lcSqlstring += StringTable.Get(316991);

                    lcSqlstring += StringTable.Get(317179);

                    lcSqlstring += StringTable.Get(317379);

                    lcSqlstring += StringTable.Get(317488);
                    lcSqlstring += StringTable.Get(2229);
                }
                // This block is appended for 204 and 205. For 205 it follows the previous block,
                // so 205 gets both blocks in that order. Its date literals carry no branch lists,
                // and fragment 2229 appears inside the block as well as at its end.
                if (tnAngleselection == 204 || tnAngleselection == 205)
                {
                    lcSqlstring += StringTable.Get(317628);

                    lcSqlstring += StringTable.Get(389053);

                    lcSqlstring += StringTable.Get(317778);

                    lcSqlstring += StringTable.Get(317867);

                    lcSqlstring += StringTable.Get(317950);

                    lcSqlstring += StringTable.Get(318047);

                    lcSqlstring += StringTable.Get(389191);

                    lcSqlstring += StringTable.Get(389302) + tdTransactiondate.ToString(StringTable.Get(6761)) + StringTable.Get(6782);

                    lcSqlstring += StringTable.Get(389432);

                    lcSqlstring += StringTable.Get(251043);

                    lcSqlstring += StringTable.Get(318415);

                    lcSqlstring += StringTable.Get(317778);

                    lcSqlstring += StringTable.Get(317867);

                    lcSqlstring += StringTable.Get(389626);

                    lcSqlstring += StringTable.Get(389713);

                    lcSqlstring += StringTable.Get(389748);

                    lcSqlstring += StringTable.Get(389882);

                    lcSqlstring += StringTable.Get(389965);

                    lcSqlstring += StringTable.Get(390042);

                    lcSqlstring += StringTable.Get(390125);

                    lcSqlstring += StringTable.Get(390399);

                    lcSqlstring += StringTable.Get(390506);

                    lcSqlstring += StringTable.Get(390603);

                    lcSqlstring += StringTable.Get(390710);

                    lcSqlstring += StringTable.Get(390842) + tdTransactiondate.ToString(StringTable.Get(6761)) + StringTable.Get(6782);

                    lcSqlstring += StringTable.Get(314809);

                    lcSqlstring += StringTable.Get(390959);

                    lcSqlstring += StringTable.Get(389882);

                    lcSqlstring += StringTable.Get(389965);

                    lcSqlstring += StringTable.Get(391052);

                    lcSqlstring += StringTable.Get(391133);

                    lcSqlstring += StringTable.Get(391162);

                    lcSqlstring += StringTable.Get(391412);

                    lcSqlstring += StringTable.Get(391437);

                    lcSqlstring += StringTable.Get(391492);

                    lcSqlstring += StringTable.Get(391670);

                    lcSqlstring += StringTable.Get(391763);

                    lcSqlstring += StringTable.Get(391850);

                    lcSqlstring += StringTable.Get(391984);

                    lcSqlstring += StringTable.Get(392103) + tdTransactiondate.ToString(StringTable.Get(6761)) + StringTable.Get(6782);

                    lcSqlstring += StringTable.Get(392237);

                    lcSqlstring += StringTable.Get(392441);

                    lcSqlstring += StringTable.Get(251043);

                    lcSqlstring += StringTable.Get(392490);

                    lcSqlstring += StringTable.Get(391670);

                    lcSqlstring += StringTable.Get(392585);

                    lcSqlstring += StringTable.Get(318611);

                    lcSqlstring += StringTable.Get(392680);

                    lcSqlstring += StringTable.Get(318769);

                    lcSqlstring += StringTable.Get(318862);

                    lcSqlstring += StringTable.Get(318949);

                    lcSqlstring += StringTable.Get(319050);

                    lcSqlstring += StringTable.Get(392822);

                    lcSqlstring += StringTable.Get(319303) + tdTransactiondate.ToString(StringTable.Get(6761)) + StringTable.Get(6782);

                    lcSqlstring += StringTable.Get(392945);

                    lcSqlstring += StringTable.Get(319443);

                    lcSqlstring += StringTable.Get(319554);

                    lcSqlstring += StringTable.Get(319661);

                    lcSqlstring += StringTable.Get(319756);

                    lcSqlstring += StringTable.Get(393064);

                    lcSqlstring += StringTable.Get(393121);

                    lcSqlstring += StringTable.Get(393327);

                    lcSqlstring += StringTable.Get(320336);

                    lcSqlstring += StringTable.Get(320447);

                    lcSqlstring += StringTable.Get(320615);

                    lcSqlstring += StringTable.Get(393499);

                    lcSqlstring += StringTable.Get(393701);

                    lcSqlstring += StringTable.Get(320981);

                    lcSqlstring += StringTable.Get(321034);

                    lcSqlstring += StringTable.Get(321125);

                    lcSqlstring += StringTable.Get(321297);

                    lcSqlstring += StringTable.Get(321451);

                    lcSqlstring += StringTable.Get(321597);

                    lcSqlstring += StringTable.Get(393766);

                    lcSqlstring += StringTable.Get(393857);

                    lcSqlstring += StringTable.Get(394029);

                    lcSqlstring += StringTable.Get(394183);

                    lcSqlstring += StringTable.Get(314809);

                    lcSqlstring += StringTable.Get(394329);

                    lcSqlstring += StringTable.Get(394438);

                    lcSqlstring += StringTable.Get(394547);

                    lcSqlstring += StringTable.Get(394632);

                    lcSqlstring += StringTable.Get(394741);

                    lcSqlstring += StringTable.Get(391133);

                    lcSqlstring += StringTable.Get(394848);

                    lcSqlstring += StringTable.Get(395036);

                    lcSqlstring += StringTable.Get(395071);

                    lcSqlstring += StringTable.Get(395275);

                    lcSqlstring += StringTable.Get(395445);

                    lcSqlstring += StringTable.Get(395548);

                    lcSqlstring += StringTable.Get(395714);

                    lcSqlstring += StringTable.Get(395888);

                    lcSqlstring += StringTable.Get(393701);

                    lcSqlstring += StringTable.Get(390399);

                    lcSqlstring += StringTable.Get(396154);

                    lcSqlstring += StringTable.Get(396257);

                    lcSqlstring += StringTable.Get(390710);

                    lcSqlstring += StringTable.Get(390842) + tdTransactiondate.ToString(StringTable.Get(6761)) + StringTable.Get(6782);

                    lcSqlstring += StringTable.Get(314809);

                    lcSqlstring += StringTable.Get(396370);

                    lcSqlstring += StringTable.Get(396502);

                    lcSqlstring += StringTable.Get(396634);

                    lcSqlstring += StringTable.Get(396709);

                    lcSqlstring += StringTable.Get(396841);

                    lcSqlstring += StringTable.Get(391133);

                    lcSqlstring += StringTable.Get(391162);

                    lcSqlstring += StringTable.Get(2229);

                    lcSqlstring += StringTable.Get(319859);

                    lcSqlstring += StringTable.Get(396971);

                    lcSqlstring += StringTable.Get(397139);

                    lcSqlstring += StringTable.Get(397277);

                    lcSqlstring += StringTable.Get(397400);

                    lcSqlstring += StringTable.Get(397530);

                    lcSqlstring += StringTable.Get(397676);

                    lcSqlstring += StringTable.Get(393701);

                    lcSqlstring += StringTable.Get(397783);

                    lcSqlstring += StringTable.Get(311990);

                    lcSqlstring += StringTable.Get(397888);

                    lcSqlstring += StringTable.Get(397993);

                    lcSqlstring += StringTable.Get(398102);

                    lcSqlstring += StringTable.Get(398207);

                    lcSqlstring += StringTable.Get(398312);

                    lcSqlstring += StringTable.Get(2229);

                    // From here the block repeats the run from 388120 through 314267, with the
                    // firm clause opened by 314401, that the 203/205 block also uses. The same run
                    // appears in the 206/3/30 block and, in part, in the block for 1.
                    lcSqlstring += StringTable.Get(321931);

                    lcSqlstring += StringTable.Get(388120);

                    lcSqlstring += StringTable.Get(313089);

                    lcSqlstring += StringTable.Get(313176);

                    lcSqlstring += StringTable.Get(313271);

                    lcSqlstring += StringTable.Get(313318);

                    lcSqlstring += StringTable.Get(313458);

                    lcSqlstring += StringTable.Get(313592);

                    lcSqlstring += StringTable.Get(313722);

                    lcSqlstring += StringTable.Get(313870);

                    lcSqlstring += StringTable.Get(314008);

                    lcSqlstring += StringTable.Get(314133);

                    lcSqlstring += StringTable.Get(314267);

                    lcSqlstring += StringTable.Get(314401) + loLdcommon.gcFirmnumber + StringTable.Get(469);

                    lcSqlstring += StringTable.Get(314567);

                    lcSqlstring += StringTable.Get(314686);

                    lcSqlstring += StringTable.Get(321984);

                    lcSqlstring += StringTable.Get(314809);

                    lcSqlstring += StringTable.Get(314842);

                    lcSqlstring += StringTable.Get(314891);

                    lcSqlstring += StringTable.Get(314942);

                    lcSqlstring += StringTable.Get(322079);

                    lcSqlstring += StringTable.Get(398423);

                    lcSqlstring += StringTable.Get(388364);

                    lcSqlstring += StringTable.Get(315180);

                    lcSqlstring += StringTable.Get(315229) + loLdcommon.gcFirmnumber + StringTable.Get(469);

                    lcSqlstring += StringTable.Get(315403);

                    lcSqlstring += StringTable.Get(398548);

                    lcSqlstring += StringTable.Get(322118);

                    lcSqlstring += StringTable.Get(398567);

                    lcSqlstring += StringTable.Get(398731);

                    lcSqlstring += StringTable.Get(322424);

                    lcSqlstring += StringTable.Get(322547);

                    lcSqlstring += StringTable.Get(322670);

                    lcSqlstring += StringTable.Get(322806);

                    lcSqlstring += StringTable.Get(322917);

                    lcSqlstring += StringTable.Get(323164);

                    lcSqlstring += StringTable.Get(323267);

                    lcSqlstring += StringTable.Get(323374);

                    lcSqlstring += StringTable.Get(323493);

                    lcSqlstring += StringTable.Get(323681);

                    lcSqlstring += StringTable.Get(323877);

                    lcSqlstring += StringTable.Get(323986);
                    lcSqlstring += StringTable.Get(2229);
                }
                // This block serves 206, 3 and 30, with small differences per value. Values 3 and
                // 30 add 399263 and 400610, and add 401585 twice. Value 30 uses 399526 instead of
                // 399607 and 400874 instead of 400969. Values 206 and 3 add 399923, but 30 does
                // not.
                if (tnAngleselection == 206 || tnAngleselection == 3 || tnAngleselection == 30)
                {
                    lcSqlstring += StringTable.Get(309462);

                    lcSqlstring += StringTable.Get(398865);

                    lcSqlstring += StringTable.Get(398980);

                    lcSqlstring += StringTable.Get(309705);

                    lcSqlstring += StringTable.Get(399069);

                    lcSqlstring += StringTable.Get(399172);
                    if (tnAngleselection == 3 || tnAngleselection == 30)
                    {
                        lcSqlstring += StringTable.Get(399263);
                    }

                    lcSqlstring += StringTable.Get(399368);

                    lcSqlstring += StringTable.Get(399447);
                    if (tnAngleselection == 30)
                    {
                        lcSqlstring += StringTable.Get(399526);
                    }
                    else
                    {
                        lcSqlstring += StringTable.Get(399607);
                    }

                    lcSqlstring += StringTable.Get(399714);

                    lcSqlstring += StringTable.Get(311433);

                    lcSqlstring += StringTable.Get(311536) + loLdcommon.gcFirmnumber + StringTable.Get(469);

                    lcSqlstring += StringTable.Get(311627);

                    lcSqlstring += StringTable.Get(399783);
                    if (tnAngleselection == 206 || tnAngleselection == 3)
                    {
                        lcSqlstring += StringTable.Get(399923);
                    }

                    lcSqlstring += StringTable.Get(400016);

                    lcSqlstring += StringTable.Get(400089);

                    lcSqlstring += StringTable.Get(400190);

                    // Here the date literal is followed by a firm clause opened with 400370, not
                    // by the branch lists.
                    lcSqlstring += StringTable.Get(400293) + tdTransactiondate.ToString(StringTable.Get(6761)) + StringTable.Get(6782);

                    lcSqlstring += StringTable.Get(400370) + loLdcommon.gcFirmnumber + StringTable.Get(469);

                    lcSqlstring += StringTable.Get(311990);

                    lcSqlstring += StringTable.Get(400425);

                    lcSqlstring += StringTable.Get(400480);

                    lcSqlstring += StringTable.Get(400539);
                    if (tnAngleselection == 3 || tnAngleselection == 30)
                    {
                        lcSqlstring += StringTable.Get(400610);
                    }

                    lcSqlstring += StringTable.Get(312179);

                    lcSqlstring += StringTable.Get(400677);

                    lcSqlstring += StringTable.Get(400750);

                    lcSqlstring += StringTable.Get(400813);
                    if (tnAngleselection == 30)
                    {
                        lcSqlstring += StringTable.Get(400874);
                    }
                    else
                    {
                        lcSqlstring += StringTable.Get(400969);
                    }

                    lcSqlstring += StringTable.Get(312957);

                    lcSqlstring += StringTable.Get(388120);

                    lcSqlstring += StringTable.Get(313089);

                    lcSqlstring += StringTable.Get(313176);

                    lcSqlstring += StringTable.Get(313271);

                    lcSqlstring += StringTable.Get(313318);

                    lcSqlstring += StringTable.Get(313458);

                    lcSqlstring += StringTable.Get(313592);

                    lcSqlstring += StringTable.Get(313722);

                    lcSqlstring += StringTable.Get(313870);

                    lcSqlstring += StringTable.Get(314008);

                    lcSqlstring += StringTable.Get(314133);

                    lcSqlstring += StringTable.Get(314267);

                    lcSqlstring += StringTable.Get(401090);

                    lcSqlstring += StringTable.Get(401203);

                    lcSqlstring += StringTable.Get(401326);

                    lcSqlstring += StringTable.Get(314401) + loLdcommon.gcFirmnumber + StringTable.Get(469);

                    lcSqlstring += StringTable.Get(314567);

                    lcSqlstring += StringTable.Get(314686);

                    lcSqlstring += StringTable.Get(401441);

                    lcSqlstring += StringTable.Get(314809);

                    lcSqlstring += StringTable.Get(314842);

                    lcSqlstring += StringTable.Get(314891);

                    lcSqlstring += StringTable.Get(314942);

                    lcSqlstring += StringTable.Get(314961);

                    lcSqlstring += StringTable.Get(398423);

                    lcSqlstring += StringTable.Get(388364);

                    lcSqlstring += StringTable.Get(315180);

                    lcSqlstring += StringTable.Get(315229) + loLdcommon.gcFirmnumber + StringTable.Get(469);

                    lcSqlstring += StringTable.Get(315403);

                    lcSqlstring += StringTable.Get(401560);

                    lcSqlstring += StringTable.Get(315616);

                    lcSqlstring += StringTable.Get(388470);

                    lcSqlstring += StringTable.Get(388714);

                    lcSqlstring += StringTable.Get(315922);

                    lcSqlstring += StringTable.Get(316045);

                    lcSqlstring += StringTable.Get(316168);

                    lcSqlstring += StringTable.Get(316304);
                    if (tnAngleselection == 3 || tnAngleselection == 30)
                    {
                        lcSqlstring += StringTable.Get(401585);
                    }
                    lcSqlstring += StringTable.Get(316415);

                    lcSqlstring += StringTable.Get(316662);

                    lcSqlstring += StringTable.Get(316765);

                    lcSqlstring += StringTable.Get(388936);

                    lcSqlstring += StringTable.Get(316991);

                    lcSqlstring += StringTable.Get(317179);

                    lcSqlstring += StringTable.Get(317379);

                    lcSqlstring += StringTable.Get(317488);

                    // 401733 comes just before the first 2229 of this block. The block then
                    // continues with a second part that repeats 316045, 316168, 316304, 316415,
                    // 316662, 317379 and 317488 from the first part, and it ends with its own
                    // 2229.
                    lcSqlstring += StringTable.Get(401733);

                    lcSqlstring += StringTable.Get(2229);

                    lcSqlstring += StringTable.Get(322118);

                    lcSqlstring += StringTable.Get(401871);

                    lcSqlstring += StringTable.Get(402035);

                    lcSqlstring += StringTable.Get(402171);

                    lcSqlstring += StringTable.Get(316045);

                    lcSqlstring += StringTable.Get(316168);
                    if (tnAngleselection == 3 || tnAngleselection == 30)
                    {
                        lcSqlstring += StringTable.Get(401585);
                    }

                    lcSqlstring += StringTable.Get(316304);

                    lcSqlstring += StringTable.Get(316415);

                    lcSqlstring += StringTable.Get(316662);

                    lcSqlstring += StringTable.Get(402290);

                    lcSqlstring += StringTable.Get(317379);

                    lcSqlstring += StringTable.Get(317488);

                    lcSqlstring += StringTable.Get(402389);

                    lcSqlstring += StringTable.Get(2229);
                }

                // Only 1 gets this block, and unlike the three blocks above it does not end with
                // 2229. Value 2 receives none of these four optional blocks.
                if (tnAngleselection == 1)
                {
                    lcSqlstring += StringTable.Get(402531);

                    lcSqlstring += StringTable.Get(388120);

                    lcSqlstring += StringTable.Get(313089);

                    lcSqlstring += StringTable.Get(402570);

                    lcSqlstring += StringTable.Get(402657);

                    lcSqlstring += StringTable.Get(402780);

                    lcSqlstring += StringTable.Get(313271);

                    lcSqlstring += StringTable.Get(313318);

                    lcSqlstring += StringTable.Get(313458);

                    lcSqlstring += StringTable.Get(313592);

                    lcSqlstring += StringTable.Get(313722);

                    lcSqlstring += StringTable.Get(313870);

                    lcSqlstring += StringTable.Get(314008);

                    lcSqlstring += StringTable.Get(314133);

                    lcSqlstring += StringTable.Get(314267);

                    lcSqlstring += StringTable.Get(314401) + loLdcommon.gcFirmnumber + StringTable.Get(469);

                    lcSqlstring += StringTable.Get(314567);

                    lcSqlstring += StringTable.Get(314686);

                    lcSqlstring += StringTable.Get(314809);

                    lcSqlstring += StringTable.Get(314842);

                    lcSqlstring += StringTable.Get(402893);

                    lcSqlstring += StringTable.Get(402946);

                    lcSqlstring += StringTable.Get(314942);
                }
                // A shared tail starts here and is appended for every value. It applies the firm
                // number and the date-plus-branch filter three times, with date openers 404541,
                // 406772 and 409019.
                lcSqlstring += StringTable.Get(403001);

                lcSqlstring += StringTable.Get(403050);

                lcSqlstring += StringTable.Get(403210);

                lcSqlstring += StringTable.Get(403327);

                lcSqlstring += StringTable.Get(403448);

                lcSqlstring += StringTable.Get(403567);

                lcSqlstring += StringTable.Get(403692);

                lcSqlstring += StringTable.Get(403826);

                lcSqlstring += StringTable.Get(403974);

                lcSqlstring += StringTable.Get(404081);

                lcSqlstring += StringTable.Get(404170);

                lcSqlstring += StringTable.Get(404306);

                lcSqlstring += StringTable.Get(404440) + loLdcommon.gcFirmnumber + StringTable.Get(469);

                lcSqlstring += StringTable.Get(404541) + tdTransactiondate.ToString(StringTable.Get(6761)) + StringTable.Get(6782) + lcSubbranchholist + lcSubbranchcodelist;

                lcSqlstring += StringTable.Get(281397);

                lcSqlstring += StringTable.Get(404654);

                lcSqlstring += StringTable.Get(404747);

                lcSqlstring += StringTable.Get(404838);

                lcSqlstring += StringTable.Get(404931);

                lcSqlstring += StringTable.Get(405026);

                lcSqlstring += StringTable.Get(405125);

                lcSqlstring += StringTable.Get(381432);

                lcSqlstring += StringTable.Get(405212);

                lcSqlstring += StringTable.Get(405271);

                lcSqlstring += StringTable.Get(405407);

                lcSqlstring += StringTable.Get(405508);

                lcSqlstring += StringTable.Get(405601);

                lcSqlstring += StringTable.Get(405678);

                lcSqlstring += StringTable.Get(405763);

                lcSqlstring += StringTable.Get(405897);

                lcSqlstring += StringTable.Get(406018);

                lcSqlstring += StringTable.Get(406154);

                lcSqlstring += StringTable.Get(404081);

                lcSqlstring += StringTable.Get(406229);

                lcSqlstring += StringTable.Get(406346);

                lcSqlstring += StringTable.Get(406457) + loLdcommon.gcFirmnumber + StringTable.Get(469);

                lcSqlstring += StringTable.Get(406540);

                lcSqlstring += StringTable.Get(406772) + tdTransactiondate.ToString(StringTable.Get(6761)) + StringTable.Get(6782) + lcSubbranchholist + lcSubbranchcodelist;

                // Values 2, 3 and 30 add 406867 right after the branch lists, here and again after
                // the next filter. Value 3 gets it even though it took the first base query.
                if (tnAngleselection == 2 || tnAngleselection == 3 || tnAngleselection == 30) { lcSqlstring += StringTable.Get(406867); }

                lcSqlstring += StringTable.Get(406906);

                lcSqlstring += StringTable.Get(406955);

                lcSqlstring += StringTable.Get(407026);

                lcSqlstring += StringTable.Get(407097);

                lcSqlstring += StringTable.Get(407168);

                lcSqlstring += StringTable.Get(407231);

                lcSqlstring += StringTable.Get(407296);

                lcSqlstring += StringTable.Get(407327);

                lcSqlstring += StringTable.Get(407483);

                lcSqlstring += StringTable.Get(407600);

                lcSqlstring += StringTable.Get(407713);

                lcSqlstring += StringTable.Get(407820);

                lcSqlstring += StringTable.Get(407935);

                lcSqlstring += StringTable.Get(408081);

                lcSqlstring += StringTable.Get(408215);

                lcSqlstring += StringTable.Get(408363);

                lcSqlstring += StringTable.Get(404081);

                lcSqlstring += StringTable.Get(408462);

                lcSqlstring += StringTable.Get(408594);

                lcSqlstring += StringTable.Get(408724) + loLdcommon.gcFirmnumber + StringTable.Get(469);

                lcSqlstring += StringTable.Get(408821);

                lcSqlstring += StringTable.Get(409019) + tdTransactiondate.ToString(StringTable.Get(6761)) + StringTable.Get(6782) + lcSubbranchholist + lcSubbranchcodelist;

                if (tnAngleselection == 2 || tnAngleselection == 3 || tnAngleselection == 30) { lcSqlstring += StringTable.Get(406867); }

                lcSqlstring += StringTable.Get(281397);
                // Fragments 409128 to 409482 and then 381432 close this part of the tail. 381432
                // is the same fragment that ends the union in each base query.
                lcSqlstring += StringTable.Get(409128);

                lcSqlstring += StringTable.Get(409217);

                lcSqlstring += StringTable.Get(409304);

                lcSqlstring += StringTable.Get(409389);

                lcSqlstring += StringTable.Get(409482);

                lcSqlstring += StringTable.Get(381432);

                // The run from 324126 to 325883 contains one more firm clause, opened by 325710,
                // and no date or branch filter.
                lcSqlstring += StringTable.Get(324126);

                lcSqlstring += StringTable.Get(324161);

                lcSqlstring += StringTable.Get(324258);

                lcSqlstring += StringTable.Get(324359);

                lcSqlstring += StringTable.Get(324462);

                lcSqlstring += StringTable.Get(324563);

                lcSqlstring += StringTable.Get(324626);

                lcSqlstring += StringTable.Get(324707);

                lcSqlstring += StringTable.Get(324798);

                lcSqlstring += StringTable.Get(324889);

                lcSqlstring += StringTable.Get(324980);

                lcSqlstring += StringTable.Get(325071);

                lcSqlstring += StringTable.Get(325162);

                lcSqlstring += StringTable.Get(325253);

                lcSqlstring += StringTable.Get(325344);

                lcSqlstring += StringTable.Get(325435);

                lcSqlstring += StringTable.Get(325526);

                lcSqlstring += StringTable.Get(325617);

                lcSqlstring += StringTable.Get(325710) + loLdcommon.gcFirmnumber + StringTable.Get(469);

                lcSqlstring += StringTable.Get(325789);

                lcSqlstring += StringTable.Get(325820);

                lcSqlstring += StringTable.Get(325883);
                lcSqlstring += StringTable.Get(409577);

                lcSqlstring += StringTable.Get(409630);
                // Values 1 and 2 share one sequence here, and 1 adds 410787 and 410923 near its
                // end. Values 203 and 204, and the group 205, 206 and 3, each have their own
                // opener but keep 409877 and 410176 in the second and fourth positions. Value 30
                // matches the 205 group except for its last two fragments. Any other value adds
                // nothing.
                if (tnAngleselection == 1 || tnAngleselection == 2)
                {
                    lcSqlstring += StringTable.Get(409641);

                    lcSqlstring += StringTable.Get(409877);

                    lcSqlstring += StringTable.Get(409984);

                    lcSqlstring += StringTable.Get(410176);

                    lcSqlstring += StringTable.Get(410277);

                    lcSqlstring += StringTable.Get(410433);

                    lcSqlstring += StringTable.Get(410601);
                    if (tnAngleselection == 1)
                    {
                        lcSqlstring += StringTable.Get(410787);

                        lcSqlstring += StringTable.Get(410923);
                    }
                    lcSqlstring += StringTable.Get(411050);

                    lcSqlstring += StringTable.Get(411117);
                }
                else if (tnAngleselection == 203)
                {
                    lcSqlstring += StringTable.Get(411188);

                    lcSqlstring += StringTable.Get(409877);

                    lcSqlstring += StringTable.Get(411476);

                    lcSqlstring += StringTable.Get(410176);

                    lcSqlstring += StringTable.Get(411718);

                    lcSqlstring += StringTable.Get(411928);

                    lcSqlstring += StringTable.Get(412154);

                    lcSqlstring += StringTable.Get(412388);

                    lcSqlstring += StringTable.Get(412580);
                }
                else if (tnAngleselection == 204)
                {
                    lcSqlstring += StringTable.Get(412784);

                    lcSqlstring += StringTable.Get(409877);

                    lcSqlstring += StringTable.Get(413072);

                    lcSqlstring += StringTable.Get(410176);

                    lcSqlstring += StringTable.Get(413314);

                    lcSqlstring += StringTable.Get(413524);

                    lcSqlstring += StringTable.Get(413750);

                    lcSqlstring += StringTable.Get(413984);

                    lcSqlstring += StringTable.Get(414176);
                }
                else if (tnAngleselection == 205 || tnAngleselection == 206 || tnAngleselection == 3)
                {
                    lcSqlstring += StringTable.Get(414380);

                    lcSqlstring += StringTable.Get(409877);

                    lcSqlstring += StringTable.Get(414720);

                    lcSqlstring += StringTable.Get(410176);

                    lcSqlstring += StringTable.Get(415012);

                    lcSqlstring += StringTable.Get(415276);

                    lcSqlstring += StringTable.Get(415560);

                    lcSqlstring += StringTable.Get(415842);

                    lcSqlstring += StringTable.Get(416088);
                }
                else if (tnAngleselection == 30)
                {
                    lcSqlstring += StringTable.Get(414380);

                    lcSqlstring += StringTable.Get(409877);

                    lcSqlstring += StringTable.Get(414720);

                    lcSqlstring += StringTable.Get(410176);

                    lcSqlstring += StringTable.Get(415012);

                    lcSqlstring += StringTable.Get(415276);

                    lcSqlstring += StringTable.Get(415560);

                    lcSqlstring += StringTable.Get(416350);

                    lcSqlstring += StringTable.Get(416608);
                }
                // Values 3 and 30 also add 416882 after that block.
                if (tnAngleselection == 3 || tnAngleselection == 30)
                {
                    lcSqlstring += StringTable.Get(416882);
                }



                #region LastFinal
                // The LastFinal section begins with a fixed run of fragments that does not depend
                // on any parameter.
                lcSqlstring += StringTable.Get(253849);
                lcSqlstring += StringTable.Get(254013);
                lcSqlstring += StringTable.Get(254090);
                lcSqlstring += StringTable.Get(336491);
                lcSqlstring += StringTable.Get(254171);
                lcSqlstring += StringTable.Get(254260);
                lcSqlstring += StringTable.Get(254353);
                lcSqlstring += StringTable.Get(254448);
                lcSqlstring += StringTable.Get(254559);
                lcSqlstring += StringTable.Get(254678);
                lcSqlstring += StringTable.Get(254795);
                lcSqlstring += StringTable.Get(254912);
                lcSqlstring += StringTable.Get(255025);
                lcSqlstring += StringTable.Get(255138);
                lcSqlstring += StringTable.Get(255243);
                lcSqlstring += StringTable.Get(255344);
                lcSqlstring += StringTable.Get(255457);
                lcSqlstring += StringTable.Get(255558);
                lcSqlstring += StringTable.Get(255696);
                lcSqlstring += StringTable.Get(255834);
                lcSqlstring += StringTable.Get(255984);
                lcSqlstring += StringTable.Get(256134);
                lcSqlstring += StringTable.Get(256284);
                lcSqlstring += StringTable.Get(256434);
                lcSqlstring += StringTable.Get(256584);
                lcSqlstring += StringTable.Get(256752);
                lcSqlstring += StringTable.Get(256920);
                lcSqlstring += StringTable.Get(257064);
                lcSqlstring += StringTable.Get(257208);
                lcSqlstring += StringTable.Get(257364);
                lcSqlstring += StringTable.Get(257520);
                lcSqlstring += StringTable.Get(257664);
                lcSqlstring += StringTable.Get(257808);
                lcSqlstring += StringTable.Get(257952);

                lcSqlstring += StringTable.Get(417192);

                lcSqlstring += StringTable.Get(417319);
                lcSqlstring += StringTable.Get(336031);
                lcSqlstring += StringTable.Get(336142);
                lcSqlstring += StringTable.Get(336261);
                // Two separate ifs start this choice. For 1, the first block is added, and the
                // else-if chain after the second if then finds no match; for 2, only the second
                // block is added. Value 1, 203, 204 and the 205 group end with 417651 and 417694,
                // while 2 ends with 417751 and 417864. Any other value adds nothing.
                if (tnAngleselection == 1)
                {
                    lcSqlstring += StringTable.Get(417451);

                    lcSqlstring += StringTable.Get(339535);

                    lcSqlstring += StringTable.Get(339588);
                    lcSqlstring += StringTable.Get(417651);

                    lcSqlstring += StringTable.Get(417694);
                }
                if (tnAngleselection == 2)
                {
                    lcSqlstring += StringTable.Get(417451);

                    lcSqlstring += StringTable.Get(339535);

                    lcSqlstring += StringTable.Get(339588);

                    lcSqlstring += StringTable.Get(417751);

                    lcSqlstring += StringTable.Get(417864);
                }
                else if (tnAngleselection == 203)
                {

                    // 203, 204 and the 205 group open with 418062 and 418198. They differ only in
                    // the pair before the shared ending: 339645/339760, 339950/340065 and
                    // 340255/340437. Within the 205 group, 3 and 30 insert 418957.
                    lcSqlstring += StringTable.Get(418062);

                    lcSqlstring += StringTable.Get(418198);

                    lcSqlstring += StringTable.Get(418295);

                    lcSqlstring += StringTable.Get(418390);

                    lcSqlstring += StringTable.Get(418485);

                    lcSqlstring += StringTable.Get(339645);

                    lcSqlstring += StringTable.Get(339760);
                    lcSqlstring += StringTable.Get(417651);

                    lcSqlstring += StringTable.Get(417694);
                }
                else if (tnAngleselection == 204)
                {
                    lcSqlstring += StringTable.Get(418062);

                    lcSqlstring += StringTable.Get(418198);

                    lcSqlstring += StringTable.Get(418295);

                    lcSqlstring += StringTable.Get(418390);

                    lcSqlstring += StringTable.Get(418485);

                    lcSqlstring += StringTable.Get(339950);

                    lcSqlstring += StringTable.Get(340065);
                    lcSqlstring += StringTable.Get(417651);

                    lcSqlstring += StringTable.Get(417694);
                }
                else if (tnAngleselection == 205 || tnAngleselection == 206 || tnAngleselection == 3 || tnAngleselection == 30)
                {
                    lcSqlstring += StringTable.Get(418062);

                    lcSqlstring += StringTable.Get(418198);
                    if (tnAngleselection == 3 || tnAngleselection == 30)
                    {
                        lcSqlstring += StringTable.Get(418957);
                    }
                    lcSqlstring += StringTable.Get(418295);

                    lcSqlstring += StringTable.Get(418390);

                    lcSqlstring += StringTable.Get(418485);

                    lcSqlstring += StringTable.Get(340255);

                    lcSqlstring += StringTable.Get(340437);
                    lcSqlstring += StringTable.Get(417651);
                    lcSqlstring += StringTable.Get(417694);
                }

                // These fragments are appended for every value.
                lcSqlstring += StringTable.Get(419064);

                lcSqlstring += StringTable.Get(419206);

                lcSqlstring += StringTable.Get(339008);

                lcSqlstring += StringTable.Get(419430);

                lcSqlstring += StringTable.Get(419580);

                lcSqlstring += StringTable.Get(419792);

                lcSqlstring += StringTable.Get(419881);

                lcSqlstring += StringTable.Get(420013);

                lcSqlstring += StringTable.Get(420163);

                lcSqlstring += StringTable.Get(420309);

                lcSqlstring += StringTable.Get(420451);

                lcSqlstring += StringTable.Get(420576);
                // Each branch of this choice holds two firm clauses, opened by 347760 and 348562.
                // In the 1/2 branch, after 421294, value 2 adds a run of six fragments and value 1
                // a run of four. 203 and the 205 group share opener 350379 and 423790 to 424216.
                // 204 opens with 353429, which the 205 group also uses later in its sequence.
                if (tnAngleselection == 1 || tnAngleselection == 2)
                {
                    lcSqlstring += StringTable.Get(347693);

                    lcSqlstring += StringTable.Get(347760) + loLdcommon.gcFirmnumber + StringTable.Get(469);

                    lcSqlstring += StringTable.Get(420710);

                    lcSqlstring += StringTable.Get(420906);

                    lcSqlstring += StringTable.Get(348562) + loLdcommon.gcFirmnumber + StringTable.Get(469);

                    lcSqlstring += StringTable.Get(420995);

                    lcSqlstring += StringTable.Get(421189);

                    lcSqlstring += StringTable.Get(421294);
                    if (tnAngleselection == 2)
                    {
                        lcSqlstring += StringTable.Get(421500);

                        lcSqlstring += StringTable.Get(421613);
                        lcSqlstring += StringTable.Get(421833);

                        lcSqlstring += StringTable.Get(422047);

                        lcSqlstring += StringTable.Get(422791);

                        lcSqlstring += StringTable.Get(422941);
                    }
                    if (tnAngleselection == 1)
                    {
                        lcSqlstring += StringTable.Get(423099);

                        lcSqlstring += StringTable.Get(423196);

                        lcSqlstring += StringTable.Get(423406);

                        lcSqlstring += StringTable.Get(423592);
                    }
                }
                else if (tnAngleselection == 203)
                {
                    lcSqlstring += StringTable.Get(350379);

                    lcSqlstring += StringTable.Get(423790);

                    lcSqlstring += StringTable.Get(424006);

                    lcSqlstring += StringTable.Get(424216);

                    lcSqlstring += StringTable.Get(424420);

                    lcSqlstring += StringTable.Get(424614);

                    lcSqlstring += StringTable.Get(424820);

                    lcSqlstring += StringTable.Get(425028);

                    lcSqlstring += StringTable.Get(425248);

                    lcSqlstring += StringTable.Get(347760) + loLdcommon.gcFirmnumber + StringTable.Get(469);

                    lcSqlstring += StringTable.Get(425323);

                    lcSqlstring += StringTable.Get(420906);

                    lcSqlstring += StringTable.Get(348562) + loLdcommon.gcFirmnumber + StringTable.Get(469);

                    lcSqlstring += StringTable.Get(425579);

                    lcSqlstring += StringTable.Get(421189);

                    lcSqlstring += StringTable.Get(425831);

                    lcSqlstring += StringTable.Get(421500);

                    lcSqlstring += StringTable.Get(426087);

                    lcSqlstring += StringTable.Get(426359);

                    lcSqlstring += StringTable.Get(426623);
                }
                else if (tnAngleselection == 204)
                {

                    lcSqlstring += StringTable.Get(353429);

                    lcSqlstring += StringTable.Get(426971);

                    lcSqlstring += StringTable.Get(427187);

                    lcSqlstring += StringTable.Get(427397);

                    lcSqlstring += StringTable.Get(427601);

                    lcSqlstring += StringTable.Get(427795);

                    lcSqlstring += StringTable.Get(428001);

                    lcSqlstring += StringTable.Get(428209);

                    lcSqlstring += StringTable.Get(352140);

                    lcSqlstring += StringTable.Get(347760) + loLdcommon.gcFirmnumber + StringTable.Get(469);

                    lcSqlstring += StringTable.Get(428429);

                    lcSqlstring += StringTable.Get(428685);

                    lcSqlstring += StringTable.Get(348562) + loLdcommon.gcFirmnumber + StringTable.Get(469);

                    lcSqlstring += StringTable.Get(428766);

                    lcSqlstring += StringTable.Get(429018);

                    lcSqlstring += StringTable.Get(429115);

                    lcSqlstring += StringTable.Get(421189);

                    lcSqlstring += StringTable.Get(429379);

                    lcSqlstring += StringTable.Get(421500);

                    lcSqlstring += StringTable.Get(429635);

                    lcSqlstring += StringTable.Get(429907);

                    lcSqlstring += StringTable.Get(430171);

                }
                else if (tnAngleselection == 205 || tnAngleselection == 206 || tnAngleselection == 3 || tnAngleselection == 30)
                {

                    lcSqlstring += StringTable.Get(350379);

                    lcSqlstring += StringTable.Get(423790);

                    lcSqlstring += StringTable.Get(424006);

                    lcSqlstring += StringTable.Get(424216);

                    lcSqlstring += StringTable.Get(430519);

                    lcSqlstring += StringTable.Get(430713);

                    lcSqlstring += StringTable.Get(424820);

                    lcSqlstring += StringTable.Get(425028);
                    if (tnAngleselection == 3 || tnAngleselection == 30)
                    {
                        lcSqlstring += StringTable.Get(422341);
                    }
                    lcSqlstring += StringTable.Get(353429);

                    lcSqlstring += StringTable.Get(430919);

                    lcSqlstring += StringTable.Get(431187);

                    lcSqlstring += StringTable.Get(431447);

                    lcSqlstring += StringTable.Get(431699);

                    lcSqlstring += StringTable.Get(431947);

                    lcSqlstring += StringTable.Get(428001);

                    lcSqlstring += StringTable.Get(428209);
                    if (tnAngleselection == 3 || tnAngleselection == 30)
                    {
                        lcSqlstring += StringTable.Get(432211);
                    }
                    // This choice pairs 205 with 3 on 432377, and 206 with 30 on 432444. Values 3
                    // and 30 also add 422341 and 432211 in this branch.
                    if (tnAngleselection == 205 || tnAngleselection == 3)
                    {
                        lcSqlstring += StringTable.Get(432377);
                    }
                    else
                    {
                        lcSqlstring += StringTable.Get(432444);
                    }

                    lcSqlstring += StringTable.Get(347760) + loLdcommon.gcFirmnumber + StringTable.Get(469);

                    lcSqlstring += StringTable.Get(432513);

                    lcSqlstring += StringTable.Get(420906);

                    lcSqlstring += StringTable.Get(348562) + loLdcommon.gcFirmnumber + StringTable.Get(469);

                    lcSqlstring += StringTable.Get(432813);

                    lcSqlstring += StringTable.Get(421189);

                    lcSqlstring += StringTable.Get(433107);

                    lcSqlstring += StringTable.Get(421500);

                    lcSqlstring += StringTable.Get(433413);

                    lcSqlstring += StringTable.Get(433737);

                    lcSqlstring += StringTable.Get(434051);
                }
                // Another long run is shared by every value, up to 434518.
                lcSqlstring += StringTable.Get(359798);

                lcSqlstring += StringTable.Get(359883);

                lcSqlstring += StringTable.Get(359990);

                lcSqlstring += StringTable.Get(360089);

                lcSqlstring += StringTable.Get(360210);

                lcSqlstring += StringTable.Get(360337);

                lcSqlstring += StringTable.Get(360450);

                lcSqlstring += StringTable.Get(360567);

                lcSqlstring += StringTable.Get(360713);

                lcSqlstring += StringTable.Get(261496);

                lcSqlstring += StringTable.Get(360843);

                lcSqlstring += StringTable.Get(360950);

                lcSqlstring += StringTable.Get(261787);

                lcSqlstring += StringTable.Get(361045);

                lcSqlstring += StringTable.Get(361158);

                lcSqlstring += StringTable.Get(262108);

                lcSqlstring += StringTable.Get(361265);

                lcSqlstring += StringTable.Get(361372);

                lcSqlstring += StringTable.Get(262407);

                lcSqlstring += StringTable.Get(361475);

                lcSqlstring += StringTable.Get(361598);

                lcSqlstring += StringTable.Get(262781);

                lcSqlstring += StringTable.Get(361732);

                lcSqlstring += StringTable.Get(361855);

                lcSqlstring += StringTable.Get(263163);

                lcSqlstring += StringTable.Get(361997);

                lcSqlstring += StringTable.Get(362124);

                lcSqlstring += StringTable.Get(263570);

                lcSqlstring += StringTable.Get(362278);

                lcSqlstring += StringTable.Get(362424);

                lcSqlstring += StringTable.Get(264003);

                lcSqlstring += StringTable.Get(264120);

                lcSqlstring += StringTable.Get(264264);

                lcSqlstring += StringTable.Get(264428);

                lcSqlstring += StringTable.Get(264553);

                lcSqlstring += StringTable.Get(264701);

                lcSqlstring += StringTable.Get(264877);

                lcSqlstring += StringTable.Get(264994);

                lcSqlstring += StringTable.Get(265142);

                lcSqlstring += StringTable.Get(265310);

                lcSqlstring += StringTable.Get(265444);

                lcSqlstring += StringTable.Get(265596);

                lcSqlstring += StringTable.Get(265784);

                lcSqlstring += StringTable.Get(265905);

                lcSqlstring += StringTable.Get(266059);

                lcSqlstring += StringTable.Get(266229);

                lcSqlstring += StringTable.Get(266350);

                lcSqlstring += StringTable.Get(266498);

                lcSqlstring += StringTable.Get(135152);

                lcSqlstring += StringTable.Get(434453);

                lcSqlstring += StringTable.Get(434518);
                // An extra condition is added only when tnOnlyError is 1. Each value handled here
                // starts with 434631; 1 then adds 434740, 2 adds 434839, and 203 to 206 add 434942
                // and 435047. For 3, 30 or any other value, the flag changes nothing.
                if (tnOnlyError == 1)
                {
                    if (tnAngleselection == 1)
                    {
                        lcSqlstring += StringTable.Get(434631);

                        lcSqlstring += StringTable.Get(434740);
                    }
                    if (tnAngleselection == 2)
                    {
                        lcSqlstring += StringTable.Get(434631);

                        lcSqlstring += StringTable.Get(434839);
                    }
                    else if (tnAngleselection == 203 || tnAngleselection == 204 || tnAngleselection == 205 || tnAngleselection == 206)
                    {
                        lcSqlstring += StringTable.Get(434631);

                        lcSqlstring += StringTable.Get(434942);

                        lcSqlstring += StringTable.Get(435047);
                    }
                }

                // These closing fragments are appended for every value, after the optional error
                // condition.
                lcSqlstring += StringTable.Get(362590);

                lcSqlstring += StringTable.Get(435150);

                lcSqlstring += StringTable.Get(435207);

                #endregion
                #endregion
                // The finished text becomes the adapter's select command on the connection checked
                // at entry. The adapter is kept in loLdcommon.moDataadapter, and the finally block
                // disposes whatever adapter is held there.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstring, loLdcommon.gcConn);
                // Fill leaves a connection open if it was already open, as this one is, so it is
                // closed explicitly afterwards.
                loLdcommon.moDataadapter.Fill(loDt);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                #region Common
                // The text is cleared only after a successful Fill. A failure earlier leaves it
                // set, so the catch block can pass the full or partly built query to the error
                // log.
                lcSqlstring = null;
                #endregion
                // gcErrormessage is set on success too: fragment 36669 followed by the row count,
                // so 12 rows end the message with "12" and an empty result ends it with "0". A
                // non-empty message therefore does not mean failure; the null return does.
                loLdcommon.gcErrormessage = StringTable.Get(36669) + loDt.Rows.Count.ToString();
                return loDt;
            }
            catch (Exception ex)
            {
                #region Common
                string lcErrorInFileName = string.Empty;
                // A location is taken from the stack trace. If the 36676 pattern matches at a
                // position above 0, everything from six characters past the start of the match is
                // kept. No match, or a match at position 0, leaves lcErrorInFileName empty.
                if (Regex.IsMatch(ex.StackTrace, StringTable.Get(36676)))
                {
                    if (Regex.Match(ex.StackTrace, StringTable.Get(36676)).Index > 0)
                        lcErrorInFileName = ex.StackTrace.Substring(Regex.Match(ex.StackTrace, StringTable.Get(36676)).Index + 6);
                }

                // The message is laid out as fragment 36687, the exception text, a line break,
                // fragment 36734, this method's name from reflection, fragment 36753, and then the
                // extracted stack text.
                loLdcommon.gcErrormessage = StringTable.Get(36687) + ex.Message + Environment.NewLine + StringTable.Get(36734)
                 + MethodBase.GetCurrentMethod().Name + StringTable.Get(36753) + lcErrorInFileName;
                #endregion
                // The connection is closed here as well because an exception can come after the
                // open check passed, for example from Fill.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The log call receives fragment 435260, the stack trace, the message just built,
                // the firm number, the user id joined directly to the login IP address with no
                // separator, and whatever query text had been built.
                loLdcommon.WriteToErrorLog(StringTable.Get(435260), ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlstring);
                // Null, not an empty table, signals failure, and the details are in
                // gcErrormessage.
                return null;
            }
            finally
            {
                #region Common
                // This runs after every return, including the two early ones. On those early
                // returns no adapter was created here, so only one already held in the field is
                // disposed.
                if (loLdcommon.moDataadapter != null)
                {
                    loLdcommon.moDataadapter.Dispose();
                }
                loLdcommon.moDataadapter = null;
                // The connection is disposed and set to null on every path, success included.
                // After any call loLdcommon.gcConn is null, so a caller must assign and open a new
                // connection before calling this again or running other code that reads gcConn.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
                #endregion

            }
        }
    }
}
