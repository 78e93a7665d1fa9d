/*
 * Whitelists reply topic names: LetProducer returns the topic itself when it is listed and null
 * otherwise, and a null reply topic given to KafkaMonitor.AddConsumer turns replies off.
 */
using System.Collections.Generic;

namespace EvmeTor.DataService.vposDataDownloadService.IM
{
    /// <summary>
    /// 回复用的主题
    /// </summary>
    public static class TopicProducerMap
    {
        private static readonly HashSet<string> topics = new HashSet<string>
        {
            "app-dataservice-vposdata-pong",
            "app-dataservice-vposdata-upload-confirmation-reply",
        };

        public static string LetProducer(string topic)
        {
            return topics.Contains(topic) ? topic : null;
        }
    }
}
