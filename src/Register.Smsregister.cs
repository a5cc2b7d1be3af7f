/*
 * Builds and runs an Oracle query that lists SMS records from sms_outboundlog that have a standard
 * or special format code and a reply status of Y and were sent within a date range, and returns
 * them as a DataTable. Rows are narrowed by the branch scope held on the shared ldclasslibrary
 * object, by optional client, branch, region, zone and message lookups, and by one or more firm
 * numbers bound as parameters. Results and errors are reported through gcErrormessage, and null is
 * returned on every failure path. Each call ends in the finally block, which disposes and nulls
 * both the shared connection and the data adapter, so the caller must supply a new open connection
 * before calling again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;

namespace commonregister
{
  public partial class Register : BLL.BllDisposable
  {
		/// <summary>
		/// Each tnEntire flag works the same way: 0 adds the matching lookup filter, and any other
		/// value leaves that dimension unrestricted.
		/// </summary>
		public DataTable getSmsregister( int tnAngleselection,   DateTime tdStartdate,   DateTime tdEnddate,   ldclasslibrary loLdcommon, int tnEntireclient,  string tcClientfilter,  int tnEntirebranch,  string tcBranchfilter,  int tnEntireregion,  string tcRegionfilter,  int tnEntirezone,  string tcZonefilter,  int tnEntiremessage,  string tcMessagecode,  string tcFirmfilter)
	{
		string lcSql = string.Empty;	
    
   try
   {
     // This early return is inside the try block, so the finally block still disposes the
     // connection and sets it to null.
     if(loLdcommon.gcConn.State != ConnectionState.Open)
     {
      loLdcommon.gcErrormessage = "Connection Time-out. Please Login Again and Continue";
			return null;
     } 
     // The method refuses to run when a 32-bit process is on a 64-bit OS, and it closes the
     // connection before returning.
     if(Environment.Is64BitOperatingSystem)
			{
				if(!Environment.Is64BitProcess)
				{
					loLdcommon.gcErrormessage = "Incorrect Path of Reports (in 32-Bit Folder). Kindly Contact I.T." ;
					if(loLdcommon.gcConn.State == ConnectionState.Open)
							loLdcommon.gcConn.Close();
					return null;
				}
			}
			 
			// Both filters stay empty unless the branch id starts with S and is not SUP, so every
			// other user gets no branch restriction.
			string lcBranchsqlfilter=""; 
			string lcSubbranchsqlfilter="";
      if(loLdcommon.gcBranchid.Substring(0,1)== "S" )
			{
				if(loLdcommon.gcBranchid!="SUP" )
				{
					if (loLdcommon.gnSubho==1)
					{
						int J=1;
						// Lists of up to 75 entries, or any individual login, are turned into an
						// inline OR list. For example, ["A","B",""] gives " and (y1.insunit='A' or
						// y1.insunit='B')".
						if(loLdcommon.gaSubbranchho.Length<=75  || loLdcommon.gnIndividuallogin==1)
						{
							lcBranchsqlfilter=" and (";
							for(J=0;J<= loLdcommon.gaSubbranchho.Length-1;J++)
							{
								lcBranchsqlfilter=lcBranchsqlfilter+  "y1.insunit='"+loLdcommon.gaSubbranchho[J] +"'";
								// Before adding " or ", the loop looks ahead one entry. A blank
								// next entry closes the parenthesis and ends the list, and the
								// last array entry closes it directly.
								if ((J+1)<=  loLdcommon.gaSubbranchho.Length-1  )
								{
									if (loLdcommon.gaSubbranchho[J+1].Trim()!=string.Empty)
									{
										lcBranchsqlfilter=lcBranchsqlfilter+" or ";
									}
									else 
									{
										lcBranchsqlfilter=lcBranchsqlfilter+")";
										break ;
									}
								}
								else
								{
									lcBranchsqlfilter=lcBranchsqlfilter+")";
								}
							}	
						
							// The column used for each code comes from the first set flag in the
							// order family, sub-family, dealer, current dealer, cross dealer, team
							// leader, introducer. The final INSBRANCH case is reached only when
							// the relationship flag is the one that is set.
							if(loLdcommon.gnFamilyfilter==1 ||loLdcommon.gnSubFamilyfilter==1 ||loLdcommon.gnDealerfilter==1||loLdcommon.gnTeamleaderfilter==1||loLdcommon.gnIntroducerfilter==1 || loLdcommon.gnRelationshipfilter==1||loLdcommon.gnCurDealerfilter==1||loLdcommon.gnCrossdealerfilter ==1)
							{
								lcSubbranchsqlfilter =lcSubbranchsqlfilter+" and (";
								for(J=0;J<= loLdcommon.gaSubbranchcode.Length-1;J++)
								{
									if(loLdcommon.gnFamilyfilter==1) 
									{	
										lcSubbranchsqlfilter=lcSubbranchsqlfilter+ "y1.CLTCODE='"+loLdcommon.gaSubbranchcode[J]+"'";
									}
									else if(loLdcommon.gnSubFamilyfilter==1) 
									{	
										lcSubbranchsqlfilter=lcSubbranchsqlfilter+ "y1.TO_CLTCODE='"+loLdcommon.gaSubbranchcode[J]+"'";								
									}	
									else if (  loLdcommon.gnDealerfilter ==1)
									{
										lcSubbranchsqlfilter = lcSubbranchsqlfilter + "y1.INTRODUCTIONDCBRANCH='"+ loLdcommon.gaSubbranchcode[J] + "'";
									} 
									else if (  loLdcommon.gnCurDealerfilter ==1)
									{
										lcSubbranchsqlfilter = lcSubbranchsqlfilter + "y1.CUR_INTBRANCH='"+ loLdcommon.gaSubbranchcode[J] + "'";
									}
									else if (  loLdcommon.gnCrossdealerfilter ==1)
									{
										// For cross dealer, each code also requires that INSBRANCH
										// differs from that same code.
										lcSubbranchsqlfilter = lcSubbranchsqlfilter + "y1.INTRODUCTIONDCBRANCH='"+ loLdcommon.gaSubbranchcode[J] + "'  and y1.INSBRANCH<>'"+ loLdcommon.gaSubbranchcode[J] + "'"  ;
									} 										
									else if (  loLdcommon.gnTeamleaderfilter ==1)
									{
										lcSubbranchsqlfilter = lcSubbranchsqlfilter + "y1.TL_INTBRANCH='"+ loLdcommon.gaSubbranchcode[J] + "'";
									} 
									else if (  loLdcommon.gnIntroducerfilter ==1)
									{
										lcSubbranchsqlfilter = lcSubbranchsqlfilter + "y1.INTRODUCTION_BRANCH='"+ loLdcommon.gaSubbranchcode[J] + "'";
									} 
									else
									{
										lcSubbranchsqlfilter = lcSubbranchsqlfilter + "y1.INSBRANCH='"+ loLdcommon.gaSubbranchcode[J] + "'";
									} 
									if ((J+1)<=  loLdcommon.gaSubbranchcode .Length-1  )
									{
										if (loLdcommon.gaSubbranchcode[J+1].Trim()!=string.Empty)
										{
											lcSubbranchsqlfilter=lcSubbranchsqlfilter+" or ";
										}
										else 
										{
											lcSubbranchsqlfilter=lcSubbranchsqlfilter+")";
											break ;
										}
									}
									else
									{
										lcSubbranchsqlfilter=lcSubbranchsqlfilter+")";
									}
								}
							}
						}
						else
						{
							// Larger sub-branch lists are matched through a subquery on
							// Comaspsagentall, keyed by the firm number and user id.
							lcBranchsqlfilter=@" and y1.clntnum in(select distinct clntnum from  Comaspsagentall" ;
							lcBranchsqlfilter=lcBranchsqlfilter+"  where Firmnumber='"+loLdcommon.gcFirmnumber +"'  and Userid='"+loLdcommon.gcUserid +"'" ;
							lcBranchsqlfilter=lcBranchsqlfilter+" )";
						}
					}
					else
					{
						// S-prefixed users without the sub-HO setting are limited to their own
						// branch code.
						lcBranchsqlfilter=" and y1.insbranch='"+loLdcommon.gcBranchcode +"'" ;
					}
				}
			}	

			string lcclient_lookup = "";
			if(tnEntireclient==0)
			{
				// Single quotes in the filter text are doubled so it stays a valid SQL literal.
				// The same is done for the branch, region, zone and message filters.
				lcclient_lookup=" and (y1.CLTCODE in (select distinct a.clntnum from comaspsagentall a where Firmnumber='"+tcClientfilter.Replace("'","''") 
					                                                                                                               +"'))";	
			}
			string lcbranch_lookup = "";
			if(tnEntirebranch==0)
			{
				lcbranch_lookup=" and y1.INSBRANCH in (select distinct a.inscode from comaspsbranch a where Firmnumber='"+tcBranchfilter.Replace("'","''") +"')";	
			}		
			string lcregion_lookup = "";
			if(tnEntireregion==0)
			{
				lcregion_lookup=" and y1.INSREGION in (select distinct a.inscode from comaspsbranch a,comaspsoffice b where a.Firmnumber='"+tcRegionfilter.Replace("'","''") +"' )";	
			}
			string lczone_lookup = "";
			if(tnEntirezone==0)
			{
				lczone_lookup=" and y1.INSZONE in (select distinct a.inscode from comaspszbranch a,comaspsoffice b where a.Firmnumber='"+tcZonefilter.Replace("'","''") +"' )";	
			}
			string lcmessagecode_lookup = "";
			if(tnEntiremessage==0)
			{
				lcmessagecode_lookup=" and y1.MESSAGECODE in (select distinct a.msgcode from commsgmast a where Firmnumber= '"+ tcMessagecode.Replace("'","''") +"')";	
			}


			string lcFirmfilter=string.Empty;
			List<OracleParameter> loFirmparams = new List<OracleParameter>();
			// A comma-separated firm list becomes named bind parameters. For example, "F1, F2"
			// gives " and y1.FIRMNUMBER in (:firm0,:firm1)", with the trimmed values F1 and F2.
			if (tcFirmfilter.Trim()!=string.Empty )
			{
				string[] laFirms = tcFirmfilter.Split(',');
				string lcFirmlist = string.Empty;
				for (int K = 0; K < laFirms.Length; K++)
				{
					if (K > 0)
						lcFirmlist = lcFirmlist + ",";
					lcFirmlist = lcFirmlist + ":firm" + K.ToString();
					loFirmparams.Add(new OracleParameter("firm" + K.ToString(), laFirms[K].Trim()));
				}
				lcFirmfilter = lcFirmfilter + " and y1.FIRMNUMBER in ("+ lcFirmlist +")"	; 			
			}
			else
			{
				// With no firm list, the query is limited to the session's own firm number.
				lcFirmfilter = lcFirmfilter + " and y1.FIRMNUMBER in ('"+ loLdcommon.gcFirmnumber +"')"	;
			}

			 
			 lcSql = string.Empty;
			 // Branch and unit names are shown as "code-name", or as empty text when the code is
			 // null. software_version, MessageText_En and MessageText_Ar are returned as
			 // single-space VARCHAR(100 CHAR) columns.
			 lcSql = lcSql + @"Select y1.CLTCODE,c1.surname||' '||c1.lgivname as CLIENTNAME,Y1.DESTINATION,to_char(Y1.SENDDATE,'dd/mm/yyyy hh:mi:ss am')   as SENDDATE,
											(case y1.FORMATCODE when 'SMSSTANDARD' Then 'Regular SMS'  when 'SMSSPECIAL' Then 'Special SMS' ELSE '' END) as SMSTYPE,
											y1.MESSAGECODE,M1.MESSAGEDETAIL,y1.messagebody,         
											y1.REFERENCETYPE,y1.SUBROGATENO,y1.INSBRANCH,
			(case when y1.INSBRANCH is null then '' else Y1.INSBRANCH ||'-'|| (select distinct B.insname from  comaspsbranch B Where   B.inscode=y1.insbranch and B.firmnumber=y1.firmnumber) END) as BRANCHNAME ,(case when y1.INSUNIT is null then '' else Y1.INSUNIT ||'-'|| (select distinct C.insname from comaspsoffice C Where C.inscode=y1.insunit and C.firmnumber=y1.firmnumber) END) as UNITNAME,y1.INSZONE ,
			y1.INSREGION,y1.CHDRNUM,y1.CHDRSTATUS,y1.MOBILECODE,Y1.ISSUEDBY,to_char(Y1.ISSUEDDATE,'dd/mm/yyyy hh:mi:ss am')   as ISSUEDDATE, to_char(Y1.ACTREPLYDATE,'dd/mm/yyyy hh:mi:ss am')   as ACTREPLYDATE, Y1.REPLYTIME, Y1.REPLYSTATUS, Y1.REPLYERRORCODE,
			(Select distinct D.message from  commsgmast D Where   D.FIRMNUMBER=y1.firmnumber and    D.msgcode=y1.MESSAGECODE  and D.language='ENG' ) as MESSAGE,
			(Select distinct R.REASONDET from  comclscertstafas  R Where  R.firmnumber=y1.firmnumber and  R.REASONNUM=(select HFCLSREASON from POSPF where chdrnum=y1.chdrnum and SUBROGATENO=y1.SUBROGATENO)) as CLOSINGREASON,cfbank.bankdesc BANKNAME " +
      @" ,   (case when y1.oth_clntnum is not null then 'YES' else 'NO' END) as  LANDLINEORNOT , C2.SESALUTATION,
	cast(' ' as VARCHAR(100 CHAR)) as software_version, cast(' ' as VARCHAR(100 CHAR)) as MessageText_En,cast(' ' as VARCHAR(100 CHAR)) as MessageText_Ar  " +
			@"  From  sms_outboundlog Y1 left outer join comaspscltpf c1 on c1.cltcode=y1.cltcode and c1.firmnumber=y1.firmnumber " +
			@" left outer join commsgmast m1 on  y1.messagecode=m1.msgcode and m1.firmnumber=y1.firmnumber and m1.language='ENG'   " +
			@"  left outer join comaspscltpf c2 on c1.sesalutation=c2.cltcode and c2.firmnumber=y1.firmnumber "+
			@" left join lifebankpf cfbank on y1.bankcode=cfbank.bankcode  where Y1.FORMATCODE in('SMSSTANDARD','SMSSPECIAL') and Y1.REPLYSTATUS='Y'   " ;
			// trunc drops the time part, so both ends of the range are inclusive whole days. Month
			// and day are written without leading zeros, which the 'yyyy-mm-dd' mask still reads.
			lcSql = lcSql + " and (trunc(Y1.SENDDATE)>=to_date('" + tdStartdate.ToString("yyyy-M-d") + "','yyyy-mm-dd')";
			lcSql = lcSql + " And trunc(Y1.SENDDATE)<=to_date('" + tdEnddate.ToString("yyyy-M-d") + "','yyyy-mm-dd')";
			lcSql = lcSql + ")" + lcFirmfilter ;
			// The sub-branch filter comes before the branch filter, and each one begins with its
			// own " and ".
			lcSql = lcSql + " " + lcSubbranchsqlfilter + lcBranchsqlfilter ; 
			lcSql = lcSql + " " + lcmessagecode_lookup + lcclient_lookup + " " + lcbranch_lookup + " " + lcregion_lookup + " " + lczone_lookup;
			lcSql += " Order by ";
			lcSql += "Y1.SENDDATE";
			lcSql += ",y1.CLTCODE";

			OracleDataAdapter loAdapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
			// The firm placeholders are named :firmN, so binding has to be by name rather than by
			// position.
			loAdapter.SelectCommand.BindByName = true;
			loAdapter.SelectCommand.Parameters.AddRange(loFirmparams.ToArray());
			// The adapter is stored on the shared object so that the finally block can dispose it
			// on every path.
			loLdcommon.moDataadapter = loAdapter;
			DataTable loDt = new DataTable();    
			int lnRowcount = loLdcommon.moDataadapter.Fill(loDt);  

			// The connection is closed right after the fill, and the finally block then disposes
			// it.
			if(loLdcommon.gcConn.State == ConnectionState.Open) 
				loLdcommon.gcConn.Close();
			lcSql=null;
				
			
			// On success, gcErrormessage carries the row count, for example "Total Rows : 12",
			// rather than an error.
			loLdcommon.gcErrormessage= "Total Rows : " +loDt.Rows .Count.ToString ();

			return loDt;
		
          
        }
        catch (Exception exc)
        {
				string lcStacktrace=string.Empty;
				// Only the text starting six characters after the first "line" in the stack trace
				// is kept. Nothing is kept when that match is at position 0 or is missing.
				if(Regex.IsMatch(exc.StackTrace,"line"))
				{   
					if(Regex.Match(exc.StackTrace,"line").Index >0)
					{
						lcStacktrace = exc.StackTrace.Substring(Regex.Match(exc.StackTrace,"line").Index + 6);  
					}    
				}
				loLdcommon.gcErrormessage= "Error Occured : " + exc.Message + Environment.NewLine + " Function : " + MethodBase.GetCurrentMethod().Name +" Stack :" + lcStacktrace;
        if(loLdcommon.gcConn.State == ConnectionState.Open) 
				  loLdcommon.gcConn.Close();

        // The log entry joins the user id and login IP address into one argument and passes lcSql
        // as it was built before the failure.
        loLdcommon.WriteToErrorLog("Common Register",exc.StackTrace,loLdcommon.gcErrormessage,loLdcommon.gcFirmnumber,loLdcommon.gcUserid +loLdcommon.gcLoginipaddress,lcSql);
			            
				return null;
        }
        finally
        {
				// The finally block runs after every return above, including the early ones, and
				// leaves both moDataadapter and gcConn null.
				if(loLdcommon.moDataadapter != null)
					loLdcommon.moDataadapter.Dispose();
				loLdcommon.moDataadapter=null;

				if(loLdcommon.gcConn != null)
					loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;

        }
   
      }
  }
}
