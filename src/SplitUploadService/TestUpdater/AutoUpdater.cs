/*
 * Runs an external Updater.exe from the process working directory to check for or apply updates
 * for a named app against a host. A check runs it hidden, captures its standard output and returns
 * that text. An update either starts it directly without waiting, or writes the command into
 * update.bat and runs that batch file until it finishes. CheckUpdate confirms Updater.exe exists,
 * then runs the batch route in the background and reports any failure in a message box.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace TestUpdater
{
    public class AutoUpdater
    {
        public AutoUpdater(){}


        /// <summary>
        /// 用于检查更新
        /// </summary>
        /// <param name="appName">需要更新的主程序名</param>
        /// <param name="host">服务器ip</param>
        /// <returns></returns>
        public   async  Task<string> CheckNewUpdateAsync(string appName, string host)
        {
            string current_dir = Directory.GetCurrentDirectory();
            string updaterPath = Path.Combine(current_dir, "Updater.exe");

            string res = string.Empty;
            var startInfo = new ProcessStartInfo(updaterPath)
            {
                FileName = updaterPath,
                Arguments = $"check --target {QuoteArgument(appName)} --host {QuoteArgument(host)}",
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using (var process = Process.Start(startInfo))
            {
                if (process != null)
                {
                    // Reading all output before WaitForExit keeps a full output pipe from blocking
                    // the child while this side waits for it to exit.
                    string result = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();

                    Console.WriteLine("返回结果:");
                    Console.WriteLine(result);
                    // If Process.Start returns null, res stays the empty string, so callers cannot
                    // tell that from an updater that printed nothing.
                    res = result;
                }
            }
            return res;
        }


        /// <summary>
        /// 用于开始更新
        /// </summary>
        public async Task UpdateNowAsync(string appName, string host)
        {
            string current_dir = Directory.GetCurrentDirectory();
            string updaterPath = Path.Combine(current_dir, "Updater.exe");

            var startInfo = new ProcessStartInfo(updaterPath)
            {
                FileName = updaterPath,
                Arguments = $"update --target {QuoteArgument(appName)} --host {QuoteArgument(host)}",
                RedirectStandardOutput = false,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            // The handle is disposed at once and nothing waits, so the updater keeps running on
            // its own after this returns.
            Process.Start(startInfo)?.Dispose();
        }






        public async Task UpdateNowAsync2(string appName, string host, string mode = "auto", string requires = "interaction")
        {
            string current_dir = Directory.GetCurrentDirectory();
            string updaterPath = Path.Combine(current_dir, "Updater.exe");

            // The percent signs are doubled because cmd expands %name% inside batch files, and a
            // literal % in a path or host would otherwise be altered.
            string command = $"{QuoteArgument(updaterPath)} update --mode {QuoteArgument(mode)} --target {QuoteArgument(appName)} --host {QuoteArgument(host)} --requires {QuoteArgument(requires)}".Replace("%", "%%"); // 更新命令

            // 创建批处理文件
            string batFilePath = "update.bat"; // 批处理文件的路径
            // The batch file is a relative path in the working directory and is overwritten on
            // each call.
            using (StreamWriter sw = new StreamWriter(batFilePath))
            {
                sw.WriteLine("@echo off");
                sw.WriteLine(command);
            }

            // 执行批处理文件
            ProcessStartInfo startInfo = new ProcessStartInfo(batFilePath)
            {
                CreateNoWindow = true,
                UseShellExecute = false
            };
            using (Process aq = new Process { StartInfo = startInfo })
            {
                aq.Start();
                // This blocks the calling thread until the batch file, and so the updater it
                // calls, has exited.
                aq.WaitForExit();
            }
        }





        public void CheckUpdate(string appName, string host, string mode)
        {
            // This uses the same working directory rule as the launch methods, so the check and
            // the launch look for the same file.
            if (!ValidateAppUpdate())
            {
                MessageBox.Show("'Updater.exe' not found.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
      
            // The continuation fires only on a fault and shows the innermost exception's message;
            // a successful update shows nothing.
            Task.Run(async () =>
            {
                await UpdateNowAsync2(appName, host, mode);
            }).ContinueWith(t => MessageBox.Show(t.Exception.GetBaseException().Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error), TaskContinuationOptions.OnlyOnFaulted);
        }














        /// 检查 Updater
        private bool ValidateAppUpdate()
        {
            string currentDir = Directory.GetCurrentDirectory();
            string updaterPath = Path.Combine(currentDir, "Updater.exe");
            return File.Exists(updaterPath);
        }


        private static string QuoteArgument(string value)
        {
            // Embedded double quotes are stripped rather than escaped, and null becomes an empty
            // quoted string: ab"c gives "abc", null gives "".
            return "\"" + (value ?? string.Empty).Replace("\"", string.Empty) + "\"";
        }

    }
}
