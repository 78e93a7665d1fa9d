/*
 * Wraps an MQTTnet client for a chat service, keeping a map of topic filters to callbacks that is
 * replayed on every connect and consulted for each incoming message. The constructor wires the
 * client's connect, disconnect and receive events to private handlers. A disconnect waits five
 * seconds, raises Offline and, once auto-reconnect is enabled, makes one reconnect attempt whose
 * wait doubles after each failure. The volatile flags Reconnecting and stopReconnect coordinate
 * DisposeAsync with a reconnect running on the event thread. Publishing requires a live
 * connection, and the chat helpers wrap text or JSON in model objects serialized with
 * Newtonsoft.Json.
 */
using EvmeTor.Im.MqttKit.Model;
using EvmeTor.Market.Common.Util;
using MQTTnet;
using MQTTnet.Exceptions;
using MQTTnet.Packets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace EvmeTor.Im.MqttKit
{
    public class MqttService
    {
        private const string TAG = nameof(MqttService);
        private readonly IMqttClient _client;
        private readonly MqttClientOptions _options;
        private string _clientId;
        bool EnableAutoReconnect;
        /// <summary>
        /// Keys are MQTT topic filters, which may contain wildcards, and each maps to the callback
        /// that gets the topic and UTF-8 payload of a matching message.
        /// </summary>
        private readonly ConcurrentDictionary<string, Action<string, string>> subscribeTopics = new();
        private volatile bool Reconnecting = false;
        private volatile bool stopReconnect = false;
        /// <summary>
        /// Seconds to wait before the next reconnect attempt; it resets to 1 on success and doubles
        /// on failure.
        /// </summary>
        private volatile int reconnectInterval = 1;

        /// <summary>
        /// Broker host name.
        /// </summary>
        string _brokerHost;
        /// <summary>
        /// Broker port.
        /// </summary>
        int _brokerPort;
        /// <summary>
        /// 上线事件回调委托
        /// </summary>
        public Func<string, Task> Online;
        /// <summary>
        /// 下线事件回调委托
        /// </summary>
        public Func<string, Task> Offline;

        public MqttService(string brokerHost, int brokerPort, string clientId)
        {
            _brokerHost = brokerHost;
            _brokerPort = brokerPort;
            _clientId = clientId;
            var factory = new MqttClientFactory();
            _client = factory.CreateMqttClient();

            // The 60-second keep-alive sets how long the connection can stay idle before the
            // client pings the broker.
            _options = new MqttClientOptionsBuilder()
                .WithTcpServer(brokerHost, brokerPort, AddressFamily.Unspecified)
                .WithClientId(clientId)
                .WithKeepAlivePeriod(TimeSpan.FromSeconds(60))
                .Build();

            _client.ConnectedAsync += async (args) => await OnConnectedAsync(args);
            _client.DisconnectedAsync += async (args) => await OnDisconnectedAsync(args);
            _client.ApplicationMessageReceivedAsync += async (args) => await OnMessageReceived(args);
        }
        private async Task OnConnectedAsync(MqttClientConnectedEventArgs args)
        {
            Console.WriteLine("✅ Connected to MQTT broker.");
            await Task.Delay(100);
            Log.i(TAG, $"Connected to MQTT broker. [{_brokerHost}:{_brokerPort}] - Client Id: {_clientId}");

            // 恢复订阅
            foreach (var subscription in subscribeTopics)
            {
                string topic = subscription.Key;
                await _client.SubscribeAsync(new MqttTopicFilterBuilder().WithTopic(topic).Build());
            }

            // Online is awaited by blocking, so this connect handler does not return until the
            // callback finishes.
            Online?.Invoke("online").GetAwaiter().GetResult();
        }

        private async Task OnDisconnectedAsync(MqttClientDisconnectedEventArgs args)
        {
            Console.WriteLine($"❌ Disconnected from MQTT broker.   [Reason] {args.Reason}");
            Console.WriteLine($"=========== MQTT Disconnected Exception =================");
            Console.WriteLine($"{args.Exception?.Message ?? ""}");
            Console.WriteLine($"=========================================================");
            Log.i(TAG, $"Disconnected from MQTT broker.  [Reason] {args.Reason}");

            // The five-second pause gives DisposeAsync time to set stopReconnect, so a deliberate
            // shutdown skips both Offline and the reconnect.
            await Task.Delay(5000);
            if (stopReconnect)
            {
                return;
            }

            // 通知中断
            Offline?.Invoke("offline").GetAwaiter().GetResult();

            if (EnableAutoReconnect)
            {
                Log.i(TAG, $"Enter the reconnection process.");
                await this.TryReconnectAsync();
            }
        }

        /// <summary>
        /// Makes a single attempt per call, with no loop; when it fails, only the longer interval
        /// is carried over to the next call.
        /// </summary>
        private async Task TryReconnectAsync()
        {
            if (!_client.IsConnected)
            {
                Reconnecting = true;
                try
                {
                    var tid = Thread.CurrentThread.ManagedThreadId;
                    Console.WriteLine($"🔄 尝试重连中...（延迟 {reconnectInterval * 1000}ms） Thread ID: {tid}");
                    Log.i(TAG, $"🔄 Attempting to reconnect... ( Delay {reconnectInterval * 1000}ms) ");

                    // Blocks the current thread instead of awaiting, polling stopReconnect so
                    // DisposeAsync can cut the wait short.
                    InternalDelay(reconnectInterval, () => stopReconnect);
                    if (stopReconnect)
                        return;

                    var res = await _client.ConnectAsync(_options);
                    reconnectInterval = 1;
                }
                catch (Exception ex)
                {
                    // The back-off runs 1, 2, 4, 8, 16, then stays at 30 seconds, because
                    // min(16*2, 30) is 30.
                    int delaySec = Math.Min(reconnectInterval * 2, 30);
                    reconnectInterval = delaySec;
                    Log.e(TAG, "Failed to connect the broken. " + ex.Message);
                }
                finally
                {
                    // Clearing this in finally lets DisposeAsync's wait loop and
                    // ConnectAsyncWithAutoReconnect go on after both success and failure.
                    Reconnecting = false;
                }
            }

            Console.WriteLine("已经跳出重连循环...");
        }

        /// <summary>
        /// Checks the condition every 500 ms, so a stop request is seen within half a second, while
        /// the full wait can run up to one poll past delay seconds because the loop continues while
        /// the elapsed time is less than or equal to delay.
        /// </summary>
        private void InternalDelay(int delay, Func<bool> condiation)
        {
            DateTime start = DateTime.Now;
            DateTime end = DateTime.Now;
            TimeSpan diff = new TimeSpan(0);
            while (diff <= TimeSpan.FromSeconds(delay))
            {
                var result = condiation();
                if (result)
                    return;
                Thread.Sleep(500);
                end = DateTime.Now;
                diff = end - start;
            }
        }

        private async Task OnMessageReceived(MqttApplicationMessageReceivedEventArgs args)
        {
            string topic = args.ApplicationMessage.Topic;
            string msg = Encoding.UTF8.GetString(args.ApplicationMessage.Payload);

            // Every stored filter is compared against the incoming topic, so a message matching
            // several filters, such as a/+ and a/#, runs each of their callbacks in turn on the
            // receive thread.
            foreach (var subscription in subscribeTopics)
            {
                // 判断 Topic 是否匹配
                if (MqttTopicFilterComparer.Compare(topic, subscription.Key) != MqttTopicFilterCompareResult.IsMatch)
                    continue;

                Action<string, string> callback = subscription.Value;
                if (callback != null)
                {
                    callback(topic, msg);
                }
            }
            await Task.Delay(100);
        }

        private async Task ConnectAsync()
        {
            if (!_client.IsConnected)
            {
                var result = await _client.ConnectAsync(_options);
                Console.WriteLine(result);
            }
        }

        /// <summary>
        /// Refuses to start while a reconnect attempt is still in progress, then clears
        /// stopReconnect so that a disconnect after DisposeAsync can reconnect again.
        /// </summary>
        public async Task ConnectAsyncWithAutoReconnect()
        {
            if (Reconnecting)
            {
                throw new Exception($"The reconnection thread is still running and has not been released.");
            }

            EnableAutoReconnect = true;
            stopReconnect = false;
            await ConnectAsync();
        }

        /// <summary>
        /// 发布信息
        /// </summary>
        /// <param name="topic">发布主题</param>
        /// <param name="message">消息内容</param>
        /// <returns></returns>
        public async Task PublishAsync(string topic, string message)
        {
            // Publishing never queues: a disconnected client causes an exception, and nothing is
            // sent.
            if (_client.IsConnected)
            {
                var mqttMessage = new MqttApplicationMessageBuilder()
                    .WithTopic(topic)
                    .WithPayload(message)
                    .WithRetainFlag(false)
                    .Build();

                await _client.PublishAsync(mqttMessage);
                Console.WriteLine($"📤 Published message to {topic}: {message}");
            }
            else
            {
                throw new MqttClientNotConnectedException();
            }
        }

        /// <summary>
        /// 发送私聊消息
        /// </summary>
        /// <param name="senderId"></param>
        /// <param name="receiverId"></param>
        /// <param name="messageText"></param>
        /// <returns></returns>
        public async Task SendPrivateMessage(string senderId,string receiverId, string messageText)
        {
            // Each receiver gets its own topic, so a client listening for messages addressed to
            // user_456 subscribes to this path ending in that ID.
            var topic = $"web/backoffice/webbkoff/private/{receiverId}";
            var payload = new PrivateChatMessage
            {
                SenderId = senderId,
                ReceiverId = receiverId,
                TimestampUtc = DateTime.UtcNow,
                Topic = topic,
                ClientId = senderId,
                MetaData = messageText
            };

            var json = JsonConvert.SerializeObject(payload);
            await PublishAsync(topic, json);
        }

        /// <summary>
        /// 发送广播消息（通知所有在线用户）
        /// </summary>
        /// <param name="topic">广播主题</param>
        /// <param name="message">消息内容</param>
        /// <returns></returns>
        public async Task SendBroadcastAsync(string topic, string message)
        {
            var payload = new MqttMessage<JToken>
            {
                Topic = topic,
                MessageId = Guid.NewGuid().ToString(),
                ClientId = this._clientId,
                MetaData = JToken.Parse(message)
            };

            var json = JsonConvert.SerializeObject(payload);
            await PublishAsync(topic, json);
        }

        public void Subscribe(string topic, Action<string, string> callback)
        {
            // A topic already in the map is ignored, and its first callback is kept; while
            // disconnected, the topic is only stored and gets subscribed on the next connect.
            if (subscribeTopics.TryAdd(topic, callback))
            {
                if (_client != null && _client.IsConnected)
                {
                    try
                    {
                        var result = _client.SubscribeAsync(topic).GetAwaiter().GetResult();
                        var code = result.Items.First().ResultCode;
                        // Result codes above GrantedQoS2 are broker refusals, so they are turned
                        // into an exception and handled by the rollback below.
                        if (code > MqttClientSubscribeResultCode.GrantedQoS2)
                        {
                            throw new Exception($"The broker refused the subscription to {topic}. [{code}]");
                        }
                    }
                    catch
                    {
                        // Removing the entry on any failure keeps the map from replaying a
                        // subscription the broker never granted.
                        subscribeTopics.TryRemove(topic, out _);
                        throw;
                    }
                }
            }
        }

        public void Unsubscribe(string topic)
        {
            // Offline, the topic is only dropped from the map, so it is not replayed on the next
            // connect.
            if (subscribeTopics.TryRemove(topic, out _) && _client.IsConnected)
            {
                _client.UnsubscribeAsync(topic).GetAwaiter().GetResult();
            }
        }

        public async Task DisposeAsync()
        {
            EnableAutoReconnect = false;
            stopReconnect = true;

            // Waits until any reconnect attempt finishes before disconnecting; InternalDelay sees
            // stopReconnect within about 500 ms.
            while (Reconnecting)
            {
                await Task.Delay(100);
            }

            if (_client.IsConnected)
            {
                await _client.DisconnectAsync();
            }

            Log.i(TAG, $"MQTT broker has been released.");
        }
    }
}
