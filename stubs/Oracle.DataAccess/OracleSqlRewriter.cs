// Part of the stand-in for ODP.NET: rewrites the Oracle SQL that PostgreSQL can't parse, just
// before it runs. Each rewrite is one Oracle construct that the project's SQL uses.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Oracle.DataAccess.Client
{
    internal static partial class OracleSqlRewriter
    {
        internal static string Rewrite(string sql)
        {
            // PostgreSQL has no GROUPING_ID, but its GROUPING with several arguments returns the
            // same bit mask that Oracle's GROUPING_ID gives, so only the name changes.
            sql = Regex.Replace(sql, @"\bgrouping_id\s*\(", "grouping(", RegexOptions.IgnoreCase);
            sql = RewriteListagg(sql);
            sql = RewritePivot(sql);
            // Oracle accepts DELETE t WHERE ... without FROM and PostgreSQL does not; the
            // lookahead leaves a DELETE that already has FROM alone, and without a multiline
            // option the caret only matches a DELETE at the very start of the text.
            sql = Regex.Replace(sql, @"^(\s*)DELETE\s+(?!FROM\b)", "$1DELETE FROM ", RegexOptions.IgnoreCase);
            sql = RewriteUpdateSetAlias(sql);
            sql = RewriteGrandTotal(sql);
            sql = RewriteNumberKeyword(sql);
            sql = RewriteSubqueryAlias(sql);
            sql = RewriteEmptyStringComparison(sql);
            return sql;
        }

        // LISTAGG(e, s) WITHIN GROUP (ORDER BY k) [OVER (PARTITION BY p)] becomes
        // string_agg((e)::text, s ORDER BY k), or over the whole ordered partition when analytic.
        private static string RewriteListagg(string sql)
        {
            Regex start = new Regex(@"\blistagg\s*\(", RegexOptions.IgnoreCase);
            Regex within = new Regex(@"\G\s*within\s+group\s*\(\s*order\s+by\s+", RegexOptions.IgnoreCase);
            Regex over = new Regex(@"\G\s*over\s*\(", RegexOptions.IgnoreCase);
            Match m = start.Match(sql);
            while (m.Success)
            {
                int close = Close(sql, m.Index + m.Length - 1);
                List<string> args = SplitArgs(sql.Substring(m.Index + m.Length, close - m.Index - m.Length));
                Match w = within.Match(sql, close + 1);
                int wclose = Close(sql, sql.IndexOf('(', close + 1));
                string key = sql.Substring(w.Index + w.Length, wclose - w.Index - w.Length);
                string sep = args[1];
                string replacement;
                int end = wclose + 1;
                Match o = over.Match(sql, end);
                if (o.Success)
                {
                    int oclose = Close(sql, o.Index + o.Length - 1);
                    string window = sql.Substring(o.Index + o.Length, oclose - o.Index - o.Length);
                    replacement = "string_agg((" + args[0] + ")::text, " + sep + ") OVER (" + window
                        + " ORDER BY " + key + " ROWS BETWEEN UNBOUNDED PRECEDING AND UNBOUNDED FOLLOWING)";
                    end = oclose + 1;
                }
                else
                {
                    replacement = "string_agg((" + args[0] + ")::text, " + sep + " ORDER BY " + key + ")";
                }
                sql = sql.Substring(0, m.Index) + replacement + sql.Substring(end);
                m = start.Match(sql, m.Index + replacement.Length);
            }
            return sql;
        }

        // UPDATE t a SET a.c = ... becomes UPDATE t a SET c = ...: PostgreSQL names SET targets
        // without the alias.
        private static string RewriteUpdateSetAlias(string sql)
        {
            Match m = Regex.Match(sql, @"^\s*update\s+\w+\s+(?!set\b)(\w+)\s+set\b", RegexOptions.IgnoreCase);
            if (!m.Success)
            {
                return sql;
            }
            Match where = Regex.Match(sql.Substring(m.Length), @"\bwhere\b", RegexOptions.IgnoreCase);
            int end = where.Success ? m.Length + where.Index : sql.Length;
            string set = Regex.Replace(sql.Substring(m.Length, end - m.Length), @"\b" + m.Groups[1].Value + @"\.(\w+)(\s*=)", "$1$2", RegexOptions.IgnoreCase);
            return sql.Substring(0, m.Length) + set + sql.Substring(end);
        }

        // The index of the parenthesis that closes the one at open, skipping literals and comments.
        internal static int Close(string sql, int open)
        {
            int depth = 0;
            for (int i = open; i < sql.Length; i++)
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
                else if (sql[i] == ')' && --depth == 0)
                {
                    return i;
                }
            }
            throw new ArgumentException("Unbalanced parentheses in SQL text.");
        }

        // The top-level comma-separated arguments of an argument list.
        internal static List<string> SplitArgs(string list)
        {
            List<string> args = new List<string>();
            int depth = 0;
            int start = 0;
            for (int i = 0; i < list.Length; i++)
            {
                int skip = OracleCommand.SkipQuoted(list, i);
                if (skip > i)
                {
                    i = skip - 1;
                }
                else if (list[i] == '(')
                {
                    depth++;
                }
                else if (list[i] == ')')
                {
                    depth--;
                }
                else if (list[i] == ',' && depth == 0)
                {
                    args.Add(list.Substring(start, i - start).Trim());
                    start = i + 1;
                }
            }
            args.Add(list.Substring(start).Trim());
            return args;
        }
    }
}
