/*
 * Starts a Windows Forms application whose main window hosts a data service built around
 * SplitUploadService, a download-service subclass that runs two upload loops: a fast line and a
 * slow line. When configuration is applied, the service wires Kafka consumers for a ping topic and
 * an upload-confirmation topic, each paired with a reply producer, and starts them in the
 * background. CheckEverythingReady fetches the fast-line table list from the cloud and pushes the
 * updated configuration into both upload tasks. Startup and shutdown report service status through
 * SignalRClient, and shutdown waits for the Kafka consumers to stop.
 */
using EvmeTor.DataService.vposData.UploadService;
using EvmeTor.DataService.vposDataDownloadService;
using EvmeTor.DataService.vposDataUploadService;
using EvmeTor.DataService.vposDataUploadService.Configuration;
using EvmeTor.Market.Common.Util;
using EvmeTor.Market.Core;
using EvmeTor.Market.Core.Task;
using EvmeTor.Market.Core.UI;
using EvmeTor.Simple.Builder;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace EvmeTor.DataService.vposData.SplitUploadService
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Loads the application description from this assembly before any window or builder is
            // created.
            AppDesc.Instance.Load(Assembly.GetExecutingAssembly());

            Application.EnableVisualStyles();

            var window = new UploadHomeWindow(19021);
            window.UseAboutMe<Market.Core.UI.Dialog.CommAboutMe>();
            window.UseSetting<FrmSplitUploadSetting>();

            var builder = MQApplication.CreateBuilder();
            // Registers PushSvrEvceptionHandler as the exception handler in the builder's
            // services, which must happen before Build.
            builder.Services.AddExceptionHandler<PushSvrEvceptionHandler>();

            var app = builder.Build();

            app.UseSingleOnLAN();
            app.UseMainWindow(window);
            app.Run();
        }
    }

    public class UploadHomeWindow : HomeWindow
    {
        #region 初始化
        public UploadHomeWindow(int port) : base(port)
        {

        }

        /// <summary>
        /// Builds the data service with automatic startup enabled and SplitUploadService as its
        /// dependency.
        /// </summary>
        protected override MQDataService OnCreateDataService()
        {
            return new DataServiceBuilder().AutoStartUp(true)
                .DependOn(new SplitUploadService())
                .Build();
        }

        #endregion
    }

    /// <summary>
    /// Upload service that loads two asynchronous upload tasks and a Kafka request/reply monitor;
    /// the fast-line configuration it hands to the tasks lives in _fastLineCfg.
    /// </summary>
    public class SplitUploadService : DownloadService
    {
        private const string TAG = "SplitUploadService";

        /// <summary>
        /// Configuration with fastLineTables filled from the cloud; it stays null until
        /// CheckEverythingReady succeeds with a saved configuration.
        /// </summary>
        private GlobalConfiguration _fastLineCfg;

        private Component.KafkaConsumer.KafkaMonitor kafkaService;

        public override void OnLoadTask(ConcurrentQueue<Task> queue)
        {
            // The fast-line task gets whatever _fastLineCfg holds when tasks are loaded;
            // CheckEverythingReady later pushes fresh configuration to both tasks through
            // ReloadConfiguration.
            AddAsyncTask(new UploadFastLineTask(_fastLineCfg));
            AddAsyncTask(new UploadSlowLineTask());
        }

        public override void OnUseConfig(MGConfig cfg)
        {
            base.OnUseConfig(cfg);

            var config = (GlobalConfiguration)cfg;
            var kafkaServerIp = config.kafkaServerIp;
            var marketId = Convert.ToString(config.store_id);

            // The Kafka monitor is built from the broker address and the store id as a string, and
            // SignalRClient is initialized with it before its configuration is refreshed.
            kafkaService = new Component.KafkaConsumer.KafkaMonitor(kafkaServerIp, marketId);
            SignalRClient.Instance.Init(kafkaService);
            SignalRClient.Instance.RefreshConfiguration(config);

            var consumerGroup = "upload-service-group";
            // Consumer registration and startup run off the calling thread; if that work faults,
            // only the innermost exception message is shown through ShowError.
            Task.Run(async () =>
            {
                // Maps each listened topic to its pair of consumer topic and reply topic; in both
                // entries the key equals the first item.
                var topicsMap = new Dictionary<string, Tuple<string, string>>
                {
                  { "app-dataservice-vposdata-ping", new Tuple<string, string>("app-dataservice-vposdata-ping", "app-dataservice-vposdata-pong") },
                  { "app-dataservice-vposdata-upload-confirmation", new Tuple<string, string>("app-dataservice-vposdata-upload-confirmation", "app-dataservice-vposdata-upload-confirmation-reply") },
                };

                topicsMap.ToList().ForEach(it =>
                {
                    var topic = it.Key ?? "";
                    // Every market gets its own consumer group: for example, store_id 12 gives
                    // upload-service-group-12.
                    var groupName = consumerGroup + "-" + marketId;
                    var consumerTopic = it.Value.Item1;
                    var producerTopic = it.Value.Item2;

                    var consumer = vposDataDownloadService.IM.TopicConsumerMap.LetConsumer(consumerTopic);
                    var producer = vposDataDownloadService.IM.TopicProducerMap.LetProducer(producerTopic);
                    // A topic is registered with the monitor only if a consumer handler was found
                    // for it.
                    if (consumer != null)
                    {
                        kafkaService.AddConsumer(topic, groupName, marketId, consumer, producer);
                        Log.i(TAG, $"Preparing to add consumer for topic: {it}");
                    }
                    else
                    {
                        Log.e(TAG, $"Cannot find consumer for topic: {it}");
                    }
                });

                // Consumers start only after every topic in the map has been handled.
                await kafkaService.StartAllConsumerAsync();
            }).ContinueWith(t => ShowError(t.Exception.GetBaseException().Message), TaskContinuationOptions.OnlyOnFaulted);
        }

        public override void OnCreateMenu()
        {
            base.OnCreateMenu();
            // Unregisters the config form from the menu that the base class built.
            UnRegisterForm(ServiceMenu.Config);
        }

        public override void ShowConfigForm()
        {
            var config = OnLoadConfig();
            // Without a saved configuration, a modal setting dialog is shown and its confirmed
            // values go to ApproveConfig; otherwise the regular config form is shown.
            if (config == null)
            {
                var frmConfig = GetCacheForm<FrmSplitUploadSetting>(ServiceMenu.Config) as FrmSplitUploadSetting;
                frmConfig.StartPosition = FormStartPosition.CenterScreen;
                frmConfig.OnConfirmSetting = (MGConfig newConfig) =>
                {
                    ApproveConfig(newConfig as GlobalConfiguration);
                };
                frmConfig.FormClosed += (object sender, FormClosedEventArgs e) => frmConfig = null;
                frmConfig.ShowDialog();
            }
            else
            {
                OnShowForm(ServiceMenu.Config);
            }
        }

        public override void OnShutDown()
        {
            // Stop is reported first, then the call blocks until the Kafka consumers have stopped,
            // and only then does base shutdown run.
            SignalRClient.Instance.ReportStatus(vposDataUploadService.Enums.ServiceStatus.Stop);
            Task.Run(async () =>
            {
                if (kafkaService != null) await kafkaService.StopAllConsumerAsync();
            }).Wait();
            base.OnShutDown();
        }

        public override void OnStartup()
        {
            base.OnStartup();
            // Start is reported only after base startup has finished.
            SignalRClient.Instance.ReportStatus(vposDataUploadService.Enums.ServiceStatus.Start);
        }

        public override bool CheckEverythingReady()
        {
            // With no saved configuration there is nothing to fetch, and the service counts as
            // ready.
            var config = OnLoadConfig();
            if (config != null)
            {
                var current = (GlobalConfiguration)config;
                var service = new vposDataUploadService.Service.Impl.CloudServiceImpl(config);
                //- Get quick line config
                try
                {
                    // Fetched synchronously. The table names are joined with commas, so [orders,
                    // items] becomes "orders,items", which the fast and slow tasks split again.
                    var fastTables = service.GetFastLineConfigAsync()
                        .GetAwaiter()
                        .GetResult();
                    current.fastLineTables = string.Join<string>(",", fastTables);
                    _fastLineCfg = current;
                    var tasks = GetTask();
                    foreach (var task in tasks)
                    {
                        // Only the two upload tasks receive the new configuration.
                        if (task is UploadFastLineTask || task is UploadSlowLineTask)
                        {
                            task.ReloadConfiguration(_fastLineCfg);
                        }
                    }
                }
                catch(Exception ex)
                {
                    // Any failure while fetching or applying the fast-line config is shown to the
                    // user and reported as not ready.
                    ShowError(ex.Message);
                    return false;
                }
            }
            return true;
        }
    }
}
