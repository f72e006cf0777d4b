// Part of the stand-in for ODP.NET: a subquery in FROM without an alias.
using System.Text.RegularExpressions;

namespace Oracle.DataAccess.Client
{
    internal static partial class OracleSqlRewriter
    {
        // FROM (SELECT ...) WHERE ...: Oracle lets a derived table go without an alias,
        // PostgreSQL 15 doesn't, so one is added (subquery_1, subquery_2, ...).
        private static string RewriteSubqueryAlias(string sql)
        {
            Regex start = new Regex(@"\bfrom\s*\(\s*select\b", RegexOptions.IgnoreCase);
            Regex alias = new Regex(@"\G\s*(?!(?:where|group|order|union|intersect|minus|except|having|connect|start|left|right|inner|full|cross|join|natural|on|fetch|for)\b)(?:as\s+)?[\p{L}_""]", RegexOptions.IgnoreCase);
            int n = 0;
            Match m = start.Match(sql);
            while (m.Success)
            {
                int close = Close(sql, sql.IndexOf('(', m.Index));
                if (!alias.IsMatch(sql, close + 1))
                {
                    sql = sql.Substring(0, close + 1) + " subquery_" + ++n + sql.Substring(close + 1);
                }
                m = start.Match(sql, m.Index + 1);
            }
            return sql;
        }
    }
}
