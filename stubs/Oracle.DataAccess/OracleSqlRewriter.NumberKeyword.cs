// Part of the stand-in for ODP.NET: a number literal written against the next word.
using System.Text;
using System.Text.RegularExpressions;

namespace Oracle.DataAccess.Client
{
    internal static partial class OracleSqlRewriter
    {
        // 1=1group by: Oracle's lexer ends a number literal where a letter starts; PostgreSQL 15
        // rejects it as trailing junk, so a space goes between them (outside literals and names).
        private static string RewriteNumberKeyword(string sql)
        {
            Regex number = new Regex(@"(?<![\w.$#:])(\d+(?:\.\d+)?)(?=[A-Za-z_])");
            StringBuilder text = new StringBuilder();
            int i = 0;
            while (i < sql.Length)
            {
                int plain = i;
                while (i < sql.Length && OracleCommand.SkipQuoted(sql, i) == i)
                {
                    i++;
                }
                text.Append(number.Replace(sql.Substring(plain, i - plain), "$1 "));
                if (i < sql.Length)
                {
                    int end = OracleCommand.SkipQuoted(sql, i);
                    text.Append(sql, i, end - i);
                    i = end;
                }
            }
            return text.ToString();
        }
    }
}
