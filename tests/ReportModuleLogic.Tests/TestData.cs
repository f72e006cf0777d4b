/*
 * Resets the PostgreSQL test database, fills it from a named seed file, and offers small helpers
 * that the tests use to pick rows from results and to build requests. Load clears the connection
 * pools, ends the other sessions, truncates every public table, and then parses the file line by
 * line. While parsing it tracks the current table and its header, and hands each data row to
 * Insert. The assembly attribute turns off test parallelization, because each Load wipes the one
 * shared database under any test running at the same time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Npgsql;
using NpgsqlTypes;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ReportModuleLogic.Tests
{
    /// <summary>
    /// Loads seed data from tests/data into the stand-in database. A data file holds sections:
    /// a line "[table]", a line of column names, then one line of values per row, comma
    /// separated; an empty value is NULL. Each load first ends the sessions still open on the
    /// database, then empties every table.
    /// </summary>
    public static class TestData
    {
        public static readonly SUserInfo User = new SUserInfo { AccountID = 1, UserID = 1, UserCode = "U01" };

        /// <summary>The rows of one table of a result.</summary>
        public static DataRow[] Rows(ServiceResultEntity result, int table = 0)
        {
            // Throws when the result has no data, because NoData results carry a null Data.
            return result.Data.Tables[table].Rows.Cast<DataRow>().ToArray();
        }

        /// <summary>The one row whose column holds value.</summary>
        public static DataRow Row(IEnumerable<DataRow> rows, string column, object value)
        {
            // Equals(object, object) compares the boxed type as well as the value, so an int never
            // matches a decimal column; Assert.Single fails on zero matches or several.
            return Assert.Single(rows, r => Equals(r[column], value));
        }

        public static DataRow Row(DataTable dt, string column, object value)
        {
            return Row(dt.Rows.Cast<DataRow>(), column, value);
        }

        /// <summary>A request holding the given key and value pairs.</summary>
        public static ClientRequestEntity Request(params object[] pairs)
        {
            ClientRequestEntity cre = new ClientRequestEntity();
            // Expects an even number of arguments, each key before its value; with an odd count,
            // pairs[i + 1] throws on the last key.
            for (int i = 0; i < pairs.Length; i += 2)
            {
                cre.Properties[pairs[i]] = pairs[i + 1];
            }
            return cre;
        }

        public static void Load(string name)
        {
            // Closes idle pooled connections first, since the backends ended below would otherwise
            // leave dead connections in the pool for later calls.
            NpgsqlConnection.ClearAllPools();
            using (NpgsqlConnection conn = new NpgsqlConnection(DataManager.ConnectionString))
            {
                conn.Open();
                using (NpgsqlCommand terminate = new NpgsqlCommand(
                    "SELECT pg_terminate_backend(pid) FROM pg_stat_activity WHERE datname = current_database() AND pid <> pg_backend_pid()", conn))
                {
                    // Ends every other session on this database so that locks held by connections
                    // left open elsewhere cannot block the TRUNCATE below.
                    terminate.ExecuteNonQuery();
                }
                using (NpgsqlCommand truncate = new NpgsqlCommand(
                    "DO $$ BEGIN EXECUTE (SELECT 'TRUNCATE ' || string_agg(format('%I', tablename), ', ') FROM pg_tables WHERE schemaname = 'public'); END $$", conn))
                {
                    // Builds one TRUNCATE naming every public table, each quoted by %I, so tables
                    // linked by foreign keys are emptied together in one statement.
                    truncate.ExecuteNonQuery();
                }
                string table = null;
                string[] columns = null;
                // The seed is read from the data folder beside the test binaries, so the file must
                // be copied to the output directory.
                foreach (string raw in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "data", name + ".csv")))
                {
                    string line = raw.TrimEnd();
                    // Trailing whitespace is trimmed first, so lines holding only spaces are
                    // skipped along with "#" comment lines.
                    if (line.Length == 0 || line.StartsWith("#"))
                    {
                        continue;
                    }
                    if (line.StartsWith("["))
                    {
                        // Clearing the columns makes the next line be read as this table's header.
                        table = line.Trim('[', ']');
                        columns = null;
                    }
                    else if (columns == null)
                    {
                        columns = line.Split(',');
                    }
                    else
                    {
                        // Values are split on bare commas with no quoting, so a value cannot
                        // contain a comma.
                        Insert(conn, table, columns, line.Split(','));
                    }
                }
            }
        }

        private static void Insert(NpgsqlConnection conn, string table, string[] columns, string[] values)
        {
            // One placeholder per column; for example, three columns give "VALUES ($1, $2, $3)".
            string sql = "INSERT INTO " + table + " (" + string.Join(", ", columns) + ") VALUES ("
                + string.Join(", ", columns.Select((c, i) => "$" + (i + 1))) + ")";
            using (NpgsqlCommand cmd = new NpgsqlCommand(sql, conn))
            {
                for (int i = 0; i < columns.Length; i++)
                {
                    // Missing trailing values become empty and are stored as NULL; values past the
                    // header's length are ignored.
                    string v = i < values.Length ? values[i].Trim() : "";
                    // NpgsqlDbType.Unknown sends the text untyped so that PostgreSQL converts it
                    // to each column's own type, which lets the CSV text fill integer, numeric or
                    // date columns.
                    cmd.Parameters.Add(new NpgsqlParameter { Value = v.Length == 0 ? DBNull.Value : (object)v, NpgsqlDbType = NpgsqlDbType.Unknown });
                }
                cmd.ExecuteNonQuery();
            }
        }
    }
}
