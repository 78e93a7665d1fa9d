/*
 * Describes one upload request: its destination (cloud_url and endpoint), the market it belongs
 * to, and the JSON body to send. The JsonProperty names set the snake_case keys used when it is
 * serialized or read.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EvmeTor.DataService.vposDataUploadService.Model.DTO
{
    public class UploadConfirmationDTO
    {
        /// <summary>
        /// 本次请求的目的地
        /// </summary>
        [JsonProperty("cloud_url")]
        public string CloudUrl { get; set; }
        /// <summary>
        /// 市场ID
        /// </summary>
        [JsonProperty("mkt_id")]
        public long MarketId { get; set; }
        /// <summary>
        /// 上传的目标云服务路径
        /// </summary>
        [JsonProperty("endpoint")]
        public string Endpoint { get; set; }
        /// <summary>
        /// 上传的实际数据内容
        /// </summary>
        [JsonProperty("request_body")]
        public JObject RequestBody { get; set; }
    }
}
