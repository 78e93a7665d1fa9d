/*
 * Holds one t_in_csmsg row for InMsgDao, with JsonProperty naming each column; ic_msg maps to Tip.
 */
using Newtonsoft.Json;

namespace EvmeTor.DataService.vposDataUploadService.Model.Entity
{
    public class InCsMsg
    {
        [JsonProperty("ic_id")]
        public long Id { get; set; }

        [JsonProperty("ic_status")]

        public string Status { get; set; }

        [JsonProperty("ic_data")]
        public string Data { get; set; }

        [JsonProperty("ic_msg")]
        public string Tip { get; set; }


        /// <summary>
        /// Bound as ic_store_id by InMsgDao.Insert.
        /// </summary>
        [JsonProperty("ic_store_id")]
        public int StoreId { get; set; }
    }
}
