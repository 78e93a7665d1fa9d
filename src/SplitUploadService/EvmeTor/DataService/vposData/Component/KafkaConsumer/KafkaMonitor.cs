/*
 * Runs one Kafka consumer loop per registered topic and answers through one shared producer.
 * AddConsumer only records tuples; StartAllConsumerAsync builds the producer, starts every loop on
 * its own long-running task and returns at once. A loop hands each message whose key equals its
 * registered key to the handler, and sends a non-null result to the reply topic under that same
 * key. StopAllConsumerAsync cancels the shared token, waits for every loop to close its consumer,
 * then flushes and disposes the producer.
 */
using Confluent.Kafka;
using EvmeTor.DataService.vposDataUploadService.Configuration;
using EvmeTor.DataService.vposDataUploadService.Logic.Monitor;
using EvmeTor.Market.Common.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EvmeTor.DataService.vposData.Component.KafkaConsumer
{
    /// <summary>
    /// Kafka: 每个主题一个消费者, 只处理本门店(key 为门店ID)的消息, 回复发送到该主题的回复主题
    /// </summary>
    public class KafkaMonitor : BaseServiceMonitor
    {
        private const string TAG = "KafkaMonitor";

        private readonly string bootstrapServers;
        private readonly string marketId;
        /// <summary>
        /// Read only by StartAllConsumerAsync, so consumers added after it get no loop.
        /// </summary>
        private readonly List<(string Topic, string Group, string Key, Func<string, string> Consumer, string ReplyTopic)> consumers = new List<(string, string, string, Func<string, string>, string)>();
        /// <summary>
        /// One token for all loops; once cancelled it stays cancelled, so loops started after
        /// StopAllConsumerAsync end at once.
        /// </summary>
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        private readonly List<Task> loops = new List<Task>();
        /// <summary>
        /// Built in StartAllConsumerAsync; SendPlainText needs it, so replies and direct sends work
        /// only after start.
        /// </summary>
        private IProducer<string, string> producer;

        public KafkaMonitor(string kafkaServerIp, string marketId)
        {
            this.bootstrapServers = kafkaServerIp;
            this.marketId = marketId;
        }

        public void AddConsumer(string topic, string groupName, string key, Func<string, string> consumer, string replyTopic)
        {
            consumers.Add((topic, groupName, key, consumer, replyTopic));
        }

        public Task StartAllConsumerAsync()
        {
            producer = new ProducerBuilder<string, string>(new ProducerConfig { BootstrapServers = bootstrapServers }).Build();
            foreach (var consumer in consumers)
            {
                // LongRunning gives each blocking Consume loop its own thread instead of holding a
                // pool thread; the task completes when Consume returns.
                loops.Add(Task.Factory.StartNew(() => Consume(consumer), TaskCreationOptions.LongRunning));
            }
            Log.i(TAG, $"Started {consumers.Count} consumer(s) on {bootstrapServers} for market {marketId}.");
            return Task.CompletedTask;
        }

        private void Consume((string Topic, string Group, string Key, Func<string, string> Consumer, string ReplyTopic) it)
        {
            // When the group has no committed offset, reading starts at the oldest retained
            // message instead of only new ones.
            var config = new ConsumerConfig
            {
                BootstrapServers = bootstrapServers,
                GroupId = it.Group,
                AutoOffsetReset = AutoOffsetReset.Earliest,
            };
            using (var consumer = new ConsumerBuilder<string, string>(config).Build())
            {
                consumer.Subscribe(it.Topic);
                while (!cancellation.IsCancellationRequested)
                {
                    try
                    {
                        // Blocks until a message arrives; cancelling the token makes it throw
                        // OperationCanceledException, which ends the loop below.
                        var record = consumer.Consume(cancellation.Token);
                        if (record?.Message == null || record.Message.Key != it.Key) continue;
                        Log.i(TAG, $"[{it.Topic}] {record.Message.Value}");
                        var reply = it.Consumer(record.Message.Value);
                        if (reply != null && it.ReplyTopic != null)
                        {
                            SendPlainText(it.ReplyTopic, it.Key, reply);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }
                    catch (Exception e)
                    {
                        Log.e(TAG, $"[{it.Topic}] {e.Message}");
                    }
                }
                consumer.Close();
            }
        }

        public async Task StopAllConsumerAsync()
        {
            cancellation.Cancel();
            await Task.WhenAll(loops);
            // Waits up to five seconds for queued replies to be delivered before the producer is
            // disposed.
            producer?.Flush(TimeSpan.FromSeconds(5));
            producer?.Dispose();
            Log.i(TAG, "Stopped the consumers.");
        }

        public override void RefreshConfiguration(GlobalConfiguration config)
        {
            _config = config;
        }

        public override void SendPlainText(string topic, string key, string msg)
        {
            // Produce is asynchronous; delivery failures show up only in this callback and are
            // just logged.
            producer.Produce(topic, new Message<string, string> { Key = key, Value = msg }, report =>
            {
                if (report.Error.IsError) Log.e(TAG, $"[{topic}] {report.Error.Reason}");
            });
        }
    }
}
