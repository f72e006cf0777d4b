// Stand-in for ODP.NET's Oracle.DataAccess.Client.OracleConnection and OracleTransaction: a
// connection to the PostgreSQL stand-in server through Npgsql.
using System.Data;
using Npgsql;

namespace Oracle.DataAccess.Client
{
    /// <summary>
    /// Unlike ODP.NET's OracleConnection, a disposable DbConnection, this stub has no base class or
    /// Dispose, so it cannot go in a using statement.
    /// </summary>
    public class OracleConnection
    {
        internal readonly NpgsqlConnection Connection;

        internal OracleTransaction Transaction;

        public OracleConnection(string connectionString)
        {
            Connection = new NpgsqlConnection(connectionString);
        }

        public ConnectionState State
        {
            get { return Connection.State; }
        }

        public void Open()
        {
            Connection.Open();
        }

        public void Close()
        {
            Transaction = null;
            Connection.Close();
        }

        public OracleTransaction BeginTransaction()
        {
            Transaction = new OracleTransaction(this, Connection.BeginTransaction());
            return Transaction;
        }
    }

    public class OracleTransaction
    {
        private readonly OracleConnection connection;

        internal readonly NpgsqlTransaction Transaction;

        internal OracleTransaction(OracleConnection connection, NpgsqlTransaction transaction)
        {
            this.connection = connection;
            Transaction = transaction;
        }

        public void Commit()
        {
            Transaction.Commit();
            connection.Transaction = null;
        }

        public void Rollback()
        {
            Transaction.Rollback();
            connection.Transaction = null;
        }
    }
}
