/*
 * An abstract WinForms shell on top of SimpleWindow. OnLaunchApp installs global exception
 * handlers, builds the main form and menu, and asks the subclass for the data service. The service
 * starts when the form is first shown, if auto-start is on, and stops on a background task when
 * the form closes. UseAboutMe and UseSetting must be called before OnLaunchApp, because the menu
 * items they enable are decided while the form is built. Other threads update the status text and
 * the Service menu through RunOnUi.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using EvmeTor.Market.Common.Util;
using EvmeTor.Simple.Builder;
using EvmeTor.Simple.Builder.Exceptions;

namespace EvmeTor.Market.Core.UI
{
    /// <summary>
    /// 主窗口: 显示服务的状态, 菜单中有服务注册的窗口、设置、关于和退出.
    /// 显示后创建并启动数据服务 (OnCreateDataService), 关闭时停止服务.
    /// </summary>
    public abstract class HomeWindow : SimpleWindow
    {
        private const string TAG = "HomeWindow";

        /// <summary>
        /// Factories for the About and Setting forms; a null factory means the matching menu item
        /// is left out.
        /// </summary>
        private Func<Form> fnAboutMe;
        private Func<Form> fnSetting;

        private Label statusLabel;
        private ToolStripMenuItem serviceMenu;

        public Form Home { get; private set; }

        public MQDataService DataService { get; private set; }

        public HomeWindow(int port) : base(port)
        {
        }

        protected abstract MQDataService OnCreateDataService();

        public void UseAboutMe<T>() where T : Form, new()
        {
            fnAboutMe = () => new T();
        }

        public void UseSetting<T>() where T : Form, new()
        {
            fnSetting = () => new T();
        }

        /// <summary>
        /// 设置窗口 (UseSetting)
        /// </summary>
        public Form CreateSettingForm()
        {
            return fnSetting?.Invoke();
        }

        public override void OnLaunchApp()
        {
            Application.EnableVisualStyles();
            // CatchException routes exceptions on the UI thread to ThreadException instead of
            // ending the program.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += (s, e) => MQExceptionEmitter.GetInstance().OnProcess(e.Exception);
            // Covers exceptions on non-UI threads, which the WinForms handler does not see.
            AppDomain.CurrentDomain.UnhandledException += (s, e) => MQExceptionEmitter.GetInstance().OnProcess((Exception)e.ExceptionObject);

            Home = CreateHome();
            // Created after the form and before the Shown handler is attached; it must not be
            // null, because the handlers use it.
            DataService = OnCreateDataService();
            Home.Shown += (s, e) =>
            {
                if (DataService.IsAutoStartUp) DataService.Start(this);
            };
            // Stop runs on the thread pool, so a slow shutdown does not block the UI thread while
            // the window closes.
            Home.FormClosed += (s, e) => System.Threading.Tasks.Task.Run(() => DataService.Stop());
            Application.Run(Home);
        }

        private Form CreateHome()
        {
            var form = new Form
            {
                Text = AppDesc.Instance.Name,
                ClientSize = new Size(480, 200),
                StartPosition = FormStartPosition.CenterScreen,
            };
            var menu = new MenuStrip();
            serviceMenu = new ToolStripMenuItem("Service");
            if (fnSetting != null)
            {
                // The item opens the service's own config form; the registered setting factory
                // only decides whether the item appears.
                menu.Items.Add(new ToolStripMenuItem("Setting", null, (s, e) => DataService.Service.ShowConfigForm()));
            }
            if (fnAboutMe != null)
            {
                menu.Items.Add(new ToolStripMenuItem("About", null, (s, e) => fnAboutMe().ShowDialog(form)));
            }
            // Puts Service first in the menu bar, ahead of Setting and About.
            menu.Items.Insert(0, serviceMenu);
            // At first Exit is the only item; SetServiceMenu relies on it staying last.
            serviceMenu.DropDownItems.Add(new ToolStripMenuItem("Exit", null, (s, e) => form.Close()));
            statusLabel = new Label
            {
                Text = "Starting...",
                Font = new Font(FontFamily.GenericSansSerif, 11f),
                Location = new Point(16, 48),
                Size = new Size(448, 130),
            };
            form.Controls.Add(statusLabel);
            form.Controls.Add(menu);
            form.MainMenuStrip = menu;
            return form;
        }

        /// <summary>
        /// 服务的菜单项 (放在 Exit 之前)
        /// </summary>
        public void SetServiceMenu(IEnumerable<KeyValuePair<string, Action>> items)
        {
            RunOnUi(() =>
            {
                while (serviceMenu.DropDownItems.Count > 1) serviceMenu.DropDownItems.RemoveAt(0);
                var index = 0;
                foreach (var item in items)
                {
                    var action = item.Value;
                    // Inserts at an increasing index, so items keep their enumeration order and
                    // all appear before Exit.
                    serviceMenu.DropDownItems.Insert(index++, new ToolStripMenuItem(item.Key, null, (s, e) => action()));
                }
            });
        }

        public void SetStatus(string status)
        {
            Log.i(TAG, status);
            RunOnUi(() => statusLabel.Text = status);
        }

        /// <summary>
        /// 在主窗口的线程上执行并等待完成
        /// </summary>
        public void RunOnUi(Action action)
        {
            // Before the form's handle exists, or when already on the UI thread, the action runs
            // directly; otherwise Invoke blocks the caller until the UI thread has run it.
            if (Home != null && Home.IsHandleCreated && Home.InvokeRequired)
                Home.Invoke(action);
            else
                action();
        }
    }
}
