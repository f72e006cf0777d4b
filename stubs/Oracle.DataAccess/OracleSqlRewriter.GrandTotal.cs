// Part of the stand-in for ODP.NET: Oracle returns no rows from a GROUP BY ROLLUP, CUBE or
// GROUPING SETS with a grand total when no row matches; PostgreSQL returns the grand-total row.
// Such a GROUP BY gets HAVING count(*) > 0, which drops only that row.
using System.Text.RegularExpressions;

namespace Oracle.DataAccess.Client
{
    internal static partial class OracleSqlRewriter
    {
        private static string RewriteGrandTotal(string sql)
        {
            Regex construct = new Regex(@"\b(grouping\s+sets|rollup|cube)\s*\(", RegexOptions.IgnoreCase);
            Regex end = new Regex(@"\G(having|order|union|minus|intersect|fetch|limit)\b", RegexOptions.IgnoreCase);
            Match m = construct.Match(sql);
            while (m.Success)
            {
                int close = Close(sql, m.Index + m.Length - 1);
                bool grandTotal = !m.Value.StartsWith("grouping", System.StringComparison.OrdinalIgnoreCase)
                    || SplitArgs(sql.Substring(m.Index + m.Length, close - m.Index - m.Length)).Contains("()");
                int i = close + 1;
                int depth = 0;
                Match stop = Match.Empty;
                while (grandTotal && i < sql.Length)
                {
                    int skip = OracleCommand.SkipQuoted(sql, i);
                    if (skip > i)
                    {
                        i = skip;
                        continue;
                    }
                    if (sql[i] == '(')
                    {
                        depth++;
                    }
                    else if (sql[i] == ')' && --depth < 0)
                    {
                        break;
                    }
                    else if (depth == 0 && (i == 0 || !char.IsLetterOrDigit(sql[i - 1])) && (stop = end.Match(sql, i)).Success)
                    {
                        break;
                    }
                    i++;
                }
                if (grandTotal)
                {
                    string having = stop.Success && stop.Value.ToLowerInvariant() == "having" ? null : " HAVING count(*) > 0 ";
                    sql = having != null
                        ? sql.Substring(0, i) + having + sql.Substring(i)
                        : sql.Substring(0, stop.Index + stop.Length) + " count(*) > 0 AND" + sql.Substring(stop.Index + stop.Length);
                }
                m = construct.Match(sql, close + 1);
            }
            return sql;
        }
    }
}
