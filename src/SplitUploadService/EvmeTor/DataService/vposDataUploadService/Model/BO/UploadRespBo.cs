using Newtonsoft.Json;
using System;

namespace EvmeTor.DataService.vposDataUploadService.Model.BO
{
    /// <summary>
    /// The JSON names mix snake_case and camelCase. They must stay exactly as given to match the
    /// serialized form.
    /// </summary>
    public class UploadRespBo
    {
        /// <summary>
        /// t_pos_local_uploadfile表的id，主键
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }
        /// <summary>
        /// 是否返回消息
        /// </summary>
        [JsonProperty("is_upload_resp")]
        public bool IsUploadResp { get; set; }
        /// <summary>
        /// 操作类型
        /// </summary>
        [JsonProperty("action")]
        public string Action { get; set; }
        /// <summary>
        /// 上传时间
        /// </summary>
        [JsonProperty("updateTime")]
        public DateTime UpdateTime { get; set; }
        /// <summary>
        /// 上传的表名
        /// </summary>
        [JsonProperty("tableName")]
        public string TableName { get; set; }
        /// <summary>
        /// 商户id
        /// </summary>
        [JsonProperty("mkt_id")]
        public string MktId { get; set; }
        /// <summary>
        /// 目标数据中的长度，例如json中，oc_data字段是一个json对象，这个时候会把modal转换成string进入数据库，那此时oc_data会出现长度大于数据中字段的length。
        /// </summary>
        [JsonProperty("oc_aid")]
        public int OcAid { get; set; }
        /// <summary>
        /// 上传的数据
        /// </summary>
        [JsonProperty("oc_data")]
        public object OcData { get; set; }
        /// <summary>
        /// 上传后返回的信息
        /// </summary>
        [JsonProperty("msg")]
        public string Msg { get; set; }
        /// <summary>
        /// 上传数据后返回的状态，如果是数据为200说明服务器成功接收到数据
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }
        /// <summary>
        /// 上传数据的客户端类型
        /// </summary>
        [JsonProperty("clientType")]
        public string ClientType { get; set; }
        /// <summary>
        /// 表的描述信息
        /// </summary>
        [JsonProperty("tableDesc")]
        public string TableDesc { get; set; }
        /// <summary>
        /// 所属用户ID
        /// </summary>
        [JsonProperty("requestUserId")]
        public string requestUserId { get; set; }
    }
}
