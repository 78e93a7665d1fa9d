/*
 * Returns every DBA.t_summit_data_out row whose do_type equals the given type, as the list that
 * the base class's Query builds.
 */
using EvmeTor.Wholesale.DataService.DAL.Model.Entity;
using System;
using System.Collections.Generic;

namespace EvmeTor.Wholesale.DataService.DAL.Dao
{
    public class DataOutDao : WholesaleDao<DataOut>
    {
        public List<DataOut> FindByType(int type)
        {
            var param = new Dictionary<string, Object>();
            param["do_type"] = type;

            var sql = "SELECT * FROM DBA.t_summit_data_out WHERE do_type = ? ";
            return Query(sql, param);
        }
    }
}
