// Stand-in for the SQL.Formatter package (not served by NuGet here): compiled into the program.
// Format puts each main clause of a statement on its own line.
using System.Text.RegularExpressions;

namespace SQL.Formatter
{
    public static class SqlFormatter
    {
        private static readonly Regex Clause = new Regex(
            @"\s+(?=\b(?:FROM|WHERE|AND|OR|ORDER BY|GROUP BY|HAVING|VALUES|SET|BEGIN|END|ELSE|INSERT INTO|UPDATE|LEFT JOIN|JOIN)\b)(?=(?:[^']*'[^']*')*[^']*$)",
            RegexOptions.IgnoreCase);

        public static string Format(string sql)
        {
            return sql == null ? null : Clause.Replace(sql.Trim(), "\n");
        }
    }
}
