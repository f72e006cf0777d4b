// Part of the stand-in for ODP.NET: an ORDER BY inside a SELECT DISTINCT subquery.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Oracle.DataAccess.Client
{
    internal static partial class OracleSqlRewriter
    {
        // (SELECT DISTINCT a, b FROM ... ORDER BY c): the project's Oracle runs it, PostgreSQL
        // rejects a sort key that the DISTINCT list lacks. A subquery's order doesn't order the
        // outer query, so such an inner ORDER BY is dropped; one on selected keys stays.
        private static string RewriteDistinctOrderBy(string sql)
        {
            Regex orderBy = new Regex(@"\border\s+by\b", RegexOptions.IgnoreCase);
            Regex distinct = new Regex(@"\G\s*select\s+distinct\b", RegexOptions.IgnoreCase);
            Match m = orderBy.Match(sql);
            while (m.Success)
            {
                int open = Enclosing(sql, m.Index);
                Match d = open < 0 ? Match.Empty : distinct.Match(sql, open + 1);
                if (d.Success)
                {
                    int close = Close(sql, open);
                    int from = TopLevelFrom(sql, d.Index + d.Length);
                    List<string> items = SplitArgs(sql.Substring(d.Index + d.Length, from - d.Index - d.Length));
                    List<string> keys = SplitArgs(sql.Substring(m.Index + m.Length, close - m.Index - m.Length));
                    if (!keys.All(k => Selected(items, k)))
                    {
                        sql = sql.Substring(0, m.Index) + sql.Substring(close);
                        m = orderBy.Match(sql, m.Index);
                        continue;
                    }
                }
                m = orderBy.Match(sql, m.Index + m.Length);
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

        // The index of the FROM that ends the select list starting at start.
        private static int TopLevelFrom(string sql, int start)
        {
            Regex from = new Regex(@"\Gfrom\b", RegexOptions.IgnoreCase);
            int depth = 0;
            for (int i = start; i < sql.Length; i++)
            {
                int skip = OracleCommand.SkipQuoted(sql, i);
                if (skip > i)
                {
                    i = skip - 1;
                }
                else if (sql[i] == '(')
                {
                    depth++;
                }
                else if (sql[i] == ')')
                {
                    depth--;
                }
                else if (depth == 0 && !char.IsLetterOrDigit(sql[i - 1]) && sql[i - 1] != '_' && from.IsMatch(sql, i))
                {
                    return i;
                }
            }
            return sql.Length;
        }

        // Whether a sort key is a select item, its alias or its position.
        private static bool Selected(List<string> items, string key)
        {
            string k = Squeeze(Regex.Replace(key, @"\s+(asc|desc)\s*$", "", RegexOptions.IgnoreCase));
            if (Regex.IsMatch(k, @"^\d+$"))
            {
                return true;
            }
            foreach (string item in items)
            {
                Match alias = Regex.Match(item, @"^(.*\S)\s+(?:as\s+)?(\w+)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (Squeeze(item) == k || (alias.Success && (Squeeze(alias.Groups[1].Value) == k || alias.Groups[2].Value.ToLowerInvariant() == k)))
                {
                    return true;
                }
            }
            return false;
        }

        private static string Squeeze(string s)
        {
            return Regex.Replace(s, @"\s+", "").ToLowerInvariant();
        }
    }
}
