/*
 * Default IMutilOpenApp that holds an optional main form and a port, and starts the WinForms
 * message loop when MQApplication launches it. OnLaunchApp runs OnLaunched on a separate thread
 * while the calling thread blocks in Application.Run. Subclasses change this by overriding those
 * methods, and supply a custom identity by setting descriptor.
 */
using System;
using EvmeTor.Security;
using EvmeTor.Simple.Builder.Exceptions;
using static EvmeTor.Security.SecurityLaunch;

namespace EvmeTor.Simple.Builder
{
    public class SimpleWindow : IMutilOpenApp
    { 

        // 主窗体
        private System.Windows.Forms.Form mainForm;
        // 预留端口号
        private int port;

        /// <summary>
        /// Stays null unless a subclass assigns it. MQApplication.OnLaunchApp throws if custom
        /// identity is enabled and this is null.
        /// </summary>
        protected CustomIdentityDescriptor descriptor {  get; set; }

        public SimpleWindow(System.Windows.Forms.Form mainForm, int port) {

            this.port = port;

            this.mainForm = mainForm;
        }

        public SimpleWindow(int port)
        {

            this.mainForm = null;
            this.port = port;

        }


        public SimpleWindow()
        { }

        public System.Windows.Forms.Form GetMainForm()
        {
            return mainForm;
        }

        public int GetPort()
        {


            return port;
        }

      

       

        public virtual void OnForceExit()
        {
            

            System.Windows.Forms.Application.Exit();
        
            // Environment.Exit ends the process with code 0 even if foreground threads, such as
            // the launcher thread, are still running.
            Environment.Exit(0);

        }

        public virtual void OnLaunchApp()
        {

            System.Windows.Forms.Application.EnableVisualStyles();

            // OnLaunched runs off the UI thread, at the same time as the message loop, so any
            // access to forms must be marshalled through Invoke.
            System.Threading.ThreadStart threadDelegate = new System.Threading.ThreadStart(() =>
            {

                this.OnLaunched();                


            });

            System.Threading.Thread launcherThread = new System.Threading.Thread(threadDelegate);

            launcherThread.Start();

            // 启动应用程序
            if (this.mainForm != null)
            {

                System.Windows.Forms.Application.Run(this.mainForm);


            }
            else
            {

                System.Windows.Forms.Application.Run();

            }
        }

        public virtual void OnLaunched() {   }

        public CustomIdentityDescriptor GetIdentityDescriptor()
        {
           
            return descriptor;
        }



        public virtual void UseCustomExceptionHandler(IExceptionHandler exceptionHandler)
        {
            MQExceptionEmitter  eventEmitter =   MQExceptionEmitter.GetInstance();

            eventEmitter.Bind(exceptionHandler);
        }
    }
}
