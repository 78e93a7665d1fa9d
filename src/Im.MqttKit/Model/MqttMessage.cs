using System;

namespace EvmeTor.Im.MqttKit.Model
{
    /// <summary>
    /// Common envelope for messages sent over MQTT. MetaData carries the typed body, and the other
    /// fields describe how and when the message was sent.
    /// </summary>
    public class MqttMessage<T>
    {
        /// <summary>
        /// 消息主题（建议按功能+用户区分）
        /// </summary>
        public string Topic { get; set; }

        /// <summary>
        /// 消息内容体（一般为 JSON 序列化后的字符串）
        /// </summary>
        public byte[] Payload { get; set; }

        /// <summary>
        /// 唯一消息 ID（用于去重、ACK）
        /// </summary>
        public string MessageId { get; set; }

        /// <summary>
        /// 时间戳（UTC 时间）
        /// </summary>
        public DateTime TimestampUtc { get; set; }

        /// <summary>
        /// 发布质量等级（0：最多一次，1：至少一次，2：只传一次）
        /// </summary>
        public int QoS { get; set; }

        /// <summary>
        /// 是否让 Broker 保留最后一条消息
        /// </summary>
        public bool Retain { get; set; }

        /// <summary>
        /// 是否是重发的消息（防止消息风暴）
        /// </summary>
        public bool IsDuplicate { get; set; }

        /// <summary>
        /// 客户端标识（可选，用于日志追踪）
        /// </summary>
        public string ClientId { get; set; }


        /// <summary>
        /// 消息负载
        /// </summary>
        public T MetaData { get; set; }

        /// <summary>
        /// TimestampUtc defaults to the moment of construction in UTC. An object initializer that
        /// sets it afterwards replaces this value.
        /// </summary>
        public MqttMessage()
        {
            TimestampUtc = DateTime.UtcNow;
        }
    }
}
