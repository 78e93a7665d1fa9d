/*
 * Reads and updates the upload settings row in t_csmsg_setting, whose cs_store_id also serves as
 * the store id. GetSetting has no WHERE clause, so it returns whatever row QuerySingle yields from
 * the table.
 */
using EvmeTor.Market.Core.Dao;
using EvmeTor.DataService.vposDataUploadService.Model.Entity;
using System.Collections.Generic;

namespace EvmeTor.DataService.vposDataUploadService.DAL
{
    public class CloudMsgSettingDao : BaseDao
    {
        public int? GetStoreId()
        {
            var setting = GetSetting();
            if (setting == null) return null;
            else
                return setting.Id;
        }

        public CloudMsgSetting GetSetting()
        {
            string sql = $"SELECT * FROM DBA.t_csmsg_setting ";
            return QuerySingle<CloudMsgSetting>(sql);
        }

        public int Save(CloudMsgSetting setting)
        {
            var para = new Dictionary<string, object>();
            // Null status or trigger values are saved as empty strings, and the row is matched by
            // the setting's Id.
            para.Add("cs_default_status", setting.Status ?? string.Empty);
            para.Add("cs_trigger_on", setting.TriggerOn ?? string.Empty);
            string sql = $"UPDATE DBA.t_csmsg_setting SET cs_default_status = ?, cs_trigger_on =  ?  WHERE cs_store_id =  {setting.Id} ";
            return ExecuteSQL(sql, para);
        }
    }
}
