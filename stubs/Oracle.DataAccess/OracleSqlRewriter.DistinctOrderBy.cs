// Part of the stand-in for ODP.NET: an ORDER BY inside a SELECT DISTINCT subquery.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Oracle.DataAccess.Client
{
    internal static partial class OracleSqlRewriter
    {
        // (SELECT DISTINCT a, b FROM ... ORDER BY c): the project's Oracle runs it, PostgreSQL
        // rejects a sort key that the DISTINCT list lacks. A subquery's order doesn't order the
        // outer query, so the inner ORDER BY is dropped.
        private static string RewriteDistinctOrderBy(string sql)
        {
            Regex orderBy = new Regex(@"\border\s+by\b", RegexOptions.IgnoreCase);
            Regex distinct = new Regex(@"\G\s*select\s+distinct\b", RegexOptions.IgnoreCase);
            Match m = orderBy.Match(sql);
            while (m.Success)
            {
                int open = Enclosing(sql, m.Index);
                if (open >= 0 && distinct.IsMatch(sql, open + 1))
                {
                    sql = sql.Substring(0, m.Index) + sql.Substring(Close(sql, open));
                    m = orderBy.Match(sql, m.Index);
                }
                else
                {
                    m = orderBy.Match(sql, m.Index + m.Length);
                }
            }
            return sql;
        }

        // The index of the innermost parenthesis open at pos, or -1.
        private static int Enclosing(string sql, int pos)
        {
            Stack<int> open = new Stack<int>();
            for (int i = 0; i < pos; i++)
            {
                int skip = OracleCommand.SkipQuoted(sql, i);
                if (skip > i)
                {
                    i = skip - 1;
                }
                else if (sql[i] == '(')
                {
                    open.Push(i);
                }
                else if (sql[i] == ')' && open.Count > 0)
                {
                    open.Pop();
                }
            }
            return open.Count > 0 ? open.Peek() : -1;
        }
    }
}
