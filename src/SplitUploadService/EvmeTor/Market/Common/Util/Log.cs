/*
 * Writes each log line to the console and appends it to a daily file under a logs folder, which is
 * resolved against the current working directory. Each line has a millisecond timestamp, a
 * one-letter level and a tag.
 */
using System;
using System.IO;

namespace EvmeTor.Market.Common.Util
{
    /// <summary>
    /// 日志: 输出到控制台, 并写入工作目录下的 logs/yyyy-MM-dd.log
    /// </summary>
    public static class Log
    {
        private static readonly object locker = new object();

        public static void i(string tag, string msg) => Write("I", tag, msg);

        public static void e(string tag, string msg) => Write("E", tag, msg);

        public static void w(string tag, string msg) => Write("W", tag, msg);

        public static void d(string tag, string msg) => Write("D", tag, msg);

        private static void Write(string level, string tag, string msg)
        {
            var now = DateTime.Now;
            var line = $"{now:yyyy-MM-dd HH:mm:ss.fff} {level}/{tag}: {msg}";
            // The lock keeps lines from different threads from interleaving in the console and in
            // the file.
            lock (locker)
            {
                Console.WriteLine(line);
                try
                {
                    Directory.CreateDirectory("logs");
                    // The file name uses the same timestamp as the line, so a line written at
                    // midnight lands in the file matching its own date.
                    File.AppendAllText(Path.Combine("logs", now.ToString("yyyy-MM-dd") + ".log"), line + Environment.NewLine);
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
