/*
 * Maps incoming Kafka topic names to handlers that turn a message body into a reply body.
 * LetConsumer returns null for unknown topics. Ping echoes the message back, and upload
 * confirmation always returns a JSON reply, whether it succeeds or fails.
 */
using EvmeTor.DataService.vposDataUploadService.Model.DTO;
using EvmeTor.DataService.vposDataUploadService.Service.Impl;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace EvmeTor.DataService.vposDataDownloadService.IM
{
    /// <summary>
    /// 主题的消费者: 收到的消息 -> 回复 (null 不回复)
    /// </summary>
    public static class TopicConsumerMap
    {
        /// <summary>
        /// Keys are exact topic names, and lookup is case-sensitive.
        /// </summary>
        private static readonly Dictionary<string, Func<string, string>> consumers = new Dictionary<string, Func<string, string>>
        {
            { "app-dataservice-vposdata-ping", OnPing },
            { "app-dataservice-vposdata-upload-confirmation", OnUploadConfirmation },
        };

        public static Func<string, string> LetConsumer(string topic)
        {
            return consumers.TryGetValue(topic, out var consumer) ? consumer : null;
        }

        private static string OnPing(string message)
        {
            // Reply shape: {"pong":<message>,"time":<local time as yyyy-MM-dd HH:mm:ss>}, written
            // compact.
            return new JObject { { "pong", message }, { "time", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") } }.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// 上传确认: 调用 ERP 云端接口并执行其 SQL, 回复结果或错误
        /// </summary>
        private static string OnUploadConfirmation(string message)
        {
            JObject reply;
            try
            {
                var dto = JObject.Parse(message).ToObject<UploadConfirmationDTO>();
                reply = new JObject { { "code", 200 }, { "msg", "success" }, { "data", new MarketServiceImpl().OnUploadConfirmation(dto) } };
            }
            catch (Exception e)
            {
                // GetBaseException gives the innermost exception's message, e.g. a JSON parse
                // error or a failure inside the service call, sent with code 500.
                reply = new JObject { { "code", 500 }, { "msg", e.GetBaseException().Message } };
            }
            return reply.ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}
