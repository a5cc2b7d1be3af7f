using System;
using System.Data;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;

// Prints the pledge register of firm 1 for January 2024 from the database named by CR_CONNECTION (else the local one).
string lcConnection = Environment.GetEnvironmentVariable("CR_CONNECTION") ?? "User Id=cr;Password=cr;Data Source=127.0.0.1:5432/commonregister";
var loSession = new ldclasslibrary
{
    gcConn = new OracleConnection(lcConnection),
    gcFirmnumber = "1",
    gcUserid = "ADMIN",
    gcBranchid = "HO",
    gcLoginipaddress = "127.0.0.1",
};
loSession.gcConn.Open();

DataTable loPledges = new commonregister.Register().getPledgeregister(1, new DateTime(2024, 1, 1), new DateTime(2024, 1, 31), loSession);
if (loPledges != null)
{
    foreach (DataRow loRow in loPledges.Rows)
        Console.WriteLine($"{loRow["FIRM_NUMBER"]}  {loRow["PLEDGE_DATE"]:yyyy-MM-dd}  {loRow["NATIONALITY"]}  {loRow["NATIONALITY_NAME"]}");
}
Console.WriteLine(loSession.gcErrormessage);
