// String holders whose text is not in the source. The product keeps these strings and messages out of the code
// that reads them; their text is not part of this repository, so these classes decode nothing and hold no text:
// each member only lets the files that name it compile, and gives null.
namespace commonregister
{
    /// <summary>
    /// In C#, joining a null from any member here into text with + or string.Concat adds nothing,
    /// because null counts as empty there. Calling a method on it, such as Replace or Trim, throws
    /// NullReferenceException, and passing it as the format of string.Format throws
    /// ArgumentNullException, so a caller that does either with these results fails at that call.
    /// </summary>
    public static class Variables
    {
        /// <summary>
        /// The id is never read, so GetString(1) and GetString(2) give the same null. A caller
        /// cannot tell one id from another, or a known id from an unknown one, by the result.
        /// </summary>
        public static string GetString(int tnId) => null;
    }

    /// <summary>
    /// A caller that prints the result of GetMessageText with Console.WriteLine gets an empty line,
    /// because WriteLine writes only the line end for a null string. A caller that checks for null
    /// before use skips the message.
    /// </summary>
    public static class ResourceHelper
    {
        /// <summary>
        /// tnId plays no part in the result, so negative, zero and very large ids all return null,
        /// and no id raises an exception.
        /// </summary>
        public static string GetMessageText(int tnId) => null;
    }

    /// <summary>
    /// StringTable holds no table and no field, so there is nothing to fill, reload or run out of
    /// range. Its only member is the static Get below.
    /// </summary>
    public static class StringTable
    {
        /// <summary>
        /// Get never indexes anything with tnId, so no id is ever out of range; Get(-1) and
        /// Get(int.MaxValue) both return null.
        /// </summary>
        public static string Get(int tnId) => null;
    }

    /// <summary>
    /// LookupString matches the other lookups: tnId is unused and the result is null, so an == null
    /// test on its result is always true.
    /// </summary>
    public static class Reference
    {
        /// <summary>
        /// Because the result is fixed, repeated calls with the same or different ids need no
        /// caching and give identical nulls.
        /// </summary>
        public static string LookupString(int tnId) => null;
    }

    /// <summary>
    /// Every property of AL is expression-bodied, so each read runs its getter afresh and returns
    /// null. There is no backing field to set, and assigning to any of them does not compile
    /// because none has a setter.
    /// </summary>
    public static class AL
    {
        public static string ApplicationInNot64bitMode => null;
        public static string DatabaseIssue => null;
        public static string LD_SPAGENEWSEGLain => null;
        public static string MEMBERID => null;
        public static string SIGNATUREDETAILSEINADFASGRETSRWEsAde => null;
    }

