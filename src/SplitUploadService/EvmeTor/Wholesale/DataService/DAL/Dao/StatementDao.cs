/*
 * Saves a Statement through the shared save-SQL builder, rewriting the generated text when it
 * holds a null cs_id.
 */
using EvmeTor.Market.Core.Database.Helper;
using EvmeTor.Wholesale.DataService.DAL.Model.Entity;
using EvmeTor.Wholesale.DataService.DAL.Util;
using System.Text.RegularExpressions;

namespace EvmeTor.Wholesale.DataService.DAL.Dao
{
    public class StatementDao : WholesaleDao<Statement>
    {
        public int InsertOrUpdateOn(Statement statment)
        {
            var sql = SQLUtil.CreateSaveSQL(statment);
            // Looks for a cs_cmr = 'value' fragment with a non-empty quoted value.
            Match match = Regex.Match(sql, @"cs_cmr\s*=\s*'[^']+'");

            if (match.Success)
            {
                // 输出匹配到的内容
                System.Console.WriteLine("提取到的内容: " + match.Value);


                // When a null cs_id fragment also appears, every occurrence is replaced with the
                // cs_cmr fragment. For example, "cs_id = NULL" combined with the match "cs_cmr =
                // 'C1'" becomes "cs_cmr = 'C1'".
                Match matchNULL = Regex.Match(sql, @"cs_id\s*=\s*NULL");
                if (matchNULL.Success)
                {
                    // 输出匹配到的内容
                    System.Console.WriteLine("提取到的内容: " + matchNULL.Value);
                    var sqlNext = sql.Replace(matchNULL.Value, match.Value);
                    return DbHelperOdbc.ExecuteSql(sqlNext);
                }


            }

            // When either fragment is missing, the generated SQL runs unchanged. The result is the
            // row count from ExecuteSql.
            return DbHelperOdbc.ExecuteSql(sql);
        }


    }
}
