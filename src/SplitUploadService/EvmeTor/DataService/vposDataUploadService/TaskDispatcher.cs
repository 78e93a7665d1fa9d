/*
 * Keeps one shared dispatcher holding a queue of push jobs per key and adds jobs to it without
 * repeating an Id. Callers take the instance from GetInstance, then AddSubTask creates the key's
 * queue on first use and enqueues only jobs whose Id is not already queued.
 */
using EvmeTor.DataService.vposDataUploadService.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace EvmeTor.DataService.vposDataUploadService
{
    public class TaskDispatcher
    {
        private static TaskDispatcher _instance; //单例
        private static readonly object _lock = new object();

        public ConcurrentDictionary<string, ConcurrentQueue<PushJobVO>> consumerMap = new ConcurrentDictionary<string, ConcurrentQueue<PushJobVO>>();

        public static TaskDispatcher GetInstance()
        {
            // The outer check skips locking once the instance exists; the inner check stops two
            // threads that both passed it from each creating one.
            if (_instance == null)
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new TaskDispatcher();
                    }
                }
            }
            return _instance;
        }

        public void AddSubTask(string key, List<PushJobVO> jobs)
        {
            //初始化下推任务队列缓存
            if (!consumerMap.ContainsKey(key))
            {
                ConcurrentQueue<PushJobVO> newQueue = new ConcurrentQueue<PushJobVO>();
                // If another thread added this key after ContainsKey, the update delegate keeps
                // that queue, so both threads share one.
                consumerMap.AddOrUpdate(key, s => newQueue, (s, i) => i);
            }

            //暂时队列
            ConcurrentQueue<PushJobVO> cacheQueue = null;

            consumerMap.TryGetValue(key, out cacheQueue);

            // A null list adds nothing, though the key's queue still exists.
            jobs?.ForEach(it =>
            {
                // Holding the queue's lock makes check-then-enqueue one step among AddSubTask
                // callers, so the same Id from two threads is queued once.
                lock (cacheQueue)
                {
                    if (!cacheQueue.Contains(it, new PushJobVOEqualityComparer()))
                    {
                        cacheQueue.Enqueue(it);
                    }
                }
            });
        }
    }

    /// <summary>
    /// 比较器，根据Id去重
    /// </summary>
    public class PushJobVOEqualityComparer : IEqualityComparer<PushJobVO>
    {
        public bool Equals(PushJobVO x, PushJobVO y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (ReferenceEquals(x, null) || ReferenceEquals(y, null)) return false;
            return x.Id == y.Id;
        }

        public int GetHashCode(PushJobVO obj)
        {
            // Null hashes to 0, consistent with two nulls being equal.
            if (obj == null) return 0;
            return obj.Id.GetHashCode();
        }

    }
}
