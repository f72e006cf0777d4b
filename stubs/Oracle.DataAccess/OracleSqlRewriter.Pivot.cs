// Part of the stand-in for ODP.NET: Oracle's PIVOT, which PostgreSQL lacks, as conditional
// aggregation.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Oracle.DataAccess.Client
{
    internal static partial class OracleSqlRewriter
    {
        private static readonly Regex PivotStart = new Regex(@"\bpivot\s*\(", RegexOptions.IgnoreCase);

        // src PIVOT (agg(e) [a] FOR c IN (v AS n, ...)) becomes (SELECT <other columns of src>,
        // agg(CASE WHEN c = v THEN e END) AS n_a, ... FROM src GROUP BY <other columns>) pivot_1.
        // As in Oracle, the rows are grouped by every column of the source that the pivot clause
        // doesn't name, and a column is named n_a, or n without an aggregate alias. src is
        // "(query) alias" or a WITH query of the same statement, whose select list gives the
        // columns.
        private static string RewritePivot(string sql)
        {
            Match m = PivotStart.Match(sql);
            for (int n = 1; m.Success; n++)
            {
                int start = SourceStart(sql, m.Index);
                string source = sql.Substring(start, m.Index - start).Trim();
                int close = Close(sql, m.Index + m.Length - 1);
                string body = sql.Substring(m.Index + m.Length, close - m.Index - m.Length);

                int forAt = TopLevelWord(body, 0, "for");
                int inAt = TopLevelWord(body, forAt + 3, "in");
                string column = body.Substring(forAt + 3, inAt - forAt - 3).Trim();
                int listOpen = body.IndexOf('(', inAt);
                List<string> values = SplitArgs(body.Substring(listOpen + 1, Close(body, listOpen) - listOpen - 1));

                string agg = body.Substring(0, forAt).Trim();
                int open = agg.IndexOf('(');
                int aggClose = Close(agg, open);
                string arg = agg.Substring(open + 1, aggClose - open - 1).Trim();
                string alias = agg.Substring(aggClose + 1).Trim();
                HashSet<string> named = Words(column);
                named.UnionWith(Words(arg));

                List<string> groups = SourceColumns(sql, source).Where(c => !named.Contains(c.ToLowerInvariant())).ToList();
                IEnumerable<string> aggregates = values.Select(value =>
                {
                    Match v = Regex.Match(value, @"^(.*?)\s+as\s+(\w+)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    return agg.Substring(0, open) + "(CASE WHEN " + column + " = " + v.Groups[1].Value + " THEN " + arg + " END) AS "
                        + v.Groups[2].Value + (alias.Length > 0 ? "_" + alias : "");
                });
                string replacement = "(SELECT " + string.Join(", ", groups.Concat(aggregates)) + " FROM " + source
                    + " GROUP BY " + string.Join(", ", groups) + ") pivot_" + n;
                sql = sql.Substring(0, start) + replacement + sql.Substring(close + 1);
                m = PivotStart.Match(sql, start + replacement.Length);
            }
            return sql;
        }

        // Where the source of the PIVOT at pivot begins: "(query) alias" or a name.
        private static int SourceStart(string sql, int pivot)
        {
            int word = pivot - 1;
            while (char.IsWhiteSpace(sql[word]))
            {
                word--;
            }
            while (IsWordChar(sql[word - 1]))
            {
                word--;
            }
            int j = word - 1;
            while (char.IsWhiteSpace(sql[j]))
            {
                j--;
            }
            return sql[j] == ')' ? Open(sql, j) : word;
        }

        // The output columns of the source: the select list of the query in parentheses, or of
        // the WITH query of that name.
        private static List<string> SourceColumns(string sql, string source)
        {
            string query;
            if (source.StartsWith("("))
            {
                query = source.Substring(1, Close(source, 0) - 1);
            }
            else
            {
                Match cte = Regex.Match(sql, @"\b" + Regex.Escape(source) + @"\s+as\s*\(", RegexOptions.IgnoreCase);
                int cteOpen = cte.Index + cte.Length - 1;
                query = sql.Substring(cteOpen + 1, Close(sql, cteOpen) - cteOpen - 1);
            }
            Match select = Regex.Match(query, @"^\s*select\s+(?:distinct\s+)?", RegexOptions.IgnoreCase);
            int from = TopLevelWord(query, select.Length, "from");
            // Each item is named by its alias, or by its column without the table.
            return SplitArgs(query.Substring(select.Length, from - select.Length))
                .Select(item => Regex.Match(item, @"(\w+)$").Value)
                .ToList();
        }

        // The index of keyword as a whole word outside parentheses, literals and comments.
        private static int TopLevelWord(string text, int from, string keyword)
        {
            int depth = 0;
            for (int i = from; i < text.Length; i++)
            {
                int skip = OracleCommand.SkipQuoted(text, i);
                if (skip > i)
                {
                    i = skip - 1;
                }
                else if (text[i] == '(')
                {
                    depth++;
                }
                else if (text[i] == ')')
                {
                    depth--;
                }
                else if (depth == 0 && string.Compare(text, i, keyword, 0, keyword.Length, StringComparison.OrdinalIgnoreCase) == 0
                    && (i == 0 || !IsWordChar(text[i - 1])) && (i + keyword.Length == text.Length || !IsWordChar(text[i + keyword.Length])))
                {
                    return i;
                }
            }
            throw new ArgumentException("No " + keyword.ToUpperInvariant() + " in: " + text);
        }

        // The index of the parenthesis that opens the one that closes at close.
        private static int Open(string sql, int close)
        {
            Stack<int> open = new Stack<int>();
            for (int i = 0; i < close; i++)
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
                else if (sql[i] == ')')
                {
                    open.Pop();
                }
            }
            return open.Pop();
        }

        private static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '$' || c == '#';
        }

        // The lower-case names used in an expression, outside literals.
        private static HashSet<string> Words(string expr)
        {
            string bare = Regex.Replace(expr, @"'[^']*'", "");
            return new HashSet<string>(Regex.Matches(bare, @"[A-Za-z_]\w*").Cast<Match>().Select(w => w.Value.ToLowerInvariant()));
        }
    }
}
