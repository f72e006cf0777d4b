// Part of the stand-in for ODP.NET: an optional filter written (:x IS NULL OR ... :x ...).
using System.Text.RegularExpressions;

namespace Oracle.DataAccess.Client
{
    internal static partial class OracleSqlRewriter
    {
        // (:x IS NULL OR cond) becomes (cond OR :x IS NULL). Oracle takes a bind's type from the
        // client; PostgreSQL takes an untyped one's from its first use, and can't from IS NULL.
        // With cond first, :x gets its type there, and the OR means the same.
        private static string RewriteIsNullBind(string sql)
        {
            Regex start = new Regex(@"\(\s*(:\w+)\s+is\s+null\s+or\s+", RegexOptions.IgnoreCase);
            Match m = start.Match(sql);
            while (m.Success)
            {
                int close = Close(sql, m.Index);
                string cond = sql.Substring(m.Index + m.Length, close - m.Index - m.Length);
                string replacement = "(" + cond + " OR " + m.Groups[1].Value + " IS NULL)";
                sql = sql.Substring(0, m.Index) + replacement + sql.Substring(close + 1);
                m = start.Match(sql, m.Index + 1);
            }
            return sql;
        }
    }
}
