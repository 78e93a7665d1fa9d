/*
 * Holds the t_csmsg_setting row read and saved by CloudMsgSettingDao; cs_store_id maps to Id,
 * which GetStoreId returns and Save uses to pick the row.
 */
using Newtonsoft.Json;

namespace EvmeTor.DataService.vposDataUploadService.Model.Entity
{
    /// <summary>
    /// 上传推送开关
    /// </summary>
    public class CloudMsgSetting
    {
        [JsonProperty("cs_store_id")]
        public int Id { get; set; }
        
        /// <summary>
        /// 上发状态
        /// </summary>
        [JsonProperty("cs_default_status")]
        public string Status { get; set; }

        /// <summary>
        /// 触发机制
        /// </summary>
        [JsonProperty("cs_trigger_on")]
        public string TriggerOn { get; set; }
    }
}
