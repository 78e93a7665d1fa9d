using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

// The program keeps process-wide state (working folder, singletons, message boxes): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SplitUploadService.Tests
{
    /// <summary>Closes the message boxes that the code under test opens on this thread and records them.</summary>
    public sealed class ModalBoxes : IDisposable
    {
        /// <summary>
        /// This is the Forms timer. It ticks on this thread whenever messages are pumped, and a
        /// message box's own modal loop pumps them, so the box gets closed while the code under
        /// test is still blocked showing it.
        /// </summary>
        private readonly Timer timer = new Timer { Interval = 200 };
        public readonly List<string> Shown = new List<string>();

        /// <param name="answer">the button to press, else the box is closed</param>
        public ModalBoxes(string answer = null)
        {
            timer.Tick += (s, e) =>
            {
                // ToList copies the list first, because closing a form changes OpenForms while it
                // is being enumerated.
                foreach (var form in Application.OpenForms.Cast<Form>().Where(it => it.GetType().Name.Contains("MessageBox")).ToList())
                {
                    // The text is read from a non-public field by name. If the field is absent,
                    // only the title is recorded.
                    var text = form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(form);
                    Shown.Add(form.Text + ": " + text);
                    // Button captions mark their access key with "&". A null answer matches no
                    // button, so the box is closed instead.
                    var button = form.Controls.OfType<Button>().FirstOrDefault(it => it.Text.Replace("&", "") == answer);
                    if (button != null) button.PerformClick(); else form.Close();
                }
            };
            timer.Start();
        }

        public void Dispose() => timer.Dispose();
    }

    /// <summary>The POS database stand-in, reached through the program's own ODBC setting.</summary>
    public static class PosDb
    {
        public static void Clear(params string[] tables)
        {
            // This removes every row of each DBA table it is given, so pass only test tables.
            foreach (var table in tables) EvmeTor.Market.Core.Database.Helper.DbHelperOdbc.ExecuteSql("DELETE FROM DBA." + table);
        }

        public static object Scalar(string sql) => EvmeTor.Market.Core.Database.Helper.DbHelperOdbc.ExecuteScalar(sql);
    }

    /// <summary>The cloud stand-in (stubs/cloud) and a configuration that points at it, for a market of its own.</summary>
    public static class Cloud
    {
        public const string Url = "http://127.0.0.1:5080";
        static readonly Random random = new Random();

        /// <summary>
        /// A random store_id lets Uploaded pick out this test's uploads from everything the shared
        /// stub has received.
        /// </summary>
        public static EvmeTor.DataService.vposDataUploadService.Configuration.GlobalConfiguration Config() =>
            new EvmeTor.DataService.vposDataUploadService.Configuration.GlobalConfiguration
            {
                store_id = random.Next(1000, 1000000), store_name = "Shop", merchantId = "m1", UserId = "u1",
                access_token_url = Url + "/auth", cloud_sync_url = Url + "/dataupload", SignalRHost = Url + "/hubs/dataservice",
                interval = 1, fastLinePeriod = 1,
            };

        public static Newtonsoft.Json.Linq.JToken Get(string path) =>
            Newtonsoft.Json.Linq.JToken.Parse(new System.Net.WebClient().DownloadString(Url + path));

        public static void Post(string path, string json)
        {
            var client = new System.Net.WebClient();
            client.Headers[System.Net.HttpRequestHeader.ContentType] = "application/json";
            client.UploadString(Url + path, json);
        }

        /// <summary>What the cloud received from one market.</summary>
        public static List<Newtonsoft.Json.Linq.JToken> Uploaded(long market) =>
            Get("/_stub/uploaded").Where(it => (long)it["market"] == market).ToList();
    }

    public static class Wait
    {
        /// <summary>Runs this thread's messages (as a window's thread does) until done.</summary>
        public static void OnUi(Func<bool> done, int seconds = 30)
        {
            // This returns on timeout without failing, so the caller must assert afterwards.
            var until = DateTime.Now.AddSeconds(seconds);
            while (!done() && DateTime.Now < until)
            {
                // DoEvents runs Forms timers and invoked work that is waiting for this thread.
                Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }
        }

        public static T For<T>(Func<T> read, Func<T, bool> done, int seconds = 20)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            // The value is read once before the first sleep, so a value that is already done
            // returns at once. On timeout the last value is returned for the caller's assertion to
            // judge.
            var value = read();
            while (!done(value) && DateTime.Now < until)
            {
                System.Threading.Thread.Sleep(200);
                value = read();
            }
            return value;
        }
    }

    /// <summary>Runs a test in a fresh working folder.</summary>
    public sealed class TempWorkDir : IDisposable
    {
        /// <summary>
        /// Captured before the constructor changes the working folder.
        /// </summary>
        private readonly string old = Directory.GetCurrentDirectory();
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sus-" + Guid.NewGuid().ToString("N"));

        public TempWorkDir()
        {
            Directory.CreateDirectory(Path);
            Directory.SetCurrentDirectory(Path);
        }

        public void Dispose()
        {
            // The working folder is restored first, because Windows will not delete a folder that
            // a process is using as its current directory.
            Directory.SetCurrentDirectory(old);
            // A file that is still open keeps the folder in place. That must not fail the test, so
            // the error is ignored.
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }

        /// <summary>What the program logged in the working folder (logs/).</summary>
        public static string Logged() =>
            Directory.Exists("logs") ? string.Concat(Directory.GetFiles("logs").Select(File.ReadAllText)) : "";

        /// <summary>The checkout's folder, found from the test assembly's place.</summary>
        public static string Repo()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !Directory.Exists(System.IO.Path.Combine(dir.FullName, "stubs"))) dir = dir.Parent;
            return dir?.FullName;
        }
    }
}
