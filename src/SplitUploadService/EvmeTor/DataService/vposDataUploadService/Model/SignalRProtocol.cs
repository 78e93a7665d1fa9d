using Newtonsoft.Json;

namespace EvmeTor.DataService.vposDataUploadService.Model
{
    /// <summary>
    /// SignalR协议类型
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class SignalRProtocol<T>
    {
        /// <summary>
        /// 消息类型
        /// </summary>
        [JsonProperty("code")]
        public int Code { get; set; }
        /// <summary>
        /// 消息
        /// </summary>
        [JsonProperty("msg")]
        public string Msg { get; set; }
        /// <summary>
        /// 消息数据
        /// </summary>
        [JsonProperty("data")]
        public T Data { get; set; }
    }

    /// <summary>
    /// 向店铺推送消息
    /// </summary>
    public class SignalRPushMessage
    {
        /// <summary>
        /// 推送消息的内容
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// 店铺用户ID
        /// </summary>
        public long StoreId { get; set; }
        /// <summary>
        /// 店铺名称
        /// </summary>
        public string StoreName { get; set; }
    }
}
