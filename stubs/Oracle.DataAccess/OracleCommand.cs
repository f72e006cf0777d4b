// Stand-in for ODP.NET's Oracle.DataAccess.Client.OracleCommand and OracleDataAdapter. The text
// goes to PostgreSQL through Npgsql, after what the Oracle client and server do that PostgreSQL
// doesn't: binding by name, untyped strings, "" as NULL, ref-cursor procedures as DataTables,
// and the SQL rewrites of OracleSqlRewriter.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace Oracle.DataAccess.Client
{
    public class OracleCommand
    {
        public OracleCommand(string commandText, OracleConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public string CommandText { get; set; }

        public OracleConnection Connection { get; set; }

        public CommandType CommandType { get; set; } = CommandType.Text;

        // The data-access layer always sets it: parameters bind by name only (see BuildText).
        public bool BindByName { get; set; }

        public int CommandTimeout { get; set; } = 30;

        public List<IDataParameter> Parameters { get; } = new List<IDataParameter>();

        public int ExecuteNonQuery()
        {
            using (NpgsqlCommand cmd = BuildText())
            {
                return cmd.ExecuteNonQuery();
            }
        }

        public object ExecuteScalar()
        {
            using (NpgsqlCommand cmd = BuildText())
            {
                return cmd.ExecuteScalar();
            }
        }

        internal int Fill(DataSet ds)
        {
            if (CommandType == CommandType.StoredProcedure)
            {
                return FillProcedure(ds);
            }
            using (NpgsqlCommand cmd = BuildText())
            using (NpgsqlDataReader reader = cmd.ExecuteReader())
            {
                return ReadTable(reader, ds);
            }
        }

        // A procedure is called by CALL with every argument named, so the array's order need not be
        // the procedure's. Each RefCursor output parameter becomes one table, in parameter order;
        // the cursors are read inside a transaction, the caller's if it has one.
        private int FillProcedure(DataSet ds)
        {
            NpgsqlCommand cmd = new NpgsqlCommand();
            List<string> args = new List<string>();
            List<string> cursors = new List<string>();
            foreach (OracleParameter p in Parameters.Cast<OracleParameter>())
            {
                string name = Normalize(p.ParameterName);
                if (p.OracleDbType == OracleDbType.RefCursor)
                {
                    args.Add(name + " => NULL");
                    cursors.Add(name);
                }
                else
                {
                    cmd.Parameters.Add(ToNpgsql(p));
                    args.Add(name + " => $" + cmd.Parameters.Count);
                }
            }
            cmd.CommandText = "CALL " + CommandText + "(" + string.Join(", ", args) + ")";
            cmd.Connection = Connection.Connection;
            cmd.CommandTimeout = CommandTimeout;
            bool own = Connection.Transaction == null;
            NpgsqlTransaction tx = own ? Connection.Connection.BeginTransaction() : Connection.Transaction.Transaction;
            cmd.Transaction = tx;
            try
            {
                List<string> portals = new List<string>();
                using (cmd)
                using (NpgsqlDataReader reader = cmd.ExecuteReader())
                {
                    if (cursors.Count > 0 && reader.Read())
                    {
                        portals.AddRange(cursors.Select(c => reader[c] as string));
                    }
                }
                int rows = 0;
                foreach (string portal in portals)
                {
                    using (NpgsqlCommand fetch = new NpgsqlCommand("FETCH ALL FROM \"" + portal.Replace("\"", "\"\"") + "\"", Connection.Connection, tx))
                    using (NpgsqlDataReader reader = fetch.ExecuteReader())
                    {
                        rows += ReadTable(reader, ds);
                    }
                }
                if (own)
                {
                    tx.Commit();
                }
                return rows;
            }
            catch
            {
                if (own)
                {
                    tx.Rollback();
                }
                throw;
            }
        }

        // Oracle's NUMBER comes back as decimal whatever PostgreSQL's integer or float type, a
        // repeated column name gets a number, and the rows come back unchanged (not added), as
        // ADO.NET's Fill does.
        private static int ReadTable(NpgsqlDataReader reader, DataSet ds)
        {
            DataTable table = new DataTable(ds.Tables.Count == 0 ? "Table" : "Table" + ds.Tables.Count);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                Type type = reader.GetFieldType(i);
                if (type == typeof(short) || type == typeof(int) || type == typeof(long) || type == typeof(float) || type == typeof(double))
                {
                    type = typeof(decimal);
                }
                string name = reader.GetName(i);
                for (int n = 1; table.Columns.Contains(name); n++)
                {
                    name = reader.GetName(i) + n;
                }
                table.Columns.Add(name, type);
            }
            int rows = 0;
            while (reader.Read())
            {
                object[] values = new object[reader.FieldCount];
                for (int i = 0; i < values.Length; i++)
                {
                    object v = reader.GetValue(i);
                    values[i] = v == DBNull.Value || table.Columns[i].DataType != typeof(decimal) ? v : Convert.ToDecimal(v, CultureInfo.InvariantCulture);
                }
                table.Rows.Add(values);
                rows++;
            }
            table.AcceptChanges();
            ds.Tables.Add(table);
            return rows;
        }

        // Oracle needs no type for a bind that is only tested for NULL (":x IS NULL OR ..."), but
        // PostgreSQL can't infer one there: that occurrence gets its own copy of the value, as text
        // where it would go untyped.
        private static readonly Regex NullTest = new Regex(@"\G\s+is\s+(not\s+)?null\b", RegexOptions.IgnoreCase);

        // As with BindByName, each :name takes the parameter of that name, matched without case
        // and with or without its colon; a name repeated in the text binds every occurrence, and
        // a name listed twice binds once.
        private NpgsqlCommand BuildText()
        {
            string sql = OracleSqlRewriter.Rewrite(CommandText);
            NpgsqlCommand cmd = new NpgsqlCommand();
            List<string> bound = new List<string>();
            StringBuilder text = new StringBuilder();
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                int end = SkipQuoted(sql, i);
                if (end > i)
                {
                    text.Append(sql, i, end - i);
                    i = end;
                }
                else if (c == ':' && i + 1 < sql.Length && (char.IsLetter(sql[i + 1]) || sql[i + 1] == '_') && (i == 0 || sql[i - 1] != ':'))
                {
                    int j = i + 1;
                    while (j < sql.Length && (char.IsLetterOrDigit(sql[j]) || sql[j] == '_' || sql[j] == '$' || sql[j] == '#'))
                    {
                        j++;
                    }
                    string name = Normalize(sql.Substring(i + 1, j - i - 1));
                    bool nullTest = NullTest.Match(sql, j).Success;
                    int index = nullTest ? -1 : bound.IndexOf(name);
                    if (index < 0)
                    {
                        IDataParameter p = Parameters.FirstOrDefault(x => Normalize(x.ParameterName) == name);
                        if (p == null)
                        {
                            throw new InvalidOperationException("ORA-01008: not all variables bound (" + name + ")");
                        }
                        bound.Add(nullTest ? null : name);
                        NpgsqlParameter np = ToNpgsql((OracleParameter)p);
                        if (nullTest && np.NpgsqlDbType == NpgsqlDbType.Unknown)
                        {
                            np.NpgsqlDbType = NpgsqlDbType.Text;
                        }
                        cmd.Parameters.Add(np);
                        index = bound.Count - 1;
                    }
                    text.Append('$').Append(index + 1);
                    i = j;
                }
                else
                {
                    text.Append(c);
                    i++;
                }
            }
            cmd.CommandText = text.ToString();
            cmd.Connection = Connection.Connection;
            cmd.Transaction = Connection.Transaction == null ? null : Connection.Transaction.Transaction;
            cmd.CommandTimeout = CommandTimeout;
            return cmd;
        }

        // The end of the literal, quoted name or comment that starts at i, or i when none does.
        internal static int SkipQuoted(string sql, int i)
        {
            char c = sql[i];
            if (c == '\'' || c == '"')
            {
                int j = sql.IndexOf(c, i + 1);
                while (j >= 0 && j + 1 < sql.Length && sql[j + 1] == c)
                {
                    j = sql.IndexOf(c, j + 2);
                }
                return j < 0 ? sql.Length : j + 1;
            }
            if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
            {
                int j = sql.IndexOf('\n', i);
                return j < 0 ? sql.Length : j;
            }
            if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
            {
                int j = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                return j < 0 ? sql.Length : j + 2;
            }
            return i;
        }

        private static string Normalize(string name)
        {
            return name.Trim().TrimStart(':').ToLowerInvariant();
        }

        // Strings go untyped, so that the server converts them as Oracle would; "" is NULL, as in
        // Oracle; dates go as timestamps; numbers keep their type unless bound as a string type.
        private static NpgsqlParameter ToNpgsql(OracleParameter p)
        {
            object v = p.Value;
            if (v == null || v == DBNull.Value || (v is string && ((string)v).Length == 0))
            {
                return new NpgsqlParameter { Value = DBNull.Value, NpgsqlDbType = NullType(p.OracleDbType) };
            }
            if (v is DateTime)
            {
                return new NpgsqlParameter { Value = v, NpgsqlDbType = NpgsqlDbType.Timestamp };
            }
            if (v is string || p.OracleDbType == OracleDbType.Char || p.OracleDbType == OracleDbType.Varchar2
                || p.OracleDbType == OracleDbType.NVarchar2 || p.OracleDbType == OracleDbType.Clob)
            {
                return new NpgsqlParameter { Value = Convert.ToString(v, CultureInfo.InvariantCulture), NpgsqlDbType = NpgsqlDbType.Unknown };
            }
            return new NpgsqlParameter { Value = v };
        }

        // A NULL keeps the type it was bound with, so that functions such as nvl resolve.
        private static NpgsqlDbType NullType(OracleDbType type)
        {
            switch (type)
            {
                case OracleDbType.Date:
                    return NpgsqlDbType.Timestamp;
                case OracleDbType.Decimal:
                case OracleDbType.Int32:
                case OracleDbType.Int64:
                    return NpgsqlDbType.Numeric;
                default:
                    return NpgsqlDbType.Unknown;
            }
        }
    }

    public class OracleDataAdapter
    {
        private readonly OracleCommand command;

        public OracleDataAdapter(OracleCommand command)
        {
            this.command = command;
        }

        public int Fill(DataSet dataSet)
        {
            return command.Fill(dataSet);
        }
    }
}
