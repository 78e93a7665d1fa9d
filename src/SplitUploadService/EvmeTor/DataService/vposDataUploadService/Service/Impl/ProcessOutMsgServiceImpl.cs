/*
 * Manages a queue of outbound message rows. OutMsgDao reads the rows, and the service turns them
 * into PushJobVO or JObject shapes for the uploader, marks failed rows with status "E", and moves
 * finished rows into a history table. Any table that has an "E" row counts as blocked, and its
 * pending jobs are left out of the filtered listings. A CloudMsgSetting row holds the "Y"/"N"
 * trigger flag that IsReady reads and EnableTrigger writes. Both constructors call Constructor to
 * create the DAOs, and the repositories are created as field initializers.
 */
using EvmeTor.DataService.vposDataUploadService.Model.Entity;
using EvmeTor.DataService.vposDataUploadService.DAL;
using EvmeTor.DataService.vposDataUploadService.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using EvmeTor.Market.Core;
using EvmeTor.Market.Common;
using EvmeTor.Market.Core.Service;
using EvmeTor.DataService.vposDataUploadService.Model;
using EvmeTor.Market.Common.Util;
using Newtonsoft.Json.Linq;

namespace EvmeTor.DataService.vposDataUploadService.Service.Impl
{
    public class ProcessOutMsgServiceImpl : BaseService, ProcessOutMsgService
    {
        /// <summary>
        /// Tag passed to Log.e and Log.w for this class's log messages.
        /// </summary>
        private static string TAG = "ProcessMsgServiceImpl";
        

        private OutMsgDao outMsgDao;
        private BigDataDao bigDataDao;

        private OutMsgRepository outMsgRepository = new OutMsgRepository();
        private OutMsgBkupRepository outMsgBkupRepository = new OutMsgBkupRepository();
        /// <summary>
        /// Declared nullable but assigned in Constructor, which every constructor calls.
        /// </summary>
        private CloudMsgSettingDao? cloudMsgSettingDao;

        public ProcessOutMsgServiceImpl(MGConfig config) : base(config)
        {
            Constructor();
        }

        public ProcessOutMsgServiceImpl() : base(null)
        {
            Constructor();
        }


        /// <summary>
        /// Public, so calling it again swaps in new DAO instances for all later calls.
        /// </summary>
        public void Constructor()
        {
            outMsgDao = new OutMsgDao();
            cloudMsgSettingDao = new CloudMsgSettingDao();
            bigDataDao = new BigDataDao();
        }

        public List<PushJobVO> ListAllJob()
        {
            List<OutCsMsg>? jobs = outMsgDao.ListAll();
            // Returns null, not an empty list, when the DAO returns null, because of the ?.
            // operator.
            return jobs?.Select(it => ConvertToVO(it)).ToList();
        }

        public List<PushJobVO> ListJobRange(long from, long to)
        {
            List<OutCsMsg>? jobs = outMsgDao.ListRange(from, to);
            return jobs?.Select(it => ConvertToVO(it)).ToList();
        }

        public int? GetStoreId()
        {
            return cloudMsgSettingDao.GetStoreId();
        }
        public bool RemoveJobByIds(List<long> ids)
        {
            try
            {
                // Gives -1 when outMsgDao is null, so the method returns false; any non-negative
                // result, including zero, counts as success.
                int ret = outMsgDao?.Delelte(ids) ?? -1;
                return ret >= 0;
            } catch (Exception e)
            {
                // Exceptions are logged and swallowed, and the caller gets false.
                Log.e(TAG, "Failed to remove jobs. " + e.Message);
            }
            return false;
        }

        public List<PushJobVO> ListJobFrom(long fromId, int count)
        {
            var jobs = outMsgDao.ListRangeFrom(fromId, count);
            return jobs?.Select(it => ConvertToVO(it)).ToList();
        }

