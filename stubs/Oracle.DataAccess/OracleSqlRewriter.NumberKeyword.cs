// Part of the stand-in for ODP.NET: a number literal run into the next word.
using System.Text.RegularExpressions;

namespace Oracle.DataAccess.Client
{
    internal static partial class OracleSqlRewriter
    {
        // valueflag=1group by, )>0and: Oracle's lexer ends a number where a letter starts,
        // PostgreSQL 15 rejects it as trailing junk, so a space goes in between. Literals and
        // comments are left as they are.
        private static string RewriteNumberKeyword(string sql)
        {
            return Regex.Replace(sql, @"'(?:[^']|'')*'|""[^""]*""|--[^\n]*|/\*.*?\*/|(?<![\w$#:.])(\d+(?:\.\d+)?)(?=[a-z_])",
                m => m.Groups[1].Success ? m.Value + " " : m.Value, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
    }
}
