/*
 * Base class that makes its subclasses IDisposable: its Dispose does nothing, its IsDisposed flag
 * changes only when a caller sets it, and its Conn property builds a DataSet through
 * Database.Transaction.
 */
using System;
using System.Data;



namespace BLL
{
    public abstract class BllDisposable : IDisposable
    {
        #region Private Variables

        private bool oDisposed;

        #endregion // Private Variables

        #region Properties


        public DataSet Conn
        {

            get
            {
                // Each read of Conn creates a new DataSet and a new Database, so two reads give
                // two separate DataSets. The one returned is whatever ds refers to after
                // Transaction runs.
                DataSet ds = new DataSet();
                Database db = new Database();
                db.Transaction(new OleDb(), ref ds);
                return ds;


            }

        }



        public bool IsDisposed
        {
            get
            {
                return this.oDisposed;
            }
            set
            {
                this.oDisposed = value;
            }
        }
        #endregion // Properties

        #region Methods

        /// <summary>
        /// Call Dispose() when entering Finalisation
        /// </summary>
        ~BllDisposable()
        {
            GC.SuppressFinalize(this);

            Dispose();
        }

        #endregion // Methods

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion

    }
}
