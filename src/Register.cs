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
    }
}
