/*
 * Runs SQL text and stored procedures on one Oracle connection and returns a DataSet, a DataTable
 * or a scalar as a string. Every query goes through CreateCommand, which opens the connection and
 * binds the parameters. It then goes through Run, which closes the connection afterwards only if
 * it was closed before. Open and Run are virtual so that OracleDBTransaction can begin its
 * transaction on open and keep the connection open between statements.
 */
using System;
using System.Data;
using Oracle.DataAccess.Client;

namespace Brisalin.LANLEVO.PRD.Basics.DataAccess
{
    /// <summary>
    /// IDBConnection on the Oracle client. Parameters bind by name.
    /// </summary>
    internal class OracleDBConnection : IDBConnection
    {
        /// <summary>
        /// Owned by this object; the subclass begins its transaction on this same connection.
        /// </summary>
        protected readonly OracleConnection connection;

        /// <summary>
        /// In seconds; OracleDBTransaction's IsCommandTimeout sets it to 0, which the client treats
        /// as no limit, or back to 30.
        /// </summary>
        protected int commandTimeout = 30;

        public OracleDBConnection(string connStr)
        {
            connection = new OracleConnection(connStr);
        }

        public ConnectionState ConnState
        {
            get { return connection.State; }
        }

        public virtual void Open()
        {
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }
        }

        public void Close()
        {
            connection.Close();
        }

        public DataTable GetSqlResultToDt(string sql, IDataParameter[] ps)
        {
            // The statement's one table, unnamed, so that a caller may put several in one DataSet.
            DataSet ds = GetSqlResultToDs(sql, ps);
            DataTable dt = ds.Tables[0];
            // A DataTable that still belongs to one DataSet cannot be added to another, so it is
            // detached first.
            ds.Tables.Remove(dt);
            dt.TableName = string.Empty;
            return dt;
        }

        public DataSet GetSqlResultToDs(string sql, IDataParameter[] ps)
        {
            return Run(() => Fill(CreateCommand(sql, ps, CommandType.Text)));
        }

        public string GetSqlResultToStr(string sql, IDataParameter[] ps)
        {
            object value = Run(() => CreateCommand(sql, ps, CommandType.Text).ExecuteScalar());
            // ExecuteScalar gives null when no row comes back, and that is returned as null; a
            // database NULL arrives as DBNull, whose ToString gives an empty string.
            return value == null ? null : value.ToString();
        }

        public DataSet ExecStoredProcedure(string procName, IDataParameter[] ps)
        {
            return Run(() => Fill(CreateCommand(procName, ps, CommandType.StoredProcedure)));
        }

        public int ExecuteNonQuery(string sql, IDataParameter[] ps)
        {
            // Not part of IDBConnection; it serves IDBTransaction.ExecuteNonQuery through the
            // subclass.
            return Run(() => CreateCommand(sql, ps, CommandType.Text).ExecuteNonQuery());
        }

        /// <summary>
        /// Runs a statement. A connection that was closed before it is closed again after, as the
        /// client's data adapter does; one that the caller opened stays open.
        /// </summary>
        protected virtual T Run<T>(Func<T> statement)
        {
            // Read before the statement runs, because CreateCommand opens the connection. Example:
            // the caller never opened it, so wasClosed is true, the statement opens it, and
            // finally closes it again.
            bool wasClosed = connection.State != ConnectionState.Open;
            try
            {
                return statement();
            }
            finally
            {
                if (wasClosed)
                {
                    Close();
                }
            }
        }

        private static DataSet Fill(OracleCommand command)
        {
            DataSet ds = new DataSet();
            new OracleDataAdapter(command).Fill(ds);
            return ds;
        }

        private OracleCommand CreateCommand(string text, IDataParameter[] ps, CommandType type)
        {
            Open();
            OracleCommand command = new OracleCommand(text, connection);
            command.CommandType = type;
            // Placeholders are matched by parameter name, so the order of ps does not matter.
            command.BindByName = true;
            command.CommandTimeout = commandTimeout;
            if (ps != null)
            {
                command.Parameters.AddRange(ps);
            }
            return command;
        }
    }
}
