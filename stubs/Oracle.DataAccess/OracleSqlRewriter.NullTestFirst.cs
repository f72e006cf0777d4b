// Part of the stand-in for ODP.NET: an optional filter that tests its bind for NULL before using it.
using System.Text.RegularExpressions;

namespace Oracle.DataAccess.Client
{
    internal static partial class OracleSqlRewriter
    {
        // (:x IS NULL OR e) becomes ((e) OR :x IS NULL). An Oracle bind carries its type; an untyped
        // PostgreSQL parameter takes it from its first use, and IS NULL gives it none, so the use in
        // e has to come first. OR is commutative, so the filter means the same.
        private static string RewriteNullTestFirst(string sql)
        {
            Regex test = new Regex(@"\(\s*(:\w+\s+is\s+null)\s+or\s+", RegexOptions.IgnoreCase);
            Match m = test.Match(sql);
            while (m.Success)
            {
                int close = Close(sql, m.Index);
                string rest = sql.Substring(m.Index + m.Length, close - m.Index - m.Length);
                string replacement = "((" + rest + ") OR " + m.Groups[1].Value + ")";
                sql = sql.Substring(0, m.Index) + replacement + sql.Substring(close + 1);
                m = test.Match(sql, m.Index + replacement.Length);
            }
            return sql;
        }
    }
}
