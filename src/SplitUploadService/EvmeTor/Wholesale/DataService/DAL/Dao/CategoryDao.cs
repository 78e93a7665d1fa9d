/*
 * Looks up item categories in DBA.t_item_category, either as the category number for an exact name
 * or as the highest number in use, with 0 when the table is empty.
 */
using EvmeTor.Market.Core.Database.Helper;
using EvmeTor.Wholesale.DataService.DAL.Model.Entity;
using System;
using System.Collections.Generic;

namespace EvmeTor.Wholesale.DataService.DAL.Dao
{
    public class CategoryDao : WholesaleDao<Category>
    {
        [Query(SQL = "SELECT cat_no FROM DBA.t_item_category WHERE cat_name =? ")]
        public int? GetIdByName(string name)
        {
            var param = new Dictionary<string, Object>();
            param["cat_name"] = name;

            var sql = "SELECT cat_no FROM DBA.t_item_category WHERE cat_name =? ";
            var entity = QuerySingle(sql, param);
            // The null-conditional access yields null when QuerySingle returns no entity, so an
            // unknown name gives null.
            return entity?.Id;
        }

        public int GetMaxId()
        {
            // Max over no rows is NULL, and ISNULL maps that to 0.
            var sql = "SELECT ISNULL(CONVERT(int,max(cat_no)), 0) FROM DBA.t_item_category ";
            var max = DbHelperOdbc.ExecuteScalar(sql);
            return Convert.ToInt32(max);
        }
    }
}
