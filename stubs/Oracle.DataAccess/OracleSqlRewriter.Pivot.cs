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
        private static readonly Regex Identifier = new Regex(@"^[A-Za-z_][\w$#]*$");
        private static readonly string[] NotAnAlias =
        {
            "where", "group", "order", "having", "union", "intersect", "minus", "except", "join", "inner",
            "left", "right", "full", "cross", "natural", "on", "connect", "start", "fetch", "offset", "limit", "for", "window"
        };

        // src PIVOT (agg(e) [[AS] a], ... FOR c IN (v [[AS] n], ...)) [alias] becomes
        // (SELECT <other columns of src>, agg(CASE WHEN c = v THEN e END) AS n_a, ... FROM src
        // GROUP BY <other columns>) alias. As in Oracle, the rows are grouped by every column of
        // the source that the pivot clause doesn't name, and a column is named n_a, or n without
        // an aggregate alias, or after the value itself without n. src is a query in parentheses
        // or a WITH query of the same statement, whose select list gives the columns.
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

                HashSet<string> named = Words(column);
                // Each aggregate as "agg([DISTINCT ]", its argument and its alias.
                List<string[]> aggs = new List<string[]>();
                foreach (string agg in SplitArgs(body.Substring(0, forAt)))
                {
                    int open = agg.IndexOf('(');
                    int aggClose = Close(agg, open);
                    string arg = agg.Substring(open + 1, aggClose - open - 1).Trim();
                    named.UnionWith(Words(arg));
                    Match distinct = Regex.Match(arg, @"^(?:distinct|all)\s+", RegexOptions.IgnoreCase);
                    aggs.Add(new[] { agg.Substring(0, open) + "(" + distinct.Value, arg == "*" ? "1" : arg.Substring(distinct.Length),
                        Regex.Replace(agg.Substring(aggClose + 1).Trim(), @"^as\s+", "", RegexOptions.IgnoreCase) });
                }
                List<string> aggregates = new List<string>();
                foreach (string value in values)
                {
                    Match v = Regex.Match(value, @"^(.*?)\s+(?:as\s+)?([A-Za-z_][\w$#]*|""[^""]+"")$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    string key = v.Success ? v.Groups[1].Value : value;
                    foreach (string[] agg in aggs)
                    {
                        List<string> parts = new List<string> { v.Success ? v.Groups[2].Value : value };
                        if (agg[2].Length > 0)
                        {
                            parts.Add(agg[2]);
                        }
                        string name = parts.All(p => Identifier.IsMatch(p))
                            ? string.Join("_", parts)
                            : "\"" + string.Join("_", parts.Select(p => p.Trim('"'))) + "\"";
                        aggregates.Add(agg[0] + "CASE WHEN " + column + " = " + key + " THEN " + agg[1] + " END) AS " + name);
                    }
                }
                List<string> groups = SourceColumns(sql, source).Where(c => !named.Contains(c.Trim('"').ToLowerInvariant())).ToList();

                if (source.StartsWith("(") && Close(source, 0) == source.Length - 1)
                {
                    source += " pivot_source_" + n;
                }
                string replacement = "(SELECT " + string.Join(", ", groups.Concat(aggregates)) + " FROM " + source
                    + (groups.Count > 0 ? " GROUP BY " + string.Join(", ", groups) : "") + ")";
                Match after = Regex.Match(sql.Substring(close + 1), @"^\s*(?:as\s+)?([A-Za-z_][\w$#]*|""[^""]+"")", RegexOptions.IgnoreCase);
                if (!after.Success || NotAnAlias.Contains(after.Groups[1].Value.ToLowerInvariant()))
                {
                    replacement += " pivot_" + n;
                }
                sql = sql.Substring(0, start) + replacement + sql.Substring(close + 1);
                m = PivotStart.Match(sql, start + replacement.Length);
            }
            return sql;
        }

        // Where the source of the PIVOT at pivot begins: "(query) [alias]", "name alias" or "name".
        private static int SourceStart(string sql, int pivot)
        {
            int i = pivot - 1;
            while (char.IsWhiteSpace(sql[i]))
            {
                i--;
            }
            if (sql[i] == ')')
            {
                return Open(sql, i);
            }
            int word = i;
            while (word > 0 && (char.IsLetterOrDigit(sql[word - 1]) || "_$#.\"".IndexOf(sql[word - 1]) >= 0))
            {
                word--;
            }
            int j = word - 1;
            while (j >= 0 && char.IsWhiteSpace(sql[j]))
            {
                j--;
            }
            if (j >= 0 && sql[j] == ')')
            {
                return Open(sql, j);
            }
            Match table = Regex.Match(sql.Substring(0, j + 1), @"([\w$#.""]+)$");
            if (table.Success && !Regex.IsMatch(table.Value, @"^(from|join)$", RegexOptions.IgnoreCase))
            {
                return table.Index;
            }
            return word;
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
                string name = Regex.Match(source, @"^[\w$#.""]+").Value;
                Match cte = Regex.Match(sql, @"(?:\bwith\s+|,\s*)" + Regex.Escape(name) + @"\s+as\s*\(", RegexOptions.IgnoreCase);
                if (!cte.Success)
                {
                    throw new NotSupportedException("PIVOT over " + name + ": only a subquery or a WITH query gives its columns.");
                }
                int open = cte.Index + cte.Length - 1;
                query = sql.Substring(open + 1, Close(sql, open) - open - 1);
            }
            Match select = Regex.Match(query, @"^\s*select\s+(?:(?:distinct|unique|all)\s+)?", RegexOptions.IgnoreCase);
            int from = TopLevelWord(query, select.Length, "from");
            List<string> columns = new List<string>();
            foreach (string item in SplitArgs(query.Substring(select.Length, from - select.Length)))
            {
                Match alias = Regex.Match(item, @"(?:^|[\s)])(?:as\s+)?([A-Za-z_][\w$#]*|""[^""]+"")$", RegexOptions.IgnoreCase);
                if (Regex.IsMatch(item, @"^[\w$#.]+$"))
                {
                    columns.Add(item.Substring(item.LastIndexOf('.') + 1));
                }
                else if (alias.Success)
                {
                    columns.Add(alias.Groups[1].Value);
                }
                else
                {
                    throw new NotSupportedException("PIVOT over a select list item without a name: " + item);
                }
            }
            return columns;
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
            return new HashSet<string>(Regex.Matches(bare, @"[A-Za-z_][\w$#]*|""[^""]+""").Cast<Match>().Select(w => w.Value.Trim('"').ToLowerInvariant()));
        }
    }
}