        public bool MarkAsError(long id, string reason)
        {
            // Sets status "E" with the reason, which makes this row's table blocked for
            // ListAllPendingJob, ListBlockTables and HasBlockJob.
            var ret = outMsgDao.UpdateStatus(id, "E", reason);
            return ret >= 0;
        }

        /// <summary>
        /// Takes the key from the tableName column when it is non-empty. Otherwise it uses the
        /// first value JSON.GetAllJsonValues finds for "table_name" in Data, which can be null.
        /// Data is passed through outMsgRepository.TranslateData first.
        /// </summary>
        private PushJobVO ConvertToVO(OutCsMsg entity)
        {
            var key = string.Empty;
            if (string.IsNullOrEmpty(entity.tableName))
            {
                key = JSON.GetAllJsonValues(entity.Data, "table_name")?.FirstOrDefault();
            } else
            {
                key = entity.tableName;
            }
            return new PushJobVO
            {
                Id = entity.Id,
                Key = key,
                Data = outMsgRepository.TranslateData(entity),
            };
        }

        public bool MarkAsError(List<long> ids, string reason)
        {
            var ret = outMsgDao.UpdateStatus(ids, "E", reason);
            return ret >= 0;
        }

        public List<PushJobVO> ListAllInvalidJob()
        {
            var jobs = outMsgDao.ListAllStatus("E");
            return jobs?.Select(it => ConvertToVO(it)).ToList();
        }
        public List<PushJobVO> ListAllPendingJob(int count, long? fromId = null)
        {
            var invalidJob = outMsgDao.ListAllStatus("E");
            // Every table with at least one "E" row is excluded. One failed job therefore holds
            // back all later jobs of the same table until it is cleared, and Distinct collapses
            // repeated names.
            var blockTables = invalidJob?.Select(it=>it.tableName).Distinct().ToList();
            var jobs = outMsgDao.ListAllNotIn(blockTables, count, fromId);
            return jobs?.Select(it => ConvertToVO(it)).ToList();
        }

        public List<PushJobVO> ListRemainingJobs(long fromId)
        {
            // Lists the rows from id 0 up to fromId, the ones before the given start point.
            var jobs = outMsgDao.ListRange(0, fromId);
            return jobs?.Select(it => ConvertToVO(it)).ToList();
        }

        public HashSet<string> ListExecutedTable()
        {
            // Table names of rows the DAO reports as pending, put into a set so each name appears
            // once.
            var tns = outMsgDao.ListPendingTable().Select(it => it.tableName).ToList();
            return (tns == null?new HashSet<string>(): new HashSet<string>(tns));
        }

        public List<PushJobVO> ListPendingJob(string tableName, int readCount)
        {
            var jobs = outMsgDao.ListPedingJob(tableName, readCount);
            return jobs.Select(it => ConvertToVO(it)).ToList();
        }

        public HashSet<string> ListBlockTables()
        {
            // Gives the same blocked table set that ListAllPendingJob excludes, with duplicates
            // removed by the HashSet.
            var invalidJob = outMsgDao.ListAllStatus("E");
            var blockTables = invalidJob?.Select(it => it.tableName).ToList();
            return (blockTables == null ? new HashSet<string>() : new HashSet<string>(blockTables));
        }
        public List<JObject>? ListPendingJob(int cnt)
        {
            // Replaces each entity's Data with its translated form in place. The list is then
            // serialized to a JSON string and parsed back, which turns the entities into generic
            // JObjects.
            var jobs = outMsgDao.ListPedingJob(cnt).Select(it => { it.Data = outMsgRepository.TranslateData(it); return it; }).ToList();
            string jsonString = JSON.ToJSONString(jobs);
            List<JObject> serverSideJobs = JSON.ParseObject<List<JObject>>(jsonString);
            return serverSideJobs;
        }

        public bool HasBlockJob()
        {
            var invalidJob = outMsgDao.ListAllStatus("E");
            // True as soon as any row has status "E".
            return (invalidJob?.Count()??0) > 0;
        }

