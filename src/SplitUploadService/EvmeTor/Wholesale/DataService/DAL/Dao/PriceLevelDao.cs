/*
 * Gives ItemPriceLevel the generic save, insert, update, query and max-id operations of
 * WholesaleDao, adding none of its own.
 */
using EvmeTor.Wholesale.DataService.DAL.Model.Entity;

namespace EvmeTor.Wholesale.DataService.DAL.Dao
{
    public class PriceLevelDao : WholesaleDao<ItemPriceLevel>
    {
    }
}
