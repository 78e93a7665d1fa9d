/*
 * Reads the highest brand id in DBA.t_brand_lst and returns it as an int, or 0 when the table has
 * no rows.
 */
using EvmeTor.Market.Core.Database.Helper;
using EvmeTor.Wholesale.DataService.DAL.Model.Entity;
using System;

namespace EvmeTor.Wholesale.DataService.DAL.Dao
{
    public class BrandDao : WholesaleDao<Brand>
    {
        public int GetMaxBrandID()
        {
            // On an empty table max gives NULL, and ISNULL turns it into 0, so Convert.ToInt32
            // receives 0.
            var max= DbHelperOdbc.ExecuteScalar("SELECT ISNULL(CONVERT(int,max(bnd_id)), 0) FROM DBA.t_brand_lst"); 
            return Convert.ToInt32(max);
        }
    }
}
