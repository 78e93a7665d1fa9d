/*
 * Reads outbound messages with status R from t_out_csmsg, limited to or excluding the given
 * tables, and takes at most readCount rows in oc_id order. Each row is turned into a JObject.
 * Before conversion, TranslateData swaps a large-column placeholder in the message JSON for the
 * real value, which BigDataDao fetches using the message's pk fields as lookup keys.
 */
using EvmeTor.DataService.vposDataUploadService.DAL;
using EvmeTor.DataService.vposDataUploadService.Model.Entity;
using EvmeTor.DataService.vposDataUploadService.MVC.DAL;
using EvmeTor.DataService.vposDataUploadService.Service.Impl;
using EvmeTor.DataService.vposDataUploadService.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvmeTor.DataService.vposDataUploadService.Repository
{
    public class OutMsgRepository : BaseRepository
    {
        private static string TAG = "OutMsgRepository";
        private BigDataDao bigDataDao;

        public OutMsgRepository() : base()
        {
            this.bigDataDao = new BigDataDao();
        }
        public List<JObject> ListPedingJobExclude(string[] tableNames,int readCount)
        {
            // Each table name is quoted with its single quotes doubled. readCount is written
            // directly into TOP.
            var tableNameStr = string.Join(",", tableNames.Select(name => $"'{name?.Replace("'", "''")}'"));
            var sql = $"SELECT TOP {readCount} * FROM DBA.t_out_csmsg WHERE oc_status = 'R' AND  oc_table NOT IN ({tableNameStr})  order by oc_id";
            var outMsgEntityList = base.Query<OutCsMsg>(sql); 
            var jsonStrList = outMsgEntityList.Select(it => {
                // The entity's Data is overwritten in place before it is serialized, so the
                // JObject carries the translated JSON.
                it.Data = TranslateData(it);
                return JObject.FromObject(it);
            }).ToList();

            return jsonStrList;
        }

        public List<JObject> ListPedingJobInclude(string[] tableNames, int readCount)
        {
            var tableNameStr = string.Join(",", tableNames.Select(name => $"'{name?.Replace("'", "''")}'"));
            var sql = $"SELECT TOP {readCount} * FROM DBA.t_out_csmsg WHERE oc_status = 'R' AND  oc_table IN ({tableNameStr})  order by oc_id";
            var outMsgEntityList = base.Query<OutCsMsg>(sql);
            var jsonStrList = outMsgEntityList.Select(it => {
                it.Data = TranslateData(it);
                return JObject.FromObject(it);
            }).ToList();

            return jsonStrList;
        }

        /// <summary>
        /// BinCol names a large column, and content.&lt;column&gt; holds a type code. Code 1
        /// inlines the fetched string and clears BinCol. Code 2 inlines the fetched bytes as
        /// base64, or null when none are found, and leaves BinCol set. Any other code leaves the
        /// JSON unchanged. The result is re-serialized even when BinCol is empty.
        /// </summary>
        public string TranslateData(OutCsMsg entity)
        {
            var bigColName = entity.BinCol;
            var jString = entity.Data.Trim();
            var item = JObject.Parse(jString);
            if (!string.IsNullOrEmpty(bigColName))
            {
                var pkStr = item.SelectToken($"$..pk")?.ToObject<string>() ?? string.Empty;
                var tableName = item.SelectToken($"$.table_name")?.ToObject<string>() ?? string.Empty;
                var bigDataRefJToken = item.SelectToken("$.content." + bigColName);
                // With pk "a|b", where content has a=1 and no b, the key map becomes {a: 1}. A pk
                // name repeated in the list makes ToDictionary throw.
                var pksDic = pkStr.Split('|').ToDictionary(field => field, field => item.SelectToken($"$.content." + field)?.ToObject<object>() ?? null)
                    .Where(it => it.Value != null)
                    .ToDictionary(it => it.Key, it => it.Value);
                // A missing placeholder gives 0, which matches neither case.
                var bigDataType = bigDataRefJToken?.ToObject<int>() ?? 0;

                switch (bigDataType)
                {
                    case 1:
                        var bigString = bigDataDao.GetBigStringFromDatabase(tableName, bigColName, pksDic);
                        bigDataRefJToken.Replace(bigString);
                        entity.BinCol = null;
                        break;
                    case 2:
                        var bigBytes = bigDataDao.GetBytesFromDatabase(tableName, bigColName, pksDic);
                        var oldVal = bigDataRefJToken.ToString();
                        if(bigBytes == null)
                        {
                            bigDataRefJToken.Replace((string)null);
                        }
                        else
                        {
                            var newVal = Convert.ToBase64String(bigBytes);
                            bigDataRefJToken.Replace(newVal);
                        }
                        break;
                }
            }

            var fin  =item.ToString();
            return fin;
        }
    }
}