    /// <summary>
    /// Text built by concatenating these properties gets nothing from them: "A" +
    /// Constants.FIRM_FILTER + "B" gives "AB". These are static properties, not const fields, so
    /// none of them can appear as a case label in a switch or as an attribute argument, since those
    /// need constant expressions.
    /// </summary>
    public static class Constants
    {
        public static string BRANCH_FILTER => null;
        public static string BRANCH_SINGLEQUOTE => null;
        public static string CLIENTFILTER => null;
        public static string DOUBLEQUOTESINGLEQUOTE => null;
        public static string DOWHE_AGENTCOUNT => null;
        public static string DOWHE_AGENTREVIEW_STATUS => null;
        public static string DOWHE_ALERT_BOOKING_COUNT => null;
        public static string DOWHE_ALMODOLALERT => null;
        public static string DOWHE_ALMODOL_MASTERACCESS => null;
        public static string DOWHE_BACKOFFIC_DOLLOAD_COUNT => null;
        public static string DOWHE_BACKOFFIC_DOLLOAD_COUNT_OVR3 => null;
        public static string DOWHE_BANKLOGIN => null;
        public static string DOWHE_BOOKED_COUNT => null;
        public static string DOWHE_BRANCHCODE => null;
        public static string DOWHE_BRANCHCOUNT => null;
        public static string DOWHE_CARGO_SOLD_OUT_COUNT => null;
        public static string DOWHE_CLOUDBOOK_COUNT => null;
        public static string DOWHE_CONSENTBRANCHLOGIN => null;
        public static string DOWHE_CONTAINERCOUNT => null;
        public static string DOWHE_CONTAINERLIGHTERVERCOUNT => null;
        public static string DOWHE_CONTAINER_QTY => null;
        public static string DOWHE_COPERATION => null;
        public static string DOWHE_COSPERIFNAME => null;
        public static string DOWHE_CRENTAL_COUNT => null;
        public static string DOWHE_CROSSLOGINBACKOFFIC => null;
        public static string DOWHE_CROSSMAYUR => null;
        public static string DOWHE_CUSERLOGIN => null;
        public static string DOWHE_DECLINEDRFP => null;
        public static string DOWHE_DOCKET_REJECTION => null;
        public static string DOWHE_DOCUMENTAUDITORCOUNT => null;
        public static string DOWHE_DOWNLOADCOUNT => null;
        public static string DOWHE_EMAILLOGINCOUNT => null;
        public static string DOWHE_EMAILLOGINTYPE => null;
        public static string DOWHE_FINALAUDITORCOUNT => null;
        public static string DOWHE_FROM_DATE_LEDGER => null;
        public static string DOWHE_GCONTAINERCOUNT => null;
        public static string DOWHE_GROUP => null;
        public static string DOWHE_HEADOFFICE => null;
        public static string DOWHE_HQBRANCHCOUNT => null;
        public static string DOWHE_INFO360_COUNT => null;
        public static string DOWHE_INITIALAUDITORCOUNT => null;
        public static string DOWHE_LANDVERCOUNT => null;
        public static string DOWHE_LEDGERLEADCOUNT => null;
        public static string DOWHE_LEDGER_COUNT => null;
        public static string DOWHE_MAIVEN_CLEARENCE => null;
        public static string DOWHE_MASTER_LEDGER_COUNT => null;
        public static string DOWHE_MAYURFILTEROUTBACKOFFIC => null;
        public static string DOWHE_MODIFIED_PRODUCT => null;
        public static string DOWHE_ON_HIRE_COUNT => null;
        public static string DOWHE_OPERATIONDOWNLOADCOUNT => null;
        public static string DOWHE_OPERATIONUPLOADCOUNT => null;
        public static string DOWHE_OTHERBRANCHCOUNT => null;
        public static string DOWHE_PLANNING_COUNT => null;
        public static string DOWHE_PRODUCT_MAPPING => null;
        public static string DOWHE_PROVISIONAL_BOOKING_COUNT => null;
        public static string DOWHE_PROVISIONAL_PURCHASE_COUNT => null;
        public static string DOWHE_PURCHASE_COUNT => null;
        public static string DOWHE_RALTEVAN_COUNT => null;
        public static string DOWHE_SEAVERCOUNT => null;
        public static string DOWHE_SUBBRANCHCODE => null;
        public static string DOWHE_TO_DATE_LEDGER => null;
        public static string DOWHE_TPAVERCOUNT => null;
        public static string DOWHE_TRANSTYPE => null;
        public static string DOWHE_UNAUTHCOUNT => null;
        public static string DOWHE_UNAUTH_MONITORING => null;
        public static string DOWHE_UPLOADCOUNT => null;
        public static string DOWHE_USETYPE => null;
        public static string DOWHE_WITH_OUT_PRODUCT => null;
        public static string DOWHE_WITH_PRODUCT => null;
        public static string FIRM_FILTER => null;
        public static string FIRM_SINGLEQUOTE => null;
        public static string PLANNING => null;
        public static string QUOTESINGLEQUOTE => null;
        public static string REGION_FILTER => null;
        public static string REGION_SINGLEQUOTE => null;
        public static string SQLCLAUSE_CCLOSECURSOR => null;
        public static string SQLCLAUSE_CEND => null;
        public static string SQLCLAUSE_CQUOTECLOSE => null;
        public static string SQLCLAUSE_CSEMICOLON => null;
        public static string SQLCLAUSE_CSPACE => null;
        public static string SQLCLAUSE_CUSER => null;
        public static string SQLCLAUSE_FIRM => null;
        public static string SQLCLOSEPARENTHESIS => null;
        public static string SUBBRANCH => null;
        public static string SUBBRANCHCODE => null;
        public static string ZONE_FILTER => null;
        public static string ZONE_SINGLEQUOTE => null;
        public static string cArgument => null;
        public static string cErrormsg => null;
        public static string cLinenumber => null;
        public static string cReturndatasetcount => null;
        /// <summary>
        /// If this value is passed as the format to DateTime.ToString, the null gives the default
        /// general format instead of an error, because a null format means the default there.
        /// </summary>
        public static string cStardDateFormat => null;
        public static string cWriteToError => null;
        public static string gEstablishconnection => null;
        public static string m64BitProcess => null;
    }
}

namespace initconnect
{
    /// <summary>
    /// The number in each property name plays no part in the result: cn10 and cn1099 both return
    /// null. The class has no indexer or method that takes a number, so a value can only be reached
    /// by naming its property.
    /// </summary>
    public static class clsResource_1100
    {
        public static string cn10 => null;
        public static string cn1011 => null;
        public static string cn1027 => null;
        public static string cn1096 => null;
        public static string cn1099 => null;
        public static string cn15 => null;
        public static string cn21 => null;
        public static string cn24 => null;
        public static string cn4 => null;
        public static string cn41 => null;
        public static string cn42 => null;
        public static string cn43 => null;
        public static string cn46 => null;
        public static string cn47 => null;
        public static string cn48 => null;
        public static string cn49 => null;
        public static string cn5 => null;
        public static string cn50 => null;
        public static string cn51 => null;
        public static string cn52 => null;
        public static string cn53 => null;
        public static string cn54 => null;
        public static string cn55 => null;
        public static string cn56 => null;
        public static string cn58 => null;
        public static string cn59 => null;
        public static string cn60 => null;
        public static string cn62 => null;
        public static string cn63 => null;
        public static string cn639 => null;
        public static string cn64 => null;
        public static string cn65 => null;
        public static string cn66 => null;
        public static string cn67 => null;
        public static string cn68 => null;
        public static string cn69 => null;
        public static string cn70 => null;
        public static string cn71 => null;
        public static string cn72 => null;
        public static string cn73 => null;
        public static string cn74 => null;
        public static string cn77 => null;
        public static string cn78 => null;
        public static string cn79 => null;
        public static string cn8 => null;
        public static string cn80 => null;
        public static string cn81 => null;
        public static string cn82 => null;
        public static string cn83 => null;
        public static string cn84 => null;
        public static string cn85 => null;
        public static string cn86 => null;
        public static string cn87 => null;
        public static string cn89 => null;
        public static string cn90 => null;
    }

    /// <summary>
    /// The class keeps no state; its single method returns the same null on every call.
    /// </summary>
    public static class clsCommon_1100
    {
        /// <summary>
        /// ShowMessage shows and writes nothing; it ignores tnId and returns null, so a caller that
        /// branches on its result always takes the null path.
        /// </summary>
        public static string ShowMessage(int tnId) => null;
    }
}
