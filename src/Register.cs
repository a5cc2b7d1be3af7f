namespace commonregister
{
    public partial class Register:BLL.BllDisposable
    {
        /// <summary>
        /// Does no setup of its own beyond the base constructor.
        /// </summary>
        public Register()
        {
            
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal: O'Neil becomes O''Neil. Null stays
        /// null, and string concatenation then adds nothing.
        /// </summary>
        private static string EscapeSqlLiteral(string tcValue)
        {
            return tcValue == null ? null : tcValue.Replace("'", "''");
        }
    }
}
