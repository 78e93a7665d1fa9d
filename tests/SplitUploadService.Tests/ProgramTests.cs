/*
 * Runs the service end to end against a cloud stub reached through Cloud, a Kafka broker on a
 * local port, and the POS database. SavedConfig points the stored config at that broker; Statuses
 * reads the status and error texts that the SignalR stub received for one store. The window tests
 * drive UploadHomeWindow from a Windows Forms timer, whose ticks move a step counter through menu
 * clicks and dialogs until the home window is closed. The other tests call SplitUploadService
 * directly to check start-up, the fast and slow upload lines, Kafka replies and hub reports, and
 * each stops the service when done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Confluent.Kafka;
using EvmeTor.DataService.vposData.SplitUploadService;
using EvmeTor.DataService.vposData.UploadService;
using EvmeTor.DataService.vposDataUploadService;
using EvmeTor.DataService.vposDataUploadService.Configuration;
using EvmeTor.DataService.vposDataUploadService.DAL;
using EvmeTor.DataService.vposDataUploadService.Model.Entity;
using EvmeTor.DataService.vposDataUploadService.Repository;
using EvmeTor.Market.Core;
using EvmeTor.Market.Core.Database.Helper;
using EvmeTor.Market.Core.UI.Dialog;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SplitUploadService.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Saves to the default config store and returns the same object, so a test can change
        /// fields and save again.
        /// </summary>
        static GlobalConfiguration SavedConfig()
        {
            var config = Cloud.Config();
            config.kafkaServerIp = "127.0.0.1:59092";
            new AppRepository().SaveConfig(config);
            return config;
        }

        /// <summary>
        /// Each hub message carries either a status or, for reported errors, a message text; both
        /// go into one list in arrival order.
        /// </summary>
        static List<string> Statuses(long store) =>
            Cloud.Get("/_stub/signalr").Where(it => (string)it["storeId"] == store.ToString())
                .Select(it => (string)it["message"]["data"]["status"] ?? (string)it["message"]["data"]["message"]).ToList();

        [Fact]
        public void HomeWindowRunsTheServiceShowsAboutAndStopsOnExit()
        {
            using (new TempWorkDir())
            using (var boxes = new ModalBoxes())
            using (var steps = new System.Windows.Forms.Timer { Interval = 300 })
            {
                // Sixty-second deadline: once it passes, the tick jumps to step 2, which closes
                // the home window, so OnLaunchApp returns even if the service never starts.
                var until = DateTime.Now.AddSeconds(60);
                var config = SavedConfig();
                // Loaded from the window's assembly so the About text compared below has a name
                // and version.
                AppDesc.Instance.Load(typeof(UploadHomeWindow).Assembly);
                var window = new UploadHomeWindow(0);
                window.UseAboutMe<CommAboutMe>();
                window.UseSetting<FrmSplitUploadSetting>();
                var step = 0;
                string[] menu = null;
                string about = null;
                var aboutClosed = false;
                // Ticks run on the thread running OnLaunchApp's message loop; step 0 waits for the
                // start status, step 1 for the About dialog, step 2 for that click to return, and
                // step 3 has closed the window.
                steps.Tick += (s, e) =>
                {
                    var home = window.Home;
                    // Home is null until the window has been created, so early ticks do nothing.
                    if (home == null) return;
                    if (DateTime.Now > until) step = 2;
                    if (step == 0 && Statuses(config.store_id).Contains("start"))
                    {
                        step = 1;
                        menu = home.MainMenuStrip.Items.Cast<ToolStripItem>().Select(it => it.Text).ToArray();
                        // Clicking About opens a modal dialog that blocks; posting the click with
                        // BeginInvoke lets this tick return so a later tick can find and close the
                        // dialog, and aboutClosed is set only once the click returns.
                        home.BeginInvoke((Action)(() =>
                        {
                            home.MainMenuStrip.Items[2].PerformClick();
                            aboutClosed = true;
                        }));
                    }
                    else if (step == 1 && Application.OpenForms.OfType<CommAboutMe>().FirstOrDefault() is CommAboutMe dialog)
                    {
                        step = 2;
                        // The dialog's first control holds the name and version text.
                        about = dialog.Controls[0].Text;
                        dialog.Close();
                    }
                    else if (step == 2 && (aboutClosed || DateTime.Now > until))
                    {
                        step = 3;
                        home.Close();
                    }
                };
                steps.Start();

                // Returns once the home window has closed, which step 3 brings about.
                window.OnLaunchApp();
                window.DataService.Stop();  // waits for the stop that closing the window began

                Assert.Empty(boxes.Shown);
                Assert.Equal(new[] { "Service", "Setting", "About" }, menu);
                Assert.StartsWith(AppDesc.Instance.Name + "\r\nVersion " + AppDesc.Instance.Version, about);
                // The stop status arrives after the window closes, so the test waits until both
                // statuses are in.
                Assert.Equal(new[] { "start", "stop" }, Wait.For(() => Statuses(config.store_id), it => it.Count == 2));
            }
        }

        [Fact]
        public void SettingsConfirmedFromTheHomeWindowRestartTheService()
        {
            using (new TempWorkDir())
            using (var steps = new System.Windows.Forms.Timer { Interval = 300 })
            {
                var until = DateTime.Now.AddSeconds(60);
                var config = SavedConfig();
                var window = new UploadHomeWindow(0);
                window.UseSetting<FrmSplitUploadSetting>();
                var step = 0;
                steps.Tick += (s, e) =>
                {
                    if (step == 0 && Statuses(config.store_id).Contains("start"))
                    {
                        step = 1;
                        // Items[1] is Setting, as the first test's menu check shows.
                        window.Home.BeginInvoke((Action)(() => window.Home.MainMenuStrip.Items[1].PerformClick()));
                    }
                    else if (step == 1 && Application.OpenForms.OfType<FrmSplitUploadSetting>().FirstOrDefault() is FrmSplitUploadSetting form)
                    {
                        step = 2;
                        // The last text box gets 4, which is read back below as fastLinePeriod.
                        form.Controls.OfType<TableLayoutPanel>().Single().Controls.OfType<TextBox>().Last().Text = "4";
                        ((Button)form.AcceptButton).PerformClick();
                    }
                    else if (step == 2 && (Statuses(config.store_id).Count(it => it == "start") == 2 || DateTime.Now > until))
                    {
                        step = 3;
                        window.Home.Close();
                    }
                };
                steps.Start();

                window.OnLaunchApp();
                window.DataService.Stop();  // waits for the stop that closing the window began

                // The new period must be in the saved config, not only in the open form.
                Assert.Equal(4, new AppRepository().LoadConfig().fastLinePeriod);
                Assert.Equal(2, Statuses(config.store_id).Count(it => it == "start"));
            }
        }

        [Fact]
        public void ExitWhileTheStartUpCheckWaitsOnTheCloudEndsTheWindow()
        {
            // Accepts connections but never answers, so the start-up check stays waiting on the
            // cloud.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            using (new TempWorkDir())
            {
                var config = SavedConfig();
                config.cloud_sync_url = $"http://127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}/dataupload";
                config.SignalRHost = ""; // no hub: a connection still being made would race the next test's
                new AppRepository().SaveConfig(config);
                var window = new UploadHomeWindow(0);
                // The window runs on its own STA thread, as Windows Forms requires, so this thread
                // can wait for the cloud connection and then close the window.
                var ui = new Thread(window.OnLaunchApp) { IsBackground = true };
                ui.SetApartmentState(ApartmentState.STA);
                ui.Start();
                var asked = silent.AcceptTcpClientAsync();
                // Once the start-up check has connected, closing the window must end the UI thread
                // within five seconds.
                Assert.True(asked.Wait(20000));
                window.Home.BeginInvoke((Action)window.Home.Close);
                Assert.True(ui.Join(5000));
                // The accepted client and the listener are closed only after the window has gone;
                // the service is stopped last.
                asked.Result.Close();
                silent.Stop();
                window.DataService.Stop();
            }
        }

        [Fact]
        public void FirstStartAsksForTheSettingsRefusesMissingOnesAndStartsWithThem()
        {
            using (new TempWorkDir())
            using (var boxes = new ModalBoxes())
            using (var steps = new System.Windows.Forms.Timer { Interval = 300 })
            {
                // No config is saved in the fresh working directory, so ShowConfigForm is expected
                // to open the settings form.
                var service = new EvmeTor.DataService.vposData.SplitUploadService.SplitUploadService();
                var wanted = Cloud.Config();
                var step = 0;
                // Two ticks act on the form: the first confirms it empty, which raises the Store
                // ID warning, and the second fills every field and confirms again; after that
                // every tick does nothing.
                steps.Tick += (s, e) =>
                {
                    var form = Application.OpenForms.OfType<FrmSplitUploadSetting>().FirstOrDefault();
                    if (form == null || step > 1) return;
                    var fields = form.Controls.OfType<TableLayoutPanel>().Single().Controls.OfType<TextBox>().ToList();
                    var confirm = form.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(it => it.Text == "Confirm");
                    if (step++ == 1)
                    {
                        // Values follow the form's text-box order, ending with broker, interval 5
                        // and an empty last field; that empty field is why fastLinePeriod stays
                        // null.
                        var values = new[] { wanted.store_id.ToString(), "Shop", "m1", "u1", wanted.access_token_url, wanted.cloud_sync_url, wanted.SignalRHost, "127.0.0.1:59092", "5", "" };
                        for (var i = 0; i < values.Length; i++) fields[i].Text = values[i];
                    }
                    confirm.PerformClick();
                };
                steps.Start();

                // Returns once the form is confirmed with valid values, after which the service
                // starts with them.
                service.ShowConfigForm();

                Assert.Equal(new[] { "Warning: Store ID is required." }, boxes.Shown);
                // Both the default store and the store loaded with true must hold the confirmed
                // values.
                foreach (var saved in new[] { new AppRepository().LoadConfig(), new AppRepository().LoadConfig(true) })
                {
                    Assert.Equal(wanted.store_id, saved.store_id);
                    Assert.Equal(5, saved.interval);
                    Assert.Null(saved.fastLinePeriod);
                }
                // Start is reported on its own, so the test waits for it before reading the tasks.
                Wait.For(() => Statuses(wanted.store_id), it => it.Contains("start"));
                // The service's two tasks are the upload lines, fast first.
                Assert.Equal(new[] { "UploadFastLineTask", "UploadSlowLineTask" }, service.GetTask().Select(it => it.GetType().Name));
                service.OnShutDown();
            }
        }

        [Fact]
        public void CloudErrorAtStartUpKeepsTheServiceFromStarting()
        {
            using (new TempWorkDir())
            {
                var config = Cloud.Config();
                config.cloud_sync_url = "http://127.0.0.1:5999/dataupload";
                new AppRepository().SaveConfig(config);
                var service = new EvmeTor.DataService.vposData.SplitUploadService.SplitUploadService();
                // With a failing sync URL, the readiness check returns false.
                Assert.False(service.CheckEverythingReady());
            }
        }

        [Fact]
        public void FastLineKeepsHistoryAndSlowLineRemovesUploadedRows()
        {
            using (new TempWorkDir())
            {
                PosDb.Clear("t_out_csmsg", "t_out_csmsg_bkup");
                var config = SavedConfig();
                // With history kept, the assertions expect only the paytype rows in
                // t_out_csmsg_bkup, and only those uploads flagged needKafkaResp.
                config.IsKeepHistory = true;
                new AppRepository().SaveConfig(config);
                var dao = new OutMsgDao();
                foreach (var (table, key) in new[] { ("paytype", "A1"), ("t_brand_lst", "7"), ("paytype", "A2") })
                {
                    var data = new JObject { { "table_name", table }, { "pk", "k" }, { "action_type", "I" }, { "requestUserId", "r" + key }, { "content", new JObject { { "k", key } } } };
                    dao.Add(new OutCsMsg { Data = data.ToString(), tableName = table });
                }

                var service = new EvmeTor.DataService.vposData.SplitUploadService.SplitUploadService();
                // Tasks are loaded and given the config before the readiness check and before
                // Execute.
                service.OnLoadTask(null);
                service.GetTask().ForEach(it => it.ReloadConfiguration(config));
                Assert.True(service.CheckEverythingReady());
                service.GetTask().ForEach(it => it.Execute());
                // OnShutDown sits in finally so a failed wait still stops the tasks before the
                // next test.
                try
                {
                    // Each uploaded row leaves the outbox, so the count falls to zero.
                    Wait.For(() => dao.ListAll().Count, it => it == 0);
                    var uploaded = Wait.For(() => Cloud.Uploaded(config.store_id), it => it.Count == 3);
                    Assert.Equal(new[] { "paytype:True", "paytype:True", "t_brand_lst:False" }, uploaded.Select(it => it["table"] + ":" + it["needKafkaResp"]).OrderBy(it => it));
                    // string_agg with ORDER BY gives a fixed order for the request ids kept in the
                    // backup table.
                    Assert.Equal("rA1,rA2", PosDb.Scalar("SELECT string_agg(ob_req_id, ',' ORDER BY ob_req_id) FROM DBA.t_out_csmsg_bkup"));
                }
                finally
                {
                    service.OnShutDown();
                }
            }
        }

        [Fact]
        public void SlowLineMarksTheBlockedJobAndRetriesAfterAnExpiredToken()
        {
            using (new TempWorkDir())
            {
                PosDb.Clear("t_out_csmsg");
                var config = SavedConfig();
                var dao = new OutMsgDao();
                // The middle job uses action X, which the slow line cannot run, placed between two
                // good jobs.
                foreach (var action in new[] { "I", "X", "U" })
                {
                    var data = new JObject { { "table_name", "t_brand_lst" }, { "pk", "bnd_id" }, { "action_type", action }, { "requestUserId", "r" }, { "content", new JObject { { "bnd_id", action } } } };
                    dao.Add(new OutCsMsg { Data = data.ToString(), tableName = "t_brand_lst" });
                }
                var ids = dao.ListAll().Select(it => it.Id).ToList();

                var service = new EvmeTor.DataService.vposData.SplitUploadService.SplitUploadService();
                service.OnLoadTask(null);
                Assert.True(service.CheckEverythingReady());
                // Revoking the stub's tokens makes the first upload meet an expired token; both
                // good jobs must still arrive.
                Cloud.Post("/_stub/tokens/revoke", "");
                var slowLine = service.GetTask().Single(it => it is UploadSlowLineTask);
                slowLine.Execute();
                try
                {
                    var uploaded = Wait.For(() => Cloud.Uploaded(config.store_id), it => it.Count == 2);
                    // Only the first and third jobs reach the cloud; the blocked one is skipped,
                    // not sent.
                    Assert.Equal(new[] { ids[0], ids[2] }, uploaded.Select(it => (long)it["id"]).OrderBy(it => it));
                    // The blocked job must be the only row left, whether as E or still pending,
                    // and its message names its id and the action.
                    var left = Wait.For(() => dao.ListAllStatus("E").Concat(dao.ListAll()).ToList(), it => it.Count == 1);
                    Assert.Equal(ids[1], left.Single().Id);
                    Assert.Equal($"Job {ids[1]}: unknown table or action 'X'.", left.Single().ErrMsg);
                }
                finally
                {
                    service.OnShutDown();
                }
            }
        }

        /// <summary>
        /// Each call builds, uses and disposes its own producer and waits for delivery before
        /// returning the value sent.
        /// </summary>
        static string Produce(string topic, string key, string value)
        {
            using (var producer = new ProducerBuilder<string, string>(new ProducerConfig { BootstrapServers = "127.0.0.1:59092" }).Build())
            {
                producer.ProduceAsync(topic, new Message<string, string> { Key = key, Value = value }).Wait();
            }
            return value;
        }

        static List<string> Replies(string topic, string key, int count)
        {
            // A fresh group id with the earliest offset reads the topic from its start, so a reply
            // sent before subscribing is still seen.
            var config = new ConsumerConfig { BootstrapServers = "127.0.0.1:59092", GroupId = "test-" + Guid.NewGuid(), AutoOffsetReset = AutoOffsetReset.Earliest };
            var replies = new List<string>();
            using (var consumer = new ConsumerBuilder<string, string>(config).Build())
            {
                consumer.Subscribe(topic);
                var until = DateTime.Now.AddSeconds(60);
                // Keeps only records keyed by this store, stopping at the wanted count or after
                // sixty seconds.
                while (replies.Count < count && DateTime.Now < until)
                {
                    var record = consumer.Consume(TimeSpan.FromSeconds(1));
                    if (record?.Message?.Key == key) replies.Add(record.Message.Value);
                }
                consumer.Close();
            }
            return replies;
        }

        [Fact]
        public void KafkaPingGetsAPongAndUploadConfirmationsTheirReplies()
        {
            using (new TempWorkDir())
            {
                var config = SavedConfig();
                var market = config.store_id.ToString();
                PosDb.Clear("paytype");
                // Two local orders on one day, K1 and K2, give the local count of 2 asserted
                // below.
                DbHelperOdbc.ExecuteSql("INSERT INTO DBA.paytype (sale_order_no, station, order_date) VALUES ('K1', 1, '2024-06-01'), ('K2', 1, '2024-06-01')");
                var cloud = new CloudRepository();
                cloud.SetConfig(config);
                // The token is fetched first; then only K1 is uploaded, so the cloud holds one of
                // the two orders.
                cloud.RefreshTokenAsync(config.access_token_url, config.merchantId).Wait();
                cloud.UploadDataToCloud(new List<JObject> { new JObject { { "oc_id", 1 }, { "oc_data", new JObject { { "table_name", "paytype" }, { "action_type", "I" }, { "content", new JObject { { "sale_order_no", "K1" }, { "station", 1 }, { "order_date", "2024-06-01" } } } }.ToString() } } });

                var service = new EvmeTor.DataService.vposData.SplitUploadService.SplitUploadService();
                service.OnUseConfig(config);
                try
                {
                    var ping = Produce("app-dataservice-vposdata-ping", market, "ping " + market);
                    Produce("app-dataservice-vposdata-ping", "other", "not ours");
                    // Only replies keyed by this store are read, and the single one must echo this
                    // store's ping text in pong.
                    Assert.Equal(ping, (string)JObject.Parse(Replies("app-dataservice-vposdata-pong", market, 1).Single())["pong"]);

                    var confirmation = new JObject { { "cloud_url", Cloud.Url + "/erp" }, { "mkt_id", config.store_id }, { "endpoint", "/confirm" },
                        { "request_body", new JObject { { "mkt_id", config.store_id }, { "tables", new JArray("paytype") }, { "date", "2024-06-01" } } } };
                    Produce("app-dataservice-vposdata-upload-confirmation", market, confirmation.ToString());
                    // The second confirmation keeps only the date in its body, and its reply is
                    // expected to be code 500 carrying the cloud API error.
                    confirmation["request_body"] = new JObject { { "date", "2024-06-01" } };
                    Produce("app-dataservice-vposdata-upload-confirmation", market, confirmation.ToString());

                    // Two replies are read, in the order the confirmations were sent.
                    var replies = Replies("app-dataservice-vposdata-upload-confirmation-reply", market, 2).Select(JObject.Parse).ToList();
                    Assert.Equal(200, (int)replies[0]["code"]);
                    // The first reply gives the local count of 2 and the cloud count of 1, with no
                    // SQL text in the cloud part.
                    Assert.Equal(2, (int)replies[0]["data"]["local_res"][0]["after_execution"][0]["dataset"][0]["cnt"]);
                    Assert.Equal(1, (int)replies[0]["data"]["cloud_resp"][0]["count"]);
                    Assert.Null(replies[0]["data"]["cloud_resp"][0]["sql"]);
                    Assert.Equal(500, (int)replies[1]["code"]);
                    Assert.StartsWith("From Erp cloud api error", (string)replies[1]["msg"]);
                }
                finally
                {
                    service.OnShutDown();
                }
            }
        }

        [Fact]
        public void StatusAndErrorsReachTheSignalRHub()
        {
            using (new TempWorkDir())
            {
                var config = SavedConfig();
                var service = new EvmeTor.DataService.vposData.SplitUploadService.SplitUploadService();
                service.OnUseConfig(config);
                // Started after OnUseConfig; the error is then reported through the SignalRClient
                // singleton.
                service.OnStartup();
                SignalRClient.Instance.ReportError("Service error: disk full");
                service.OnShutDown();
                // The log must show that the consumers were stopped during shutdown.
                Assert.Contains("I/KafkaMonitor: Stopped the consumers.", TempWorkDir.Logged());
                // each report is sent on its own task, so they may arrive in any order
                Assert.Equal(new[] { "Service error: disk full", "start", "stop" }, Wait.For(() => Statuses(config.store_id), it => it.Count == 3).OrderBy(it => it, StringComparer.Ordinal));
            }
        }
    }
}
