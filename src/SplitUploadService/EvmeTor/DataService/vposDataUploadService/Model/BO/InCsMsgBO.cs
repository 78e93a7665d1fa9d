namespace EvmeTor.DataService.vposDataUploadService.Model.BO
{
    /// <summary>
    /// Data is kept as a raw string, so any parsing of its content is left to the consumer.
    /// </summary>
    public class InCsMsgBO
    {
        /// <summary>
        /// 繼段雲商戶消息id
        /// </summary>
        public long Id { get; set; }
        /// <summary>
        /// 消息狀態
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// 消息數據
        /// </summary>
        public string Data { get; set; }
        /// <summary>
        /// 消息提示
        /// </summary>
        public string Tip { get; set; }
        /// <summary>
        /// 站號
        /// </summary>
        public int StoreId { get; set; }
    }
}
