/*
 * Builds one large Oracle SQL text for the demat register and returns the rows it yields as a
 * DataTable, or null on any failure. Fixed SQL fragments come from Variables.GetString and are
 * joined with values taken from the caller's arguments and from the session object loLdcommon. The
 * flow runs in order: guard checks, a branch-scope condition, a transaction-type number and status
 * pair, a filter condition, then the query text, whose shape depends on tnAngleselection and
 * tlIgnoredate. The query is run through an OracleDataAdapter on loLdcommon.gcConn. loLdcommon is
 * shared state: it supplies the open connection, receives the result or error text in
 * gcErrormessage, and loses both its adapter and its connection in the finally block, so each call
 * needs a freshly assigned open connection.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;

namespace commonregister
{
	
	public partial class Register : BLL.BllDisposable
	{
		/// <summary>
		/// Returns null whenever it cannot produce rows, and the reason is then in
		/// loLdcommon.gcErrormessage. tnAngleselection equal to 2 adds a prefix and extra
		/// fragments. tcSettlementfilter must be non-empty and is spliced into the text as given,
		/// so it must already be a valid SQL fragment. tcScripfilter and tcClientfilter are
		/// optional. tlIgnoredate set to true drops both date bounds.
		/// </summary>
		public DataTable getDematregister(int tnAngleselection, string tcSettlementfilter, string tcTransactiontype, Ldcommon.ldclasslibrary loLdcommon, DateTime tdStartdate, DateTime tdEnddate, string tcScripfilter, string tcClientfilter, bool tlIgnoredate)
		{
			// Declared and initialised before the try so the catch block can pass whatever text
			// was built so far, possibly empty, to WriteToErrorLog.
			string lcSql = string.Empty;
			// Branch-scope condition appended after the other filters in both halves of the query;
			// it stays empty when no branch rule applies, which adds no restriction.
			string lcCommonSubbranchcode;
			string lcAllSubbranchcode;
			// The transaction-type number and status always form a pair, with the status the
			// negative of the number, and both stay 0 when the type matches none of the known
			// values.
			int lnTransactiontypenumber;
			int lnTransactiontypestatus;
			// Accumulates the type, scrip and client conditions in that order; it is used either
			// in the prefix or in the two main parts, never both.
			string lcFiltercondition;
			DataTable loDematregister;
			try
			{
				
				// The caller must open the connection first; this guard does not close anything
				// because the connection is not open.
				if (loLdcommon.gcConn.State != ConnectionState.Open)
				{
					loLdcommon.gcErrormessage = Variables.GetString(1);
					return null;
				}
				// A 32-bit process on a 64-bit OS is refused before any SQL is built, and the open
				// connection is closed before returning null.
				if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
				{
					loLdcommon.gcErrormessage = Variables.GetString(205);
					
					if (loLdcommon.gcConn.State == ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
					return null;
				}

				// The settlement filter is required because it is inserted unconditionally at
				// three places in the query text.
				if (string.IsNullOrEmpty(tcSettlementfilter))
				{
					loLdcommon.gcErrormessage = Variables.GetString(326);
					
					if (loLdcommon.gcConn.State == ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
					return null;
				}

				// Both conditions start empty; unless gcBranchid starts with the value from
				// GetString(411) and differs from GetString(414), lcCommonSubbranchcode stays
				// empty.
				lcCommonSubbranchcode = "";
				lcAllSubbranchcode = "";

				// First
				if (loLdcommon.gcBranchid.Substring(0, 1) == Variables.GetString(411))
				{
					// Not first HO/Sub
					if (loLdcommon.gcBranchid != Variables.GetString(414))
					{
						// With gnSubho equal to 1 the condition comes from the gaSubbranchho list
						// or from the firm and user fragment; otherwise it names the single
						// gcBranchcode.
						if (loLdcommon.gnSubho == 1)
						{

							// A literal list is built only when gaSubbranchho has at most 75
							// entries or the login is individual; otherwise the firm and user
							// based fragment is used instead.
							if (loLdcommon.gaSubbranchho.Length <= 75 | loLdcommon.gnIndividuallogin == 1)
							{
								lcCommonSubbranchcode = Variables.GetString(425);
								// Each entry is escaped and wrapped between the fragments from
								// GetString(438) and GetString(469). A separator follows when the
								// next entry is non-blank, and a closing fragment follows when the
								// next entry is blank or absent. For example, with entries
								// {"A","B","  ","C"}, the loop emits A, separator, B, closer, then
								// breaks, so "C" is never read.
								for (int i = 0; i < loLdcommon.gaSubbranchho.Length; i++)
								{
									lcCommonSubbranchcode += Variables.GetString(438) + EscapeSqlLiteral(loLdcommon.gaSubbranchho[i]) + Variables.GetString(469);

									// This test is true only when a next element exists, that is
									// when i is below Length - 1.
									if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
									{
										// A whitespace-only entry counts as the end of the list;
										// the list is closed here and the loop stops.
										if (loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty)
										{
											lcCommonSubbranchcode += Variables.GetString(474);
										}
										else
										{
											lcCommonSubbranchcode += Variables.GetString(483);
											break;
										}
									}
									else
									{
										// The last array element always gets the closing fragment,
										// with no separator after it.
										lcCommonSubbranchcode += Variables.GetString(483);
									}
								}

								if (loLdcommon.gnFamilyfilter == 1 | loLdcommon.gnSubFamilyfilter == 1 | loLdcommon.gnDealerfilter == 1 | loLdcommon.gnTeamleaderfilter == 1 | loLdcommon.gnIntroducerfilter == 1 | loLdcommon.gnRelationshipfilter == 1 | loLdcommon.gnCurDealerfilter == 1 | loLdcommon.gnCrossdealerfilter == 1)
								{
									lcAllSubbranchcode += Variables.GetString(425);

									for (int i = 0; i < loLdcommon.gaSubbranchcode.Length; i++)
									{

										if (loLdcommon.gnFamilyfilter == 1)
										{
											lcAllSubbranchcode+= Variables.GetString(486) + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + Variables.GetString(469);
										}
										else if (loLdcommon.gnSubFamilyfilter == 1)
										{
											lcAllSubbranchcode+= Variables.GetString(519) + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + Variables.GetString(469);
										}
										else if (loLdcommon.gnDealerfilter == 1)
										{
											lcAllSubbranchcode+= Variables.GetString(558) + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + Variables.GetString(469);
										}
										else if (loLdcommon.gnCurDealerfilter == 1)
										{
											lcAllSubbranchcode+= Variables.GetString(599) + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + Variables.GetString(469);
										}
										else if (loLdcommon.gnCrossdealerfilter == 1)
										{
											lcAllSubbranchcode+= Variables.GetString(558) + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + Variables.GetString(648) + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + Variables.GetString(469);
										}
										else if (loLdcommon.gnTeamleaderfilter == 1)
										{
											lcAllSubbranchcode+= Variables.GetString(705) + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + Variables.GetString(469);
										}
										else if (loLdcommon.gnIntroducerfilter == 1)
										{
											lcAllSubbranchcode+= Variables.GetString(748) + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + Variables.GetString(469);
										}
										else
										{
											lcAllSubbranchcode+= Variables.GetString(799) + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[i]) + Variables.GetString(469);
										}
										if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
										{
											if (loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty)
											{
												lcAllSubbranchcode += Variables.GetString(474);
											}
											else
											{
												lcAllSubbranchcode += Variables.GetString(483);
												break;
											}
										}
										else
										{
											lcAllSubbranchcode += Variables.GetString(483);
										}
									}
								}
							}
							else
							{
								// A54 Ho-Sub Optimisation
								lcCommonSubbranchcode = Variables.GetString(854);

								// Both firm number and user id are escaped before being placed
								// between the fixed fragments, and the whole condition is then
								// closed by GetString(1160).
								lcCommonSubbranchcode +=
								    Variables.GetString(1026) +
								    EscapeSqlLiteral(loLdcommon.gcFirmnumber) +
								    Variables.GetString(1099) +
								    EscapeSqlLiteral(loLdcommon.gcUserid) +
								    Variables.GetString(469);

								lcCommonSubbranchcode += Variables.GetString(1160);
							}
						}
						else
						{
							// Common HO/Sub
							lcCommonSubbranchcode = Variables.GetString(1245) + EscapeSqlLiteral(loLdcommon.gcBranchcode) + Variables.GetString(469);
						}
					}
				}

				// GET TRANSACTION TYPE CODE
				lnTransactiontypenumber = 0;
				lnTransactiontypestatus = 0;

				// Two different type strings, GetString(1284) and GetString(1371), both map to 2
				// and -2.
				if (tcTransactiontype == Variables.GetString(1284) || tcTransactiontype == Variables.GetString(1371))
				{
					lnTransactiontypenumber = 2;
					lnTransactiontypestatus = -2;
				}
				else if (tcTransactiontype == Variables.GetString(1402))
				{
					lnTransactiontypenumber = 3;
					lnTransactiontypestatus = -3;
				}
				else if (tcTransactiontype == Variables.GetString(1313))
				{
					lnTransactiontypenumber = 4;
					lnTransactiontypestatus = -4;
				}
				else if (tcTransactiontype == Variables.GetString(1413))
				{
					lnTransactiontypenumber = 5;
					lnTransactiontypestatus = -5;
				}
				else if (tcTransactiontype == Variables.GetString(1435))
				{
					lnTransactiontypenumber = 1;
					lnTransactiontypestatus = -1;
				}
				else if (tcTransactiontype == Variables.GetString(1489))
				{
					lnTransactiontypenumber = 9;
					lnTransactiontypestatus = -9;
				}
				else if (tcTransactiontype == Variables.GetString(1342))
				{
					lnTransactiontypenumber = 7;
					lnTransactiontypestatus = -7;
				}
				else if (tcTransactiontype == Variables.GetString(1498))
				{
					lnTransactiontypenumber = 10;
					lnTransactiontypestatus = -10;
				}
				else if (tcTransactiontype == Variables.GetString(1424))
				{
					lnTransactiontypenumber = 11;
					lnTransactiontypestatus = -11;
				}
				else if (tcTransactiontype == Variables.GetString(1507))
				{
					// This match gives the same 0 and 0 as an unmatched type, so the two cannot be
					// told apart later.
					lnTransactiontypenumber = 0;
					lnTransactiontypestatus = 0;
				}
				else if (tcTransactiontype == Variables.GetString(1520))
				{
					lnTransactiontypenumber = 13;
					lnTransactiontypestatus = -13;
				}
				else if (tcTransactiontype == Variables.GetString(1462))
				{
					lnTransactiontypenumber = 14;
					lnTransactiontypestatus = -14;
				}
				else if (tcTransactiontype == Variables.GetString(1545))
				{
					lnTransactiontypenumber = 15;
					lnTransactiontypestatus = -15;
				}

				lcFiltercondition = "";

				// Every type except the one equal to GetString(1570) adds the pair. For example, a
				// type matching GetString(1402) writes "3" and "-3" as decimal text between the
				// fixed fragments.
				if (tcTransactiontype != Variables.GetString(1570))
				{
					lcFiltercondition = Variables.GetString(1577) + lnTransactiontypenumber.ToString() + Variables.GetString(1634) + lnTransactiontypestatus.ToString() + Variables.GetString(483);
				}
				if (!string.IsNullOrEmpty(tcScripfilter))
				{
					// The scrip value is escaped first, then each occurrence of GetString(1720) is
					// replaced by GetString(1723), so the replacement text itself is not escaped.
					lcFiltercondition = lcFiltercondition + Variables.GetString(1675) + EscapeSqlLiteral(tcScripfilter).Replace(Variables.GetString(1720), Variables.GetString(1723)) + Variables.GetString(1766);
				}

				if (!string.IsNullOrEmpty(tcClientfilter))
				{
					// The client filter goes through the same escape-then-replace step but uses
					// the replacement GetString(1824), so its substitution can differ from the
					// scrip filter's.
					lcFiltercondition = lcFiltercondition + Variables.GetString(1773) + EscapeSqlLiteral(tcClientfilter).Replace(Variables.GetString(1720), Variables.GetString(1824)) + Variables.GetString(1766);
				}
				lcSql = string.Empty;
				// In this mode the settlement filter and the whole filter condition go into the
				// prefix, and lcFiltercondition is then emptied so the later appends at the two
				// main parts add nothing.
				if (tnAngleselection == 2)
				{
					lcSql += Variables.GetString(1873);
					lcSql += Variables.GetString(1918);

					lcSql += Variables.GetString(1965);
					lcSql += Variables.GetString(2076);
					lcSql = lcSql + Variables.GetString(2139) + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + Variables.GetString(469);
					lcSql +=
						Variables.GetString(2226)+
						tcSettlementfilter+
						lcFiltercondition;
					lcSql += Variables.GetString(2229);
					lcSql += Variables.GetString(2250);
					lcFiltercondition = string.Empty;
				}
				else
				{
					// This is an assignment, not an append, so in this mode the query text starts
					// with this fragment alone.
					lcSql = Variables.GetString(2275);
				}
				// The first main part is built from fixed fragments with the escaped firm number
				// inserted twice, at the GetString(4873) and GetString(5639) positions.
				lcSql += Variables.GetString(2298);
				lcSql += Variables.GetString(2347);
				lcSql += Variables.GetString(2406);
				lcSql += Variables.GetString(2495);
				lcSql += Variables.GetString(2546);
				lcSql += Variables.GetString(2643);
				lcSql += Variables.GetString(2734);
				lcSql += Variables.GetString(2815);
				lcSql += Variables.GetString(2900);
				lcSql += Variables.GetString(2981);
				lcSql += Variables.GetString(3060);
				lcSql += Variables.GetString(3139);
				lcSql += Variables.GetString(3218);
				lcSql += Variables.GetString(3309);
				lcSql += Variables.GetString(3388);
				lcSql += Variables.GetString(3459);
				lcSql += Variables.GetString(3530);
				lcSql += Variables.GetString(3601);
				lcSql += Variables.GetString(3664);
				lcSql += Variables.GetString(3763);
				lcSql += Variables.GetString(3862);
				lcSql += Variables.GetString(3933);
				lcSql += Variables.GetString(4028);
				lcSql += Variables.GetString(4184);
				lcSql += Variables.GetString(4283);
				lcSql += Variables.GetString(4378);
				lcSql += Variables.GetString(4473);
				lcSql += Variables.GetString(4506);
				lcSql += Variables.GetString(4607);
				lcSql += Variables.GetString(4678);
				lcSql += Variables.GetString(4719);
				lcSql += Variables.GetString(4792);
				lcSql = lcSql + Variables.GetString(4873) + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + Variables.GetString(469);
				lcSql += Variables.GetString(4958);
				lcSql += Variables.GetString(5088);
				lcSql += Variables.GetString(5209);
				lcSql += Variables.GetString(4473);
				lcSql += Variables.GetString(5268);
				lcSql += Variables.GetString(5367);
				lcSql += Variables.GetString(5440);
				lcSql += Variables.GetString(5479);
				lcSql += Variables.GetString(5556);
				lcSql = lcSql + Variables.GetString(5639) + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + Variables.GetString(469);
				lcSql += Variables.GetString(5726);
				lcSql += Variables.GetString(5858);
				lcSql += Variables.GetString(5979);
				lcSql += Variables.GetString(6038);
				lcSql += Variables.GetString(6141);
				lcSql += Variables.GetString(6232);
				lcSql += Variables.GetString(6325);

				// The same two fragments are added in the first and second parts, only when
				// tnAngleselection is 2.
				if (tnAngleselection == 2)
				{
					lcSql += Variables.GetString(6368);
					lcSql += Variables.GetString(6427);
				}

				// The first part's condition puts the firm number and the settlement filter first,
				// then the filter condition, then the branch scope.
				lcSql = lcSql + Variables.GetString(6542) + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + Variables.GetString(469) + tcSettlementfilter;
				lcSql = lcSql + Variables.GetString(6613) + lcFiltercondition + lcCommonSubbranchcode;

				// Both bounds use the same format string GetString(6761); when tlIgnoredate is
				// true neither bound is added and the first part has no date limit.
				if (!tlIgnoredate)
				{
					lcSql = lcSql + Variables.GetString(6680) + tdStartdate.ToString(Variables.GetString(6761)) + Variables.GetString(6782);
					lcSql = lcSql + Variables.GetString(6817) + tdEnddate.ToString(Variables.GetString(6761)) + Variables.GetString(6782);
				}

				// The second part repeats most fragments of the first; a few are swapped, for
				// example GetString(6999) in place of GetString(2546) and GetString(7104) and
				// GetString(7199) in place of GetString(3933) and GetString(4028).
				lcSql += Variables.GetString(6898);
				lcSql += Variables.GetString(6925);
				lcSql += Variables.GetString(6986);
				lcSql += Variables.GetString(2298);
				lcSql += Variables.GetString(2347);
				lcSql += Variables.GetString(2406);
				lcSql += Variables.GetString(2495);
				lcSql += Variables.GetString(6999);
				lcSql += Variables.GetString(2643);
				lcSql += Variables.GetString(2734);
				lcSql += Variables.GetString(2815);
				lcSql += Variables.GetString(2900);
				lcSql += Variables.GetString(2981);
				lcSql += Variables.GetString(3060);
				lcSql += Variables.GetString(3139);
				lcSql += Variables.GetString(3218);
				lcSql += Variables.GetString(3309);
				lcSql += Variables.GetString(3388);
				lcSql += Variables.GetString(3459);
				lcSql += Variables.GetString(3530);
				lcSql += Variables.GetString(3601);
				lcSql += Variables.GetString(3664);
				lcSql += Variables.GetString(3763);
				lcSql += Variables.GetString(3862);
				lcSql += Variables.GetString(7104);
				lcSql += Variables.GetString(7199);
				lcSql += Variables.GetString(4184);
				lcSql += Variables.GetString(4283);
				lcSql += Variables.GetString(4378);
				lcSql += Variables.GetString(4473);
				lcSql += Variables.GetString(4506);
				lcSql += Variables.GetString(4607);
				lcSql += Variables.GetString(4678);
				lcSql += Variables.GetString(4719);
				lcSql += Variables.GetString(7355);
				// The firm number is escaped here as at every insertion point, so quotes in it
				// cannot end the literal early.
				lcSql = lcSql + Variables.GetString(7426) + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + Variables.GetString(469);
				lcSql += Variables.GetString(7525);
				lcSql += Variables.GetString(7669);
				lcSql += Variables.GetString(7805);
				lcSql += Variables.GetString(4473);
				lcSql += Variables.GetString(5268);
				lcSql += Variables.GetString(5367);
				lcSql += Variables.GetString(5440);
				lcSql += Variables.GetString(7866);
				lcSql += Variables.GetString(4792);
				lcSql = lcSql + Variables.GetString(4873) + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + Variables.GetString(469);
				lcSql += Variables.GetString(4958);
				lcSql += Variables.GetString(7941);
				lcSql += Variables.GetString(8060);
				lcSql += Variables.GetString(6038);
				lcSql += Variables.GetString(6141);
				lcSql += Variables.GetString(6232);
				lcSql += Variables.GetString(6325);

				if (tnAngleselection == 2)
				{
					lcSql += Variables.GetString(6368);
					lcSql += Variables.GetString(6427);
				}

				lcSql = lcSql + Variables.GetString(6542) + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + Variables.GetString(469);
				lcSql = lcSql + Variables.GetString(8121) + tcSettlementfilter + lcCommonSubbranchcode;
				if (!tlIgnoredate)
				{
					lcSql = lcSql + Variables.GetString(8182) + tdStartdate.ToString(Variables.GetString(6761)) + Variables.GetString(6782);
					lcSql = lcSql + Variables.GetString(8261) + tdEnddate.ToString(Variables.GetString(6761)) + Variables.GetString(6782);
				}
				// This adds nothing when tnAngleselection is 2, because the condition was cleared
				// after it went into the prefix.
				lcSql += lcFiltercondition;
				lcSql += Variables.GetString(6898);
				lcSql += Variables.GetString(8340);
				lcSql += Variables.GetString(8397);
				lcSql += Variables.GetString(8527);
				lcSql += Variables.GetString(8640);
				lcSql += Variables.GetString(8753);
				lcSql += Variables.GetString(8868);
				lcSql += Variables.GetString(9008);
				lcSql += Variables.GetString(9085);
				lcSql += Variables.GetString(9212);
				lcSql += Variables.GetString(9303);
				lcSql += Variables.GetString(9414);
				lcSql += Variables.GetString(9497);
				lcSql += Variables.GetString(9614);
				lcSql += Variables.GetString(9707);
				lcSql += Variables.GetString(9808);
				lcSql += Variables.GetString(9913);
				lcSql += Variables.GetString(10022);
				lcSql += Variables.GetString(10133);
				lcSql += Variables.GetString(10260);
				lcSql += Variables.GetString(10396);
				lcSql += Variables.GetString(10509);
				lcSql += Variables.GetString(10622);
				lcSql += Variables.GetString(10731);
				lcSql += Variables.GetString(10840);
				lcSql += Variables.GetString(10941);
				lcSql += Variables.GetString(11038);
				lcSql += Variables.GetString(11147);
				lcSql += Variables.GetString(11244);
				lcSql += Variables.GetString(11378);
				lcSql += Variables.GetString(11512);
				lcSql += Variables.GetString(11658);
				lcSql += Variables.GetString(11804);
				lcSql += Variables.GetString(11950);
				lcSql += Variables.GetString(12096);
				lcSql += Variables.GetString(12242);
				lcSql += Variables.GetString(12406);
				lcSql += Variables.GetString(12570);
				lcSql += Variables.GetString(12710);
				lcSql += Variables.GetString(12850);
				lcSql += Variables.GetString(13002);
				lcSql += Variables.GetString(13154);
				lcSql += Variables.GetString(13294);
				lcSql += Variables.GetString(13434);
				lcSql += Variables.GetString(13574);
				lcSql += Variables.GetString(13714);
				lcSql += Variables.GetString(13801);
				lcSql += Variables.GetString(13868);
				lcSql += Variables.GetString(13925);
				lcSql += Variables.GetString(14079);
				lcSql += Variables.GetString(14172);
				lcSql += Variables.GetString(14235);
				lcSql += Variables.GetString(14356);
				lcSql += Variables.GetString(14419);
				lcSql += Variables.GetString(14478);
				lcSql += Variables.GetString(14543);
				lcSql += Variables.GetString(14745);
				lcSql += Variables.GetString(14810);
				lcSql += Variables.GetString(15012);
				lcSql += Variables.GetString(15095);
				lcSql += Variables.GetString(15212);
				lcSql += Variables.GetString(15305);
				lcSql += Variables.GetString(15406);
				lcSql += Variables.GetString(15511);
				lcSql += Variables.GetString(15620);
				lcSql += Variables.GetString(15731);
				lcSql += Variables.GetString(15858);
				lcSql += Variables.GetString(15994);
				lcSql += Variables.GetString(16117);
				lcSql += Variables.GetString(16240);
				lcSql += Variables.GetString(16359);
				lcSql += Variables.GetString(16478);
				lcSql += Variables.GetString(16589);
				lcSql += Variables.GetString(16696);
				lcSql += Variables.GetString(16815);
				lcSql += Variables.GetString(16922);
				lcSql += Variables.GetString(17066);
				lcSql += Variables.GetString(17210);
				lcSql += Variables.GetString(17366);
				lcSql += Variables.GetString(17522);
				lcSql += Variables.GetString(17678);
				lcSql += Variables.GetString(17834);
				lcSql += Variables.GetString(17990);
				lcSql += Variables.GetString(18164);
				lcSql += Variables.GetString(18338);
				lcSql += Variables.GetString(18488);
				lcSql += Variables.GetString(18638);
				lcSql += Variables.GetString(18800);
				lcSql += Variables.GetString(18962);
				lcSql += Variables.GetString(19112);
				lcSql += Variables.GetString(19262);
				lcSql += Variables.GetString(19412);
				lcSql += Variables.GetString(19562);
				lcSql += Variables.GetString(19698);
				lcSql += Variables.GetString(19834);
				lcSql += Variables.GetString(19921);
				lcSql += Variables.GetString(19980);
				lcSql += Variables.GetString(20047);
				lcSql += Variables.GetString(20104);
				lcSql += Variables.GetString(20258);
				lcSql += Variables.GetString(20341);
				lcSql += Variables.GetString(20424);
				lcSql += Variables.GetString(20487);
				lcSql += Variables.GetString(20580);
				lcSql += Variables.GetString(20647);
				lcSql += Variables.GetString(20768);
				lcSql += Variables.GetString(20839);
				lcSql += Variables.GetString(20918);
				lcSql += Variables.GetString(20935);
				lcSql += Variables.GetString(20984);
				lcSql += Variables.GetString(21069);
				lcSql += Variables.GetString(21130);

				lcSql = lcSql + Variables.GetString(21207) + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + Variables.GetString(469);
				lcSql += Variables.GetString(21272);
				lcSql += Variables.GetString(21399);

				lcSql = lcSql + Variables.GetString(21490) + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + Variables.GetString(469);
				lcSql += Variables.GetString(21573);
				lcSql += Variables.GetString(21680);

				lcSql = lcSql + Variables.GetString(21771) + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + Variables.GetString(469);
				lcSql += Variables.GetString(21854);
				lcSql += Variables.GetString(21961);

				lcSql = lcSql + Variables.GetString(22060) + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + Variables.GetString(469);
				lcSql += Variables.GetString(22147);
				lcSql += Variables.GetString(22258);

				lcSql = lcSql + Variables.GetString(22357) + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + Variables.GetString(469);
				lcSql += Variables.GetString(22444);
				lcSql += Variables.GetString(22555);

				lcSql = lcSql + Variables.GetString(22652) + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + Variables.GetString(469);
				lcSql += Variables.GetString(22733);
				lcSql += Variables.GetString(22820);

				lcSql = lcSql + Variables.GetString(22917) + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + Variables.GetString(469);
				lcSql += Variables.GetString(22998);
				lcSql += Variables.GetString(23085);

				lcSql = lcSql + Variables.GetString(23160) + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + Variables.GetString(469);
				lcSql += Variables.GetString(23221);
				lcSql += Variables.GetString(23340);
				lcSql += Variables.GetString(23486);

				lcSql = lcSql + Variables.GetString(23569) + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + Variables.GetString(469);
				lcSql += Variables.GetString(23638);
				lcSql += Variables.GetString(23765);
				lcSql += Variables.GetString(23856);

				lcSql = lcSql + Variables.GetString(23939) + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + Variables.GetString(469);
				lcSql += Variables.GetString(24008);
				lcSql += Variables.GetString(24135);
				lcSql += Variables.GetString(24226);
				lcSql += Variables.GetString(24297);
				lcSql += Variables.GetString(24410);
				lcSql += Variables.GetString(24515);
				lcSql += Variables.GetString(24622);
				lcSql += Variables.GetString(24735);
				lcSql += Variables.GetString(24834);
				lcSql += Variables.GetString(24937);
				lcSql += Variables.GetString(25069);
				lcSql += Variables.GetString(25184);
				lcSql += Variables.GetString(25255);
				lcSql += Variables.GetString(25368);
				lcSql += Variables.GetString(25469);
				lcSql += Variables.GetString(25552);
				lcSql += Variables.GetString(25671);
				lcSql += Variables.GetString(25784);
				lcSql += Variables.GetString(25855);
				lcSql += Variables.GetString(25968);
				lcSql += Variables.GetString(26077);
				lcSql += Variables.GetString(26176);
				lcSql += Variables.GetString(26306);
				lcSql += Variables.GetString(26446);
				lcSql += Variables.GetString(26545);
				lcSql += Variables.GetString(26675);
				lcSql += Variables.GetString(26823);
				lcSql += Variables.GetString(26930);
				lcSql += Variables.GetString(27064);
				lcSql += Variables.GetString(27224);
				lcSql += Variables.GetString(27327);
				lcSql += Variables.GetString(27459);
				lcSql += Variables.GetString(27611);
				lcSql += Variables.GetString(27714);
				lcSql += Variables.GetString(27844);
				lcSql += Variables.GetString(27994);
				lcSql += Variables.GetString(28105);
				lcSql += Variables.GetString(28239);
				lcSql += Variables.GetString(28401);
				lcSql += Variables.GetString(28504);
				lcSql += Variables.GetString(28638);
				lcSql += Variables.GetString(28792);
				lcSql += Variables.GetString(28911);
				lcSql += Variables.GetString(29049);
				lcSql += Variables.GetString(29223);
				lcSql += Variables.GetString(29330);
				lcSql += Variables.GetString(29470);
				lcSql += Variables.GetString(29626);
				lcSql += Variables.GetString(29733);
				lcSql += Variables.GetString(29867);
				lcSql += Variables.GetString(30017);
				lcSql += Variables.GetString(30098);
				lcSql += Variables.GetString(30221);
				lcSql += Variables.GetString(30336);
				lcSql += Variables.GetString(30453);
				lcSql += Variables.GetString(30587);
				lcSql += Variables.GetString(30706);
				lcSql += Variables.GetString(30819);
				lcSql += Variables.GetString(30971);
				lcSql += Variables.GetString(31107);
				lcSql += Variables.GetString(31188);
				lcSql += Variables.GetString(31311);
				lcSql += Variables.GetString(31422);
				lcSql += Variables.GetString(31515);
				lcSql += Variables.GetString(31645);
				lcSql += Variables.GetString(31768);
				lcSql += Variables.GetString(31849);
				lcSql += Variables.GetString(31972);
				lcSql += Variables.GetString(32091);
				lcSql += Variables.GetString(32200);
				lcSql += Variables.GetString(32340);
				lcSql += Variables.GetString(32490);
				lcSql += Variables.GetString(32599);
				lcSql += Variables.GetString(32739);
				lcSql += Variables.GetString(32897);
				lcSql += Variables.GetString(33014);
				lcSql += Variables.GetString(33158);
				lcSql += Variables.GetString(33328);
				lcSql += Variables.GetString(33441);
				lcSql += Variables.GetString(33593);
				lcSql += Variables.GetString(33765);
				lcSql += Variables.GetString(33878);
				lcSql += Variables.GetString(34028);
				lcSql += Variables.GetString(34198);
				lcSql += Variables.GetString(34319);
				lcSql += Variables.GetString(34473);
				lcSql += Variables.GetString(34655);
				lcSql += Variables.GetString(34768);
				lcSql += Variables.GetString(34922);
				lcSql += Variables.GetString(35096);
				lcSql += Variables.GetString(35226);
				lcSql += Variables.GetString(35384);
				lcSql += Variables.GetString(35578);
				lcSql += Variables.GetString(35695);
				lcSql += Variables.GetString(35855);
				lcSql += Variables.GetString(36031);
				lcSql += Variables.GetString(36148);
				lcSql += Variables.GetString(36302);
				lcSql += Variables.GetString(36472);
				lcSql += Variables.GetString(36493);
				lcSql += Variables.GetString(36588);

				// The adapter is stored on loLdcommon so the finally block can dispose it even
				// when Fill throws.
				loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
				loDematregister = new DataTable();
				// Fill runs on the connection that is already open; any database error goes to the
				// catch block with lcSql still holding the full text.
				loLdcommon.moDataadapter.Fill(loDematregister);

				// The connection is closed right after the fill; the finally block then disposes
				// it anyway.
				if (loLdcommon.gcConn.State == ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}

				lcSql = null;

				// On success gcErrormessage holds a status text ending in the row count, for
				// example the GetString(36669) fragment followed by "12" for twelve rows, so
				// callers read this field in both outcomes.
				loLdcommon.gcErrormessage = Variables.GetString(36669) + loDematregister.Rows.Count.ToString();

				return loDematregister;
			}
			catch (Exception ex)
			{
				
				string lcStackTrace = string.Empty;

				// The trimmed trace is kept only when the pattern matches at an index above 0. For
				// a match at index 40, the text from index 46 onward is kept. With no match, or a
				// match at index 0, lcStackTrace stays empty.
				if (Regex.IsMatch(ex.StackTrace, Variables.GetString(36676)))
				{
					if (Regex.Match(ex.StackTrace, Variables.GetString(36676)).Index > 0)
					{
						lcStackTrace = ex.StackTrace.Substring(Regex.Match(ex.StackTrace, Variables.GetString(36676)).Index + 6);
					}
				}

				// The message combines the exception text, a newline, the current method's name
				// obtained by reflection, and the trimmed trace.
				loLdcommon.gcErrormessage = Variables.GetString(36687) + ex.Message + Environment.NewLine + Variables.GetString(36734) + System.Reflection.MethodBase.GetCurrentMethod().Name + Variables.GetString(36753) + lcStackTrace;

				
				// The connection is closed before logging so a failed call does not leave it open;
				// the finally block then disposes it.
				if (loLdcommon.gcConn.State == ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}
				string lcPageUrl = Variables.GetString(36774);
				// The full, untrimmed stack trace goes to the log, together with the user id
				// joined directly to the login IP address and whatever SQL text was built before
				// the failure.
				loLdcommon.WriteToErrorLog(lcPageUrl, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);
				return null;
			}
			finally
			{
				
				// This runs after every return, including the early guards, so after any call
				// loLdcommon has no adapter and a null gcConn, and a new connection must be
				// assigned before the next call.
				loLdcommon.moDataadapter?.Dispose();
				loLdcommon.moDataadapter = null;
				loLdcommon.gcConn?.Dispose();
				loLdcommon.gcConn = null;
			}
		}

	}

}
