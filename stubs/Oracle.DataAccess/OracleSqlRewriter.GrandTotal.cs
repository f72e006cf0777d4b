// Part of the stand-in for ODP.NET: Oracle returns no rows from a GROUP BY ROLLUP or GROUPING
// SETS with a grand total when no row matches; PostgreSQL returns the grand-total row.
using System.Text.RegularExpressions;

namespace Oracle.DataAccess.Client
{
    internal static partial class OracleSqlRewriter
    {
        // Each such GROUP BY gets HAVING count(*) > 0, which drops only an empty grand-total row
        // (every other group holds rows). It goes where the GROUP BY ends: before the ORDER BY of
        // its query, at the parenthesis that closes the query, or at the end of the text.
        private static string RewriteGrandTotal(string sql)
        {
            Regex construct = new Regex(@"\b(grouping\s+sets|rollup)\s*\(", RegexOptions.IgnoreCase);
            Regex orderBy = new Regex(@"\Gorder\b", RegexOptions.IgnoreCase);
            Match m = construct.Match(sql);
            while (m.Success)
            {
                int i = Close(sql, m.Index + m.Length - 1) + 1;
                int depth = 0;
                while (i < sql.Length)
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
                    else if (depth == 0 && !char.IsLetterOrDigit(sql[i - 1]) && orderBy.IsMatch(sql, i))
                    {
                        break;
                    }
                    i++;
                }
                sql = sql.Substring(0, i) + " HAVING count(*) > 0 " + sql.Substring(i);
                m = construct.Match(sql, i);
            }
            return sql;
        }
    }
}