        public bool IsReady()
        {
            // Ready only when a setting row exists and TriggerOn is exactly "Y".
            var setting = cloudMsgSettingDao.GetSetting();
            if (setting == null) return false;
            var ret = setting.TriggerOn;
            return ret.Equals("Y");
        }

        public void EnableTrigger(bool enable)
        {
            var setting = cloudMsgSettingDao.GetSetting();
            // With no stored setting, a default row is built with Id 0 and Status "R"; its
            // TriggerOn is then overwritten by the flag.
            if (setting == null)
            {
                setting = new CloudMsgSetting();
                setting.Id = 0;
                setting.Status = "R";
                setting.TriggerOn = "N";
            }
            setting.TriggerOn = enable ? "Y" : "N";
            cloudMsgSettingDao.Save(setting);
        }

        public List<JObject> ListPendingJob(string tableName)
        {
            // Same translation as ListPendingJob(int), but each entity goes to a JObject directly
            // through JObject.FromObject.
            var jobs = outMsgDao.ListPedingJob(tableName).Select(it => { it.Data = outMsgRepository.TranslateData(it); return JObject.FromObject(it); }).ToList();
            return jobs;
        }
        

        public List<JObject> ListPedingJobExclude(string[] tableNames)
        {
            var jobs = outMsgDao.ListPedingJobExclude(tableNames).Select(it => { it.Data = outMsgRepository.TranslateData(it); return JObject.FromObject(it); }).ToList();
            return jobs;
        }

        public List<JObject> ListPedingJobInclude(string[] tableNames, int readCount)
        {
            // Delegates the whole query and conversion to OutMsgRepository.
            return outMsgRepository.ListPedingJobInclude(tableNames, readCount);
        }

        public List<JObject> ListPedingJobExclude(string[] tableNames, int readCount)
        {
            return outMsgRepository.ListPedingJobExclude( tableNames, readCount);
        }

        /// <summary>
        /// Returns true when none of the ids match a row, since there is nothing to move.
        /// </summary>
        public bool MoveJob2HistoryByIds(List<long> ids)
        {
            try
            {
                var jobs = outMsgDao.ListAll(ids);
                if (jobs == null || jobs.Count == 0)
                {
                    Log.w(TAG, "No records found for the given IDs: " + string.Join(",", ids));
                    return true;
                }

                // ToList forces every row to be converted before anything is written. If a row's
                // Data is not valid JSON or has no requestUserId, the exception aborts the move
                // with nothing archived or deleted, and the method returns false.
                List<OutCsMsgBkup> bkupJobs = jobs.Select(it =>
                {
                    var dataJObject = JObject.Parse(it.Data);
                    var reqId = dataJObject.SelectToken("$.requestUserId")?.ToObject<string>() ?? string.Empty;
                    if (string.IsNullOrEmpty(reqId))
                    {
                        throw new ArgumentException($"'requestUserId' is missing in the data for record ID: {it.Id}");
                    }
                    // Copies each original column into the backup entity, stamps ObExecuteTime
                    // with the current local time, and adds the extracted request user id.
                    return new OutCsMsgBkup
                    {
                        ObId = it.Id,
                        ObBinCol = it.BinCol,
                        ObTable = it.tableName,
                        ObData = it.Data,
                        ObStatus = it.Status,
                        ObErrMsg = it.ErrMsg,
                        ObCreateTime = it.CreateAt,
                        ObExecuteTime = DateTime.Now,
                        ObReqId = reqId,
                    };
                }).ToList();

                // The history rows are written before the originals are deleted. If this write
                // throws, the source rows stay in the queue.
                outMsgBkupRepository.AddAllHistory(bkupJobs);
                outMsgDao?.Delelte(ids);
                return true;
            }
            catch (Exception e)
            {
                Log.e(TAG, "Failed to move jobs. " + e.Message);
            }

            return false;
        }

    }
}
