/*
 * Hosts the service's background tasks and its service menu. Start wires the settings form and the
 * menu into HomeWindow, then either shows the settings dialog when no configuration is stored or
 * launches on a pool thread. Launch, which also runs when settings are confirmed, stops a running
 * set, lets subclasses load tasks through OnLoadTask and AddAsyncTask, pushes the configuration
 * into each task and, if CheckEverythingReady agrees, executes them. Launch and Stop both lock the
 * tasks list, so restarts and stops never overlap.
 */
using EvmeTor.DataService.vposData.UploadService;
using EvmeTor.DataService.vposDataUploadService.Configuration;
using EvmeTor.DataService.vposDataUploadService.Mvvm.View;
using EvmeTor.DataService.vposDataUploadService.Repository;
using EvmeTor.Market.Common.Util;
using EvmeTor.Market.Core;
using EvmeTor.Market.Core.Task;
using EvmeTor.Market.Core.UI;
using EvmeTor.Ming.Core;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace EvmeTor.DataService.vposDataDownloadService
{
    /// <summary>
    /// 数据服务: 读取配置(没有时先显示设置窗口), 检查, 加载并运行后台任务.
    /// 启动顺序: OnUseConfig, OnLoadTask, 各任务 ReloadConfiguration, CheckEverythingReady, 运行任务, OnStartup.
    /// </summary>
    public class DownloadService
    {
        private const string TAG = "DownloadService";

        /// <summary>
        /// Tasks of the current launch; emptied and refilled by each Launch, and also used as the
        /// lock object.
        /// </summary>
        private readonly List<AsyncTaskOfAndroid<string, int, bool>> tasks = new List<AsyncTaskOfAndroid<string, int, bool>>();
        /// <summary>
        /// Receives the Task of every executed background task; it is also handed to OnLoadTask.
        /// </summary>
        private readonly ConcurrentQueue<Task> running = new ConcurrentQueue<Task>();
        /// <summary>
        /// Maps a menu key to its form factory; Config is set in Start, the other entries by
        /// OnCreateMenu.
        /// </summary>
        private readonly Dictionary<ServiceMenu, Func<Form>> forms = new Dictionary<ServiceMenu, Func<Form>>();
        private readonly Dictionary<ServiceMenu, Form> cacheForms = new Dictionary<ServiceMenu, Form>();
        private readonly HashSet<ServiceMenu> menu = new HashSet<ServiceMenu>();
        private readonly AppRepository appRepository = new AppRepository();
        /// <summary>
        /// True from a successful Launch until OnShutDown; decides whether a relaunch must stop
        /// first.
        /// </summary>
        private bool started;

        protected HomeWindow Window { get; private set; }

        public void Start(HomeWindow window)
        {
            Window = window;
            forms[ServiceMenu.Config] = window.CreateSettingForm;
            OnCreateMenu();
            Window.SetServiceMenu(menu.Select(it => new KeyValuePair<string, Action>(EnumExtractor.GetEnumDesc(it), () => OnShowForm(it))));

            var config = OnLoadConfig();
            if (config == null)
            {
                Window.SetStatus("Waiting for the settings.");
                ShowConfigForm();
                return;
            }
            Task.Run(() => Launch(config));
        }

        private void Launch(MGConfig config)
        {
            lock (tasks)
            {
                // A relaunch with new settings first stops the tasks of the previous launch.
                if (started) OnShutDown();
                OnUseConfig(config);
                // Emptied before OnLoadTask, so tasks must be added through AddAsyncTask inside
                // OnLoadTask; anything added earlier is dropped.
                tasks.Clear();
                OnLoadTask(running);
                tasks.ForEach(it => it.ReloadConfiguration(config));
                if (!CheckEverythingReady())
                {
                    Window?.SetStatus("The service is not started.");
                    return;
                }
                tasks.ForEach(it => running.Enqueue(it.Execute()));
                started = true;
                OnStartup();
            }
        }

        public void Stop()
        {
            lock (tasks)
            {
                if (started) OnShutDown();
            }
        }

        public virtual void OnLoadTask(ConcurrentQueue<Task> queue)
        {
        }

        public void AddAsyncTask(AsyncTaskOfAndroid<string, int, bool> task)
        {
            tasks.Add(task);
        }

        public List<AsyncTaskOfAndroid<string, int, bool>> GetTask()
        {
            return tasks;
        }

        public virtual void OnUseConfig(MGConfig cfg)
        {
            // Expects a GlobalConfiguration; the cast throws for any other MGConfig.
            Log.i(TAG, "Use the configuration of store " + ((GlobalConfiguration)cfg).store_id);
        }

        /// <summary>
        /// 服务菜单: 注册了窗口的项 (补传交易, 主窗口的设置)
        /// </summary>
        public virtual void OnCreateMenu()
        {
            forms[ServiceMenu.FixedTran] = () => new FrmFixedTran();
            // Every key with a factory becomes a menu item, including Config, which Start sets
            // before this call.
            foreach (var key in forms.Keys) menu.Add(key);
        }

        /// <summary>
        /// 从服务菜单中移除
        /// </summary>
        public void UnRegisterForm(ServiceMenu key)
        {
            menu.Remove(key);
        }

        public virtual MGConfig OnLoadConfig()
        {
            return appRepository.LoadConfig();
        }

        public virtual void ShowConfigForm()
        {
            OnShowForm(ServiceMenu.Config);
        }

        /// <summary>
        /// 窗口只创建一次 (关闭后再次使用)
        /// </summary>
        public Form GetCacheForm<T>(ServiceMenu key) where T : Form, new()
        {
            if (!cacheForms.TryGetValue(key, out var form) || form.IsDisposed)
            {
                form = new T();
                cacheForms[key] = form;
            }
            return form;
        }

        public void OnShowForm(ServiceMenu key)
        {
            // A form closed after ShowDialog is hidden, not disposed, so the same instance
            // reopens; a new one is built only after disposal.
            if (!cacheForms.TryGetValue(key, out var form) || form.IsDisposed)
            {
                form = forms.TryGetValue(key, out var fnForm) ? fnForm() : null;
                // Keys without a registered factory show nothing.
                if (form == null) return;
                cacheForms[key] = form;
            }
            // Rebound on every showing, so confirming settings always relaunches this service with
            // the new configuration.
            if (form is FrmSplitUploadSetting setting) setting.OnConfirmSetting = cfg => ApproveConfig((GlobalConfiguration)cfg);
            form.ShowDialog(Window?.Home);
        }

        /// <summary>
        /// 使用新配置 (重新)启动服务
        /// </summary>
        public void ApproveConfig(GlobalConfiguration config)
        {
            Task.Run(() => Launch(config));
        }

        public virtual void OnShutDown()
        {
            tasks.ForEach(it => it.Stop());
            started = false;
            Window?.SetStatus("The service has stopped.");
        }

        public virtual void OnStartup()
        {
            // Example: two tasks of types A and B give "Tasks: A, B".
            Window?.SetStatus($"The service is running.\r\nTasks: {string.Join(", ", tasks.Select(it => it.GetType().Name))}");
        }

        public virtual bool CheckEverythingReady()
        {
            // Subclasses override this to block the start; the base always allows it.
            return true;
        }

        public void ShowError(string msg)
        {
            Log.e(TAG, msg);
            Window?.SetStatus("Error: " + msg);
            Window?.RunOnUi(() => MessageBox.Show(Window.Home, msg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error));
        }
    }
}
