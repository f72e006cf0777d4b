// Part of the stand-in for ODP.NET: a comparison with the empty string literal.
using System.Text;

namespace Oracle.DataAccess.Client
{
    internal static partial class OracleSqlRewriter
    {
        // x != '' (or =, <>, <, >, ...): Oracle's '' is NULL, so such a comparison is never true.
        // The literal becomes NULL, which PostgreSQL compares the same way.
        private static string RewriteEmptyStringComparison(string sql)
        {
            StringBuilder text = new StringBuilder();
            int i = 0;
            while (i < sql.Length)
            {
                int end = OracleCommand.SkipQuoted(sql, i);
                if (end == i + 2 && sql[i] == '\'' && EndsWithComparison(text))
                {
                    text.Append("NULL");
                }
                else
                {
                    text.Append(sql, i, end > i ? end - i : 1);
                }
                i = end > i ? end : i + 1;
            }
            return text.ToString();
        }

        private static bool EndsWithComparison(StringBuilder text)
        {
            int k = text.Length - 1;
            while (k >= 0 && char.IsWhiteSpace(text[k]))
            {
                k--;
            }
            return k >= 0 && (text[k] == '=' || text[k] == '<' || text[k] == '>');
        }
    }
}
