/*
 * Starts a WinForms application through a fixed sequence. It gains write access to the
 * executable's directory, relaunching elevated if needed, then configures SecurityLaunch. It can
 * stop when another copy is reported on this machine. Finally it launches the window, either
 * directly or behind a LAN port listener. CreateBuilder and Build must come first, because
 * UseMainWindow reads the static builder's ServiceProvider and Run reads its IsDebugMode. The Use*
 * methods only set flags or the window, so they matter only if called before Run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using EvmeTor.Security;
using EvmeTor.Simple.Exceptions;
using static EvmeTor.Security.SecurityLaunch;

namespace EvmeTor.Simple.Builder;

public class MQApplication : ISimpleBuilder
{

    private IMutilOpenApp simpleWindow = null;

    private Boolean singleOnLan = false;
    private Boolean useCustomIdentity = false;

    private Boolean useSingleOnLocalMachine = false;

    private static MQApplicationBuilder builder;

    /// <summary>
    /// Each call replaces the stored builder, so Run and UseMainWindow consult the most recently
    /// created one.
    /// </summary>
    public static MQApplicationBuilder CreateBuilder()
    {


        builder = new MQApplicationBuilder();



        return builder;
    }


    private void Application_ApplicationExit(object sender, EventArgs e)
    {

        Console.WriteLine(">>>>>>>>>>>>>>>>> SecurityLaunch Dispose. ");
        SecurityLaunch.Instance.Dispose();
        Console.WriteLine("Application_ApplicationExit");
    }

       
    






    public void Run()
    {

        string currentDirectory = AppDomain.CurrentDomain.BaseDirectory; ;


        // Startup continues in this process if the directory is writable, or if it is not writable
        // but the process is already elevated.
        if (!CanWriteToDirectory(currentDirectory))
        {

            if (!IsRunAsAdmin())
            {

                try
                {
                    var procInfo = new ProcessStartInfo
                    {
                        FileName = Application.ExecutablePath,
                        UseShellExecute = true,
                        Verb = "runas"
                    };

                    // The "runas" verb with UseShellExecute requests elevation, and this process
                    // then returns, leaving startup to the elevated copy. Declining the prompt
                    // throws, which leads to the catch below.
                    Process.Start(procInfo);
                   
                }
                catch
                {
                    MessageBox.Show("Administrator privileges are required to write to the file.", "Permission denied",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    return;
                }

                return;
                

            }
        }




        SecurityLaunch.Instance.With(simpleWindow)
            .SetShutdown(true).SetProductName(Application.ProductName)
            .OnTips(msg =>
               {
                   MessageBox.Show(msg, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);

               });

        // If IsRunningOnBackgroud reports the value from GetUniqueId as running,
        // DiscoverDuplicateOnLocal is called and this launch stops.
        if (useSingleOnLocalMachine)
        {


            var uniqueId = SecurityLaunch.Instance.GetUniqueId();
            if (SecurityLaunch.Instance.IsRunningOnBackgroud(uniqueId))
            {

                SecurityLaunch.Instance.DiscoverDuplicateOnLocal();
                return;
            }
        };

        // A .debug file found by Build turns off LAN single-instance mode, so the window launches
        // directly.
        if (builder.IsDebugMode)
        {
            singleOnLan = false;
        }



        try
        {

            int port = simpleWindow.GetPort();

            // Both conditions are required. UseMainWindow(Form) sets the port to -1, so such a
            // window launches directly even after UseSingleOnLAN.
            if (singleOnLan && port > 0)
            {


                // 注册 ApplicationExit 事件处理方法
                Application.ApplicationExit += new EventHandler(Application_ApplicationExit);



                // OnLaunchApp runs as the AppLaunch callback, so the window starts only when
                // SecurityLaunch invokes it after listening on the port.
                SecurityLaunch.Instance.Listen(port).AppLaunch(() =>
                {


                    OnLaunchApp();
                }).Run();

            }
            else
            {

                OnLaunchApp();
            }

        }
        catch (MultiOpenException ex)
        {


            // Only MultiOpenException becomes a message box here. A SimpleBuilderException from
            // OnLaunchApp, or any other exception, propagates out of Run.
            MessageBox.Show(ex.Message, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
        }


    }





    /// <summary>
    /// The custom identity is checked and registered before the window starts, so a null descriptor
    /// or an empty CustomIdentityId throws before any window is shown.
    /// </summary>
    private void OnLaunchApp()
    {


        if (useCustomIdentity)
        {


            var descriptor = simpleWindow.GetIdentityDescriptor();

            if (descriptor == null)
            {

                throw new SimpleBuilderException("Identity descriptor is not null.");

            }

            var identityID = descriptor.CustomIdentityId;

            if (string.IsNullOrEmpty(identityID))
            {

                throw new SimpleBuilderException("Custom identity id is not empty.");
            }
            var port = simpleWindow.GetPort();

            SecurityLaunch.Instance.With(simpleWindow).Listen(port).UseCustomIdentity();

        }


        if (simpleWindow != null)
        {

            simpleWindow.OnLaunchApp();
        }

    }


    public void UseMainWindow(IMutilOpenApp form)
    {

        // Build must have run, because builder.ServiceProvider is null until then. The lookup
        // creates and caches the registered handler on first use, and returns null if none was
        // registered.
        var exceptionHandler = builder.ServiceProvider.GetService<IExceptionHandler>();

        if (exceptionHandler != null)
        {

            if (form is SimpleWindow) {

                var sf = (SimpleWindow)form;

                sf.UseCustomExceptionHandler(exceptionHandler);

            }
            

        }

        simpleWindow = form;
    }


    public void UseMainWindow(Form mainForm)
    {


        simpleWindow = new SimpleWindow(mainForm, -1);


    }


    public void UseMainWindow(Form mainForm, int port)
    {

        simpleWindow = new SimpleWindow(mainForm, port);


    }



    public void UseSingleOnLAN()
    {

        singleOnLan = true;

    }


    public void UseCustomIdentity()
    {

        useCustomIdentity = true;
    }


    public void UseSingleOnLocalMachine()
    {

        useSingleOnLocalMachine = true;
    }



    [Obsolete("使用UseGlobalException<>")]
    public void UseGlobalException()
    {
        // CatchException sends UI thread exceptions to ThreadException. This mode must be set
        // before any window is created, or WinForms throws.
        Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
        Application.ThreadException += new ThreadExceptionEventHandler(ErrorHandler.UIThreadUnhandledExceptionHandler);
        AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(ErrorHandler.UnhandledExceptionHandler);
    }





    private static void LogError(string errorMsg)
    {
        try
        {
            using (StreamWriter writer = new StreamWriter("error.log", true))
            {
                writer.WriteLine(DateTime.Now + " - " + errorMsg);
            }
        }
        catch (Exception logEx)
        {

            MessageBox.Show("Fatal error occurred. Please contact support.", "Fatal Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }




    // 检查目录是否可写
    public bool CanWriteToDirectory(string path)
    {
        try
        {
            // The random name avoids existing files. DeleteOnClose removes the probe file when the
            // using block disposes it, and any exception counts as not writable.
            string tempFilePath = Path.Combine(path, Path.GetRandomFileName());
            using (FileStream fs = File.Create(tempFilePath, 1, FileOptions.DeleteOnClose))
            {
                // 文件成功创建，且可写
                return true;
            }
        }
        catch (UnauthorizedAccessException)
        {
            // 没有访问权限
            return false;
        }
        catch (System.Security.SecurityException)
        {
            // 安全权限错误
            return false;
        }
        catch (Exception)
        {
            // 其他异常
            return false;
        }
    }


    /// <summary>
    /// Under UAC, an unelevated process is reported as not in the Administrators role.
    /// </summary>
    public bool IsRunAsAdmin()
    {
       
        WindowsIdentity identity = WindowsIdentity.GetCurrent();
        WindowsPrincipal principal = new WindowsPrincipal(identity);
        return principal.IsInRole(WindowsBuiltInRole.Administrator);
    }
}
