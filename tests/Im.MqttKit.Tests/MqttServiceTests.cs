/*
 * Checks MqttService against a real MQTT broker. Most tests share the one already listening on
 * 51883, while the reconnect tests start and kill their own on a free port. Every topic root and
 * client id comes from Id(), so tests on the shared broker do not see each other's traffic.
 * Delivery is asynchronous, so each test polls with WaitFor and then sleeps a little longer,
 * letting any unexpected extra message arrive before counting exactly.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using EvmeTor.Im.MqttKit;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Im.MqttKit.Tests
{
    /// <summary>Against Debian's mosquitto: the stand-ins' one on 51883, or one of the test's own.</summary>
    public class MqttServiceTests
    {
        const int Port = 51883;

        static string Id() => "t-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Polls every 100 ms until done returns true or time runs out, then checks once more, so a
        /// condition met right at the deadline still passes.
        /// </summary>
        static bool WaitFor(Func<bool> done, int seconds = 20)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!done() && DateTime.Now < until) Thread.Sleep(100);
            return done();
        }

        static async Task<(MqttService service, ConcurrentQueue<(string topic, string msg)> received)> Receiver(int port, params string[] filters)
        {
            var received = new ConcurrentQueue<(string, string)>();
            var service = new MqttService("127.0.0.1", port, Id());
            // Filters are registered before the connect call; every delivery lands in received as
            // a (topic, message) pair.
            foreach (var filter in filters) service.Subscribe(filter, (topic, msg) => received.Enqueue((topic, msg)));
            await service.ConnectAsyncWithAutoReconnect();
            return (service, received);
        }

        [Fact]
        public async Task WildcardSubscriptionsReceiveWhatIsPublished()
        {
            var root = Id();
            var online = 0;
            var (receiver, received) = await Receiver(Port, root + "/+/status");
            // Online counts the sender's connects; the test waits for the first one before
            // publishing.
            var sender = new MqttService("127.0.0.1", Port, Id()) { Online = _ => { Interlocked.Increment(ref online); return Task.CompletedTask; } };
            await sender.ConnectAsyncWithAutoReconnect();
            Assert.True(WaitFor(() => online == 1));
            // A short pause gives the broker time to have every subscription in place before
            // anything is published.
            Thread.Sleep(300);

            // Only the second topic matches root/+/status, so the broker must filter out the
            // first.
            await sender.PublishAsync(root + "/7/other", "no");
            await sender.PublishAsync(root + "/7/status", "open");
            Assert.True(WaitFor(() => received.Count == 1));
            // The extra wait lets a wrongly delivered non-matching message arrive before the exact
            // comparison.
            Thread.Sleep(500);
            Assert.Equal(new[] { (root + "/7/status", "open") }, received.ToArray());

            receiver.Unsubscribe(root + "/+/status");
            // This is published after Unsubscribe, so one second later the queue must still hold
            // only the first message.
            await sender.PublishAsync(root + "/8/status", "closed");
            Thread.Sleep(1000);
            Assert.Single(received);
            await sender.DisposeAsync();
            await receiver.DisposeAsync();
        }

        [Fact]
        public async Task AnUnsubscribedFilterIsNoLongerServedByTheBroker()
        {
            var root = Id();
            // The two filters overlap on root/7/status; after the exact one is removed, that topic
            // must get a single delivery through the wildcard.
            var (receiver, received) = await Receiver(Port, root + "/+/status", root + "/7/status");
            var sender = new MqttService("127.0.0.1", Port, Id());
            await sender.ConnectAsyncWithAutoReconnect();
            Thread.Sleep(500);

            receiver.Unsubscribe(root + "/7/status");
            await sender.PublishAsync(root + "/7/status", "open");
            Assert.True(WaitFor(() => received.Count == 1));
            Thread.Sleep(1000);
            Assert.Single(received);
            await sender.DisposeAsync();
            await receiver.DisposeAsync();
        }

        [Fact]
        public async Task PrivateAndBroadcastMessagesArriveAsJson()
        {
            var receiverId = Id();
            var news = Id() + "/news";
            var (receiver, received) = await Receiver(Port, "web/backoffice/webbkoff/private/" + receiverId, news);
            var senderClient = Id();
            var sender = new MqttService("127.0.0.1", Port, senderClient);
            await sender.ConnectAsyncWithAutoReconnect();
            Thread.Sleep(500);

            // The private message arrives as JSON with SenderId, ReceiverId, MetaData and Topic,
            // where Topic is the private prefix plus the receiver id.
            await sender.SendPrivateMessage("s1", receiverId, "hello");
            // The broadcast body is JSON text and comes back as a nested object in MetaData, along
            // with the sender's ClientId and a non-empty MessageId.
            await sender.SendBroadcastAsync(news, "{\"price\":3}");
            Assert.True(WaitFor(() => received.Count == 2));
            // Keyed by topic, so a second message on the same topic would make ToDictionary throw.
            var messages = received.ToDictionary(it => it.topic, it => JObject.Parse(it.msg));

            var privateMessage = messages["web/backoffice/webbkoff/private/" + receiverId];
            Assert.Equal("s1", (string)privateMessage["SenderId"]);
            Assert.Equal(receiverId, (string)privateMessage["ReceiverId"]);
            Assert.Equal("hello", (string)privateMessage["MetaData"]);
            Assert.Equal("web/backoffice/webbkoff/private/" + receiverId, (string)privateMessage["Topic"]);

            var broadcast = messages[news];
            Assert.Equal(3, (int)broadcast["MetaData"]["price"]);
            Assert.Equal(senderClient, (string)broadcast["ClientId"]);
            Assert.False(string.IsNullOrEmpty((string)broadcast["MessageId"]));
            await sender.DisposeAsync();
            await receiver.DisposeAsync();
        }

        static Process Broker(int port)
        {
            var conf = System.IO.Path.GetTempFileName();
            // Listens only on loopback at the given port and accepts clients without credentials.
            System.IO.File.WriteAllText(conf, $"listener {port} 127.0.0.1\nallow_anonymous true\n");
            var broker = Process.Start(new ProcessStartInfo("mosquitto", "-c " + conf) { RedirectStandardError = true, RedirectStandardOutput = true });
            // Waits up to 20 seconds for a TCP connect to succeed; the result is not checked, so a
            // broker that never comes up makes a later assertion fail.
            WaitFor(() => { try { using (new TcpClient("127.0.0.1", port)) return true; } catch (SocketException) { return false; } });
            return broker;
        }

        static int FreePort()
        {
            // Port 0 lets the OS pick a free port, which is read back and released for the broker
            // to take.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public async Task ReconnectsAndResubscribesAfterTheBrokerRestarts()
        {
            var port = FreePort();
            var broker = Broker(port);
            var events = new ConcurrentQueue<string>();
            var topic = Id() + "/ping";
            var received = new ConcurrentQueue<string>();
            // Online and Offline pass their state as text, and the assertions expect "online" and
            // "offline".
            var service = new MqttService("127.0.0.1", port, Id())
            {
                Online = s => { events.Enqueue(s); return Task.CompletedTask; },
                Offline = s => { events.Enqueue(s); return Task.CompletedTask; },
            };
            service.Subscribe(topic, (t, msg) => received.Enqueue(msg));
            await service.ConnectAsyncWithAutoReconnect();
            Assert.True(WaitFor(() => events.Count == 1));

            // Killing the broker must raise Offline, and a publish made while it is down must
            // throw.
            broker.Kill();
            broker.WaitForExit();
            Assert.True(WaitFor(() => events.Contains("offline")));
            await Assert.ThrowsAnyAsync<Exception>(() => service.PublishAsync(topic, "lost"));
            broker = Broker(port);
            // A second Online within 40 seconds shows the service reconnected on its own to the
            // broker restarted on the same port.
            Assert.True(WaitFor(() => events.Count(it => it == "online") == 2, 40));

            var sender = new MqttService("127.0.0.1", port, Id());
            await sender.ConnectAsyncWithAutoReconnect();
            Thread.Sleep(300);
            // Reaching the old handler proves the subscription was sent again after the reconnect.
            await sender.PublishAsync(topic, "again");
            Assert.True(WaitFor(() => received.Contains("again")));

            await service.DisposeAsync();
            await sender.DisposeAsync();
            broker.Kill();
            // Six seconds after Dispose and the broker kill, no further event may have been
            // raised, so the sequence is exactly online, offline, online.
            Thread.Sleep(6000);
            Assert.Equal(new[] { "online", "offline", "online" }, events.ToArray());
        }

        [Fact]
        public async Task ASubscriptionTheBrokerRefusesThrowsAndIsNotRestored()
        {
            var port = FreePort();
            var broker = Broker(port);
            var online = 0;
            var service = new MqttService("127.0.0.1", port, Id()) { Online = _ => { Interlocked.Increment(ref online); return Task.CompletedTask; } };
            await service.ConnectAsyncWithAutoReconnect();
            Assert.True(WaitFor(() => online == 1));

            // mosquitto refuses a '+' inside a level by dropping the client
            Assert.ThrowsAny<Exception>(() => service.Subscribe(Id() + "/b+", (t, msg) => { }));
            // The drop is followed by an automatic reconnect, counted as the second Online.
            Assert.True(WaitFor(() => online == 2, 40));
            // If the refused filter were sent again on reconnect, the broker would keep dropping
            // the client and online would climb past 2 during these 7 seconds.
            Thread.Sleep(7000);
            Assert.Equal(2, online);
            await service.DisposeAsync();
            broker.Kill();
        }

        [Fact]
        public async Task DisposedDuringTheReconnectDelayItStaysDisconnected()
        {
            var port = FreePort();
            var broker = Broker(port);
            var events = new ConcurrentQueue<string>();
            var service = new MqttService("127.0.0.1", port, Id())
            {
                Online = s => { events.Enqueue(s); return Task.CompletedTask; },
                Offline = s => { events.Enqueue(s); return Task.CompletedTask; },
            };
            await service.ConnectAsyncWithAutoReconnect();
            Assert.True(WaitFor(() => events.Count == 1));

            broker.Kill();
            broker.WaitForExit();
            // The broker is back a second after the kill, so a reconnect attempt could succeed;
            // Dispose must stop it.
            Thread.Sleep(1000);
            broker = Broker(port);
            Assert.True(WaitFor(() => events.Contains("offline")));
            await service.DisposeAsync();
            // Three seconds give any leftover reconnect attempt time to raise Online, and none may
            // appear.
            Thread.Sleep(3000);
            broker.Kill();
            Assert.Equal(new[] { "online", "offline" }, events.ToArray());
        }

        [Fact]
        public async Task SubscriptionsChangedWhileMessagesArriveMissNone()
        {
            var topic = Id() + "/news";
            var first = 0;
            var second = 0;
            // Connected with no filters, so both subscriptions below are added to a live
            // connection.
            var (receiver, _) = await Receiver(Port);
            // The 20 ms sleep slows delivery so that it overlaps with the subscription churn.
            receiver.Subscribe(topic, (t, msg) => { Interlocked.Increment(ref first); Thread.Sleep(20); });
            // Because Id() contains no '/', +/news matches the same topic, so both counters should
            // see every delivery.
            receiver.Subscribe("+/news", (t, msg) => Interlocked.Increment(ref second));
            var sender = new MqttService("127.0.0.1", Port, Id());
            await sender.ConnectAsyncWithAutoReconnect();
            Thread.Sleep(500);

            var done = false;
            // Keeps adding and removing an unrelated filter, changing the subscription set while
            // messages are being delivered.
            var churn = new Thread(() => { for (var i = 0; !done; i++) { receiver.Subscribe(topic + "/" + i, (t, msg) => { }); receiver.Unsubscribe(topic + "/" + i); Thread.Sleep(1); } });
            churn.Start();
            for (var i = 0; i < 25; i++) await sender.PublishAsync(topic, "m" + i);
            Assert.True(WaitFor(() => first >= 25));
            for (var seen = -1; seen != first; Thread.Sleep(1000)) seen = first;  // the broker may send a message once for each of the two filters
            done = true;
            churn.Join();
            // Equal counts show that no delivery skipped either handler while the filters changed.
            Assert.Equal(first, second);
            await sender.DisposeAsync();
            await receiver.DisposeAsync();
        }
    }
}
