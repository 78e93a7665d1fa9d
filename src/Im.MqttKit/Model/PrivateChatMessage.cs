namespace EvmeTor.Im.MqttKit.Model
{
    /// <summary>
    /// Private chat envelope with an untyped body. SendPrivateMessage puts the plain message text
    /// into MetaData.
    /// </summary>
    public class PrivateChatMessage : MqttMessage<object>
    {
        /// <summary>
        /// 发送者 ID（如 user_123）
        /// </summary>
        public string SenderId { get; set; }

        /// <summary>
        /// 接收者 ID（如 user_456）
        /// </summary>
        public string ReceiverId { get; set; }

        /// <summary>
        /// 消息是否已加密（可选端到端加密机制）
        /// </summary>
        public bool IsEncrypted { get; set; }

        /// <summary>
        /// 是否是离线消息（用户上线后首次接收）
        /// </summary>
        public bool IsOfflineMessage { get; set; }

    }
}
