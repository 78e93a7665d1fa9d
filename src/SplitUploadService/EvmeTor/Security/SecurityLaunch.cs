/*
 * Guards program start with a TCP port. The first instance binds the port on all interfaces and
 * answers each connection with its identity. A later instance that cannot bind asks the holder
 * over loopback. The builder methods only store settings, so they must all be called before Run.
 * When the identities match, Run throws MultiOpenException if shutdown is set and otherwise shows
 * the tip and launches anyway; a different or silent holder raises NetworkException. Dispose stops
 * the listener, which also ends the answering loop.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using EvmeTor.Security.Common;
using EvmeTor.Security.Exceptions;
using EvmeTor.Security.Uitls;
using EvmeTor.Simple.Exceptions;

namespace EvmeTor.Security
{
    /// <summary>
    /// 程序启动检查: 同一端口上只允许一个相同身份的程序运行.
    /// 第一个程序监听端口并启动; 之后相同身份的程序在该端口上得到应答,
    /// SetShutdown(true) 时不再启动, 否则提示后照常启动.
    /// </summary>
    public class SecurityLaunch : IDisposable
    {
        /// <summary>
        /// Created on the first read of Instance and shared after that.
        /// </summary>
        private static SecurityLaunch _instance;

        public static SecurityLaunch Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SecurityLaunch();
                }
                return _instance;
            }
        }

        private IMutilOpenApp app;
        private bool shutdown;
        private string productName;
        private Action<string> fnTips;
        private Action fnLaunch;
        private int port;
        private bool useCustomIdentity;
        /// <summary>
        /// Set only after a successful Run; AnswerIdentity loops only while this still refers to
        /// its own listener.
        /// </summary>
        private TcpListener listener;

        public SecurityLaunch With(IMutilOpenApp app)
        {
            this.app = app;
            return this;
        }

        public SecurityLaunch SetShutdown(bool shutdown)
        {
            this.shutdown = shutdown;
            return this;
        }

        public SecurityLaunch SetProductName(string productName)
        {
            this.productName = productName;
            return this;
        }

        public SecurityLaunch OnTips(Action<string> fnTips)
        {
            this.fnTips = fnTips;
            return this;
        }

        /// <summary>
        /// 本机上的程序身份(进程名).
        /// </summary>
        public string GetUniqueId()
        {
            return Process.GetCurrentProcess().ProcessName;
        }

        /// <summary>
        /// 本机上是否已有相同身份的程序在运行.
        /// </summary>
        public bool IsRunningOnBackgroud(string uniqueId)
        {
            var currentId = Process.GetCurrentProcess().Id;
            // Any other process with the same name counts, for example a second copy of the
            // executable; the current process is left out by its id.
            return Process.GetProcessesByName(uniqueId).Any(it => it.Id != currentId);
        }

        /// <summary>
        /// 本机上发现相同身份的程序.
        /// </summary>
        public void DiscoverDuplicateOnLocal()
        {
            fnTips?.Invoke(CommResult<string>.Fail(ResultCode.NOT_UNIQUE).Msg);
        }

        public SecurityLaunch Listen(int port)
        {
            this.port = port;
            return this;
        }

        public SecurityLaunch AppLaunch(Action fnLaunch)
        {
            this.fnLaunch = fnLaunch;
            return this;
        }

        /// <summary>
        /// Unlike the other setters this returns nothing, so it cannot be chained; GetIdentity then
        /// reads the id from the app's descriptor.
        /// </summary>
        public void UseCustomIdentity()
        {
            useCustomIdentity = true;
        }

        private string GetIdentity()
        {
            if (useCustomIdentity)
            {
                // Null when no app was set or when it gives no descriptor.
                return app?.GetIdentityDescriptor()?.CustomIdentityId;
            }
            return productName;
        }

        /// <summary>
        /// 监听端口并启动程序; 端口上已有相同身份的程序时抛出 MultiOpenException.
        /// </summary>
        public void Run()
        {
            var server = new TcpListener(IPAddress.Any, port);
            try
            {
                server.Start();
            }
            catch (SocketException)
            {
                // The bind failed, so the program holding the port is asked for its identity.
                var answer = AskIdentity();
                // A null answer, from a connect timeout or any exception in AskIdentity, counts as
                // a different program and ends in NetworkException.
                if (answer != null && answer.IsSuccess() && answer.Data == GetIdentity())
                {
                    var msg = CommResult<string>.Fail(ResultCode.NOT_UNIQUE).Msg;
                    if (shutdown) throw new MultiOpenException(msg);
                    fnTips?.Invoke(msg);
                    fnLaunch?.Invoke();
                    return;
                }
                throw new NetworkException($"Port {port} is in use by another program.");
            }

            listener = server;
            // A background thread, so it does not keep the process alive; the launch action runs
            // right after it starts.
            new Thread(() => AnswerIdentity(server)) { IsBackground = true, Name = "SecurityLaunch" }.Start();
            fnLaunch?.Invoke();
        }

        private void AnswerIdentity(TcpListener server)
        {
            while (listener == server)
            {
                try
                {
                    using (var client = server.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        var reader = new StreamReader(stream);
                        // The request line is read only to consume it and its content is not
                        // checked; the reply is one key-value line carrying the identity.
                        reader.ReadLine();
                        var writer = new StreamWriter(stream) { AutoFlush = true };
                        writer.WriteLine(ObjParserUtil.ToKeyValueString(CommResult<string>.Ok(GetIdentity())));
                    }
                }
                catch (Exception ex)
                {
                    // After Dispose the blocking accept fails on the stopped listener; listener no
                    // longer equals server, so the loop ends without logging.
                    if (listener == server) Console.WriteLine("SecurityLaunch: " + ex.Message);
                }
            }
        }

        private CommResult<string> AskIdentity()
        {
            try
            {
                using (var client = new TcpClient())
                {
                    // Waits at most 3000 ms for the connection; a timeout returns null.
                    if (!client.ConnectAsync(IPAddress.Loopback, port).Wait(3000))
                    {
                        return null;
                    }
                    // The wait for the reply line is also bounded to 3 seconds.
                    client.ReceiveTimeout = 3000;
                    var stream = client.GetStream();
                    new StreamWriter(stream) { AutoFlush = true }.WriteLine("identity");
                    var line = new StreamReader(stream).ReadLine();
                    return ObjParserUtil.ToObject<CommResult<string>>(line);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SecurityLaunch: " + ex.Message);
            }
            return null;
        }

        public void Dispose()
        {
            listener?.Stop();
            listener = null;
        }
    }
}
