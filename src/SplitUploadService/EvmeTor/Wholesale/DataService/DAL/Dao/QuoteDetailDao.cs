/*
 * Deletes every detail line that belongs to one quote, selected by qo_id.
 */
using EvmeTor.Market.Core.Database.Helper;
using EvmeTor.Wholesale.DataService.DAL.Model.Entity;

namespace EvmeTor.Wholesale.DataService.DAL.Dao
{
    public class QuoteDetailDao : WholesaleDao<QuoteDetail>
    {
        public bool Delete(long quoteId)
        {
            var sql = $"DELETE FROM DBA.t_quote_detail WHERE qo_id = {quoteId}";
            // Any non-negative row count counts as success, so a quote with no detail lines still
            // returns true.
            return DbHelperOdbc.ExecuteSql(sql) >= 0;
        }
    }
}
