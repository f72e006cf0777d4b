using System;
using Oracle.DataAccess.Client;

namespace Brisalin.LANLEVO.PRD.Basics.DataAccess
{
    /// <summary>
    /// IDBTransaction on the Oracle client: the transaction begins when the connection opens,
    /// and Commit or Rollback ends it and closes the connection.
    /// </summary>
    internal class OracleDBTransaction : OracleDBConnection, IDBTransaction
    {
        private OracleTransaction transaction;

        public OracleDBTransaction(string connStr)
            : base(connStr)
        {
        }

        public bool IsCommandTimeout
        {
            set { commandTimeout = value ? 30 : 0; }
        }

        public void Connect()
        {
            Open();
        }

        public override void Open()
        {
            base.Open();
            if (transaction == null)
            {
                transaction = connection.BeginTransaction();
            }
        }

        // The statements stay on the transaction's connection until Commit or Rollback.
        protected override T Run<T>(Func<T> statement)
        {
            return statement();
        }

        public void Disconnect()
        {
            Rollback();
        }

        public void Commit()
        {
            Open();
            transaction.Commit();
            transaction = null;
            Close();
        }

        public void Rollback()
        {
            if (transaction != null)
            {
                transaction.Rollback();
                transaction = null;
            }
            Close();
        }
    }
}
