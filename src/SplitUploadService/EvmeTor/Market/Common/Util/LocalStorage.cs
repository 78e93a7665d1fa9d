/*
 * Saves and loads named settings as one JSON file each, either in a storage folder under the
 * working directory or in a per-application folder under the user's application data. The
 * directory is created on every read or write.
 */
using System;
using System.IO;

namespace EvmeTor.Market.Common.Util
{
    /// <summary>
    /// 以 json 文件保存的设置.
    /// PUBLIC_SOLUTION: 工作目录下的 storage/; PRIVATE_SOLUTION: 当前用户的应用数据目录.
    /// </summary>
    public static class LocalStorage
    {
        public const int PUBLIC_SOLUTION = 0;
        public const int PRIVATE_SOLUTION = 1;

        private static string GetPath(string name, int solution)
        {
            // Any solution value other than PRIVATE_SOLUTION, including unknown ones, uses the
            // working-directory storage folder.
            var dir = solution == PRIVATE_SOLUTION
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "EvmeTor", AppDomain.CurrentDomain.FriendlyName)
                : Path.Combine(Directory.GetCurrentDirectory(), "storage");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name + ".json");
        }

        public static void SetItem(string name, object value, int solution)
        {
            // Overwrites the whole file, so the item holds only the latest value.
            File.WriteAllText(GetPath(name, solution), JSON.ToJSONString(value));
        }

        public static T GetItem<T>(string name, int solution)
        {
            var path = GetPath(name, solution);
            // A missing file yields default(T): null for reference types, 0 or false for simple
            // value types.
            return File.Exists(path) ? JSON.ParseObject<T>(File.ReadAllText(path)) : default(T);
        }
    }
}
