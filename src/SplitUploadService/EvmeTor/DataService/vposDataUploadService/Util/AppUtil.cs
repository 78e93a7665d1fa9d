/*
 * Reports debug mode when a file named ".debug" exists in the process's current working directory;
 * no other condition is checked.
 */
using System.IO;

namespace EvmeTor.DataService.vposDataUploadService.Util
{
    class AppUtil
    {
        /// <summary>
        /// .debug 是否啟動，來區分工作目錄
        /// </summary>
        /// <returns></returns>
        internal static bool IsDebug()
        {
            var path = Directory.GetCurrentDirectory();
            var debugPath = Path.Combine(path, ".debug");
            return File.Exists(debugPath);
        }
    }
}
