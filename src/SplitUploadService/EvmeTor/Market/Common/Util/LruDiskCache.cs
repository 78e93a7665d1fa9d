/*
 * A string cache on disk with one file per key, where each file is named by the MD5 hex of its
 * key. The file's last access time serves as recency: reads set it, and every add trims the folder
 * to the 100 most recently accessed files. A single lock serializes access within this instance.
 */
using System;
using System.IO;
using System.Linq;

namespace EvmeTor.Market.Common.Util
{
    /// <summary>
    /// 保存在磁盘上的字符串缓存 (工作目录下的 cache/), 超过容量时删除最久未用的项.
    /// </summary>
    public class LruDiskCache
    {
        /// <summary>
        /// Maximum number of files kept in the cache folder after an add.
        /// </summary>
        private const int CAPACITY = 100;

        public static LruDiskCache Instance { get; } = new LruDiskCache(Path.Combine(Directory.GetCurrentDirectory(), "cache"));

        private readonly string dir;
        private readonly object locker = new object();

        public LruDiskCache(string dir)
        {
            this.dir = dir;
        }

        private string GetPath(string key)
        {
            return Path.Combine(dir, EncryptUtils.MD5Encrypt(key));
        }

        public string GetString(string key)
        {
            lock (locker)
            {
                var path = GetPath(key);
                if (!File.Exists(path)) return null;
                // Set explicitly so that a read counts as use for eviction.
                File.SetLastAccessTimeUtc(path, DateTime.UtcNow);
                return File.ReadAllText(path);
            }
        }

        public void AddString(string key, string value)
        {
            lock (locker)
            {
                Directory.CreateDirectory(dir);
                File.WriteAllText(GetPath(key), value);
                // Files are sorted newest first and all but the first 100 are deleted; for
                // example, with 101 files the least recently accessed one goes. Any other file in
                // the folder counts toward the limit too.
                foreach (var old in new DirectoryInfo(dir).GetFiles().OrderByDescending(it => it.LastAccessTimeUtc).Skip(CAPACITY))
                {
                    old.Delete();
                }
            }
        }

        public void Remove(string key)
        {
            lock (locker)
            {
                // The folder check matters because File.Delete throws when the directory is
                // missing, though not when only the file is missing.
                if (Directory.Exists(dir)) File.Delete(GetPath(key));
            }
        }
    }
}
