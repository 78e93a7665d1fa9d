/*
 * Carries out the POS-side steps of uploading to the cloud. OnCreateUploadJson maps each requested
 * table to its key columns and fetches rows through a caller-supplied finder. It then passes each
 * row's key values to the DBA.pr_create_upload_json procedure. RequestCloudExecuteSQL stores
 * joined SQL text as a message through OutMsgDao. OnUploadConfirmation posts to the ERP cloud,
 * runs each SQL statement it returns through RequestLocalExecuteSQL and joins both results. The
 * static key map is only read, and GetCurrentDate prefers the database clock over the local one.
 */
using EvmeTor.Market.Common.Util;
using EvmeTor.Market.Core.Database.Helper;
using EvmeTor.DataService.vposDataUploadService.Api;
using EvmeTor.DataService.vposDataUploadService.DAL;
using EvmeTor.DataService.vposDataUploadService.Exceptions;
using EvmeTor.DataService.vposDataUploadService.Logic.VPOS;
using EvmeTor.DataService.vposDataUploadService.Model.DTO;
using EvmeTor.DataService.vposDataUploadService.Model.Entity;
using EvmeTor.DataService.vposDataUploadService.Repository;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

//
//This class is responsible for handling various operations 
//related to the uploading process in 'vpos' to cloud.
//
namespace EvmeTor.DataService.vposDataUploadService.Service.Impl
{
    public class MarketServiceImpl : MarketService
    {
        public const String TAG = "DatabaseServiceImpl";

        /// <summary>
        /// Serves both the database clock query and the ad hoc queries of RequestLocalExecuteSQL.
        /// </summary>
        SybaseFuncDao dao = new SybaseFuncDao();

        /// <summary>
        /// Stores the messages built by RequestCloudExecuteSQL.
        /// </summary>
        OutMsgDao outMsgDao = new OutMsgDao();

        /// <summary>
        /// Supplies the cached access token used by OnUploadConfirmation.
        /// </summary>
        CloudRepository cloudRepository = new CloudRepository();

        /// <summary>
        /// To implement the requirement, it is agreed that POS will include the columns 
        /// that need to be returned in the response message to the cloud. 
        /// The rules are as follows:
        /// 1. When uploading, wrap all SQL values for each base table with Primary_Key().
        /// </summary>
        /// <remarks>
        /// 
        /// Table Name                    PrimaryKey
        /// t_pccw_trns                   Primary_Key(‘pccw_no’, ‘pccw_station’)
        /// t_trn_detail                  Primary_Key(‘sale_order_no’, ‘entry_no’, ‘station’)
        /// t_pos_tender                  Primary_Key(‘pt_auto_id‘)
        /// t_pos_payment                 Primary_Key(‘pp_no‘)
        /// t_pos_tax_info                Primary_Key(‘ti_trn_no’, ‘ti_stn’, ‘ti_grp_no‘)
        /// t_loty_trns                   Primary_Key('lt_trn_no„, ‘lt_station‘)
        /// t_cmr_deposit	              Primary_Key('dpt_trn_no‘)
        /// t_pos_coupon	              Primary_Key('cu_idx‘)
        /// t_pos_ticket	              Primary_Key('pt_id‘)
        /// t_pos_subcharge	              Primary_Key('ps_trn_no’, ‘ps_stn’, ‘ps_id‘)
        /// t_sales_commission	          Primary_Key('cms_id‘)
        /// t_pos_rewards_issued          Primary_Key('pri_code‘)
        /// t_parking_voucher	          Primary_Key('pv_id‘)
        /// t_cleanup_trn	              Primary_Key('cu_item', 'cu_date', 'cu_loc', 'cu_trn_type’)
        /// t_stn_sum_rpt	              Primary_Key('ss_stn', 'ss_date‘)
        /// t_dept_sales_rpt              Primary_Key('dsr_dep_id', 'dsr_date‘)
        /// </remarks>
        private static Dictionary<String, HashSet<String>> _TableAndPrimaryKeyMap
            = new Dictionary<string, HashSet<String>>
            {
                { "t_pccw_trns" , new HashSet<string>(){ "pccw_no", "pccw_station" }},
                { "t_trn_detail" , new HashSet<string>(){ "sale_order_no", "entry_no", "station" }},
                { "t_pos_tender" , new HashSet<string>(){ "pt_auto_id" }},
                { "t_pos_payment" , new HashSet<string>(){ "pp_no" }},
                { "t_pos_tax_info" , new HashSet<string>(){ "ti_trn_no", "ti_stn", "ti_grp_no" }},
                { "t_loty_trns" , new HashSet<string>(){ "lt_trn_no", "lt_station" }},
                { "t_cmr_deposit" , new HashSet<string>(){ "dpt_trn_no" }},
                { "t_pos_coupon" , new HashSet<string>(){ "cu_idx" }},
                { "t_pos_ticket" , new HashSet<string>(){ "pt_id" }},
                { "t_pos_subcharge" , new HashSet<string>(){ "ps_trn_no", "ps_stn", "ps_id" }},
                { "t_sales_commission" , new HashSet<string>(){ "cms_id" }},
                { "t_pos_rewards_issued" , new HashSet<string>(){ "pri_code" }},
                { "t_parking_voucher" , new HashSet<string>(){ "pv_id" }},
                { "t_cleanup_trn" , new HashSet<string>(){ "cu_item", "cu_date", "cu_loc", "cu_trn_type" } },
                { "paytype" , new HashSet<string>(){ "sale_order_no", "station", "cashier_no" } },
                { "t_stn_sum_rpt" , new HashSet<string>(){ "ss_stn", "ss_date" }},
                { "t_dept_sales_rpt" , new HashSet<string>(){ "dsr_dep_id", "dsr_date" }},
            };
                    
        /// <summary>
        /// Get the current date and time. 
        /// </summary>
        public String GetCurrentDate()
        {
            // The database's time is asked for first; a null row or a missing CurrentDateTime
            // field falls through to the fallback below.
            JObject res = dao.GetCurrentDate();

            String result = res?.SelectToken("$.CurrentDateTime")?.ToObject<String>();

            if (result == null)
            {
                // The fallback uses the machine clock in the current culture's default format, so
                // its text may be shaped differently from the database value.
                result = DateTime.Now.ToString();
            }

            return result;
        }

        /// <summary>
        /// Requests Request_Cloud_Execute_SQL and
        /// save the SQL into the 'out_msg' table of the local POS database.
        /// </summary>
        /// <returns>Whether request cloud execute sql has been saved the record successsfully. </returns>
        public Boolean RequestCloudExecuteSQL(List<String> sqls)
        {
            // Each statement gets a trailing semicolon, so ["A","B"] becomes "A;B;"; an empty list
            // gives empty content.
            StringBuilder sb = new StringBuilder();
            sqls.ForEach(sql => sb.Append(sql + ";"));

            // The message carries no table or key; only action_type S and the joined SQL in
            // content hold data.
            JObject msg = new JObject
            {
                { "table_name", null },
                { "pk", null },
                { "action_type", "S" },
                { "content", sb.ToString() },
            };

            // The record is filed under the table name DELETE_RECORD, with the JSON text as its
            // data.
            OutCsMsg csMsg = new OutCsMsg
            {
                Data = msg.ToString(),
                tableName = "DELETE_RECORD",
            };
            int result = outMsgDao.Add(csMsg);

            // Success means the DAO reported at least one affected row.
            return result > 0;
        }

        /// <summary>
        /// Calls the procedure that builds one upload JSON entry for a row; any exception is logged
        /// and returned as false, so callers only ever see a bool.
        /// </summary>
        private Boolean CreateUploadJson(String tableName, String keyValues, String actionType)
        {
            try
            {
                // Sizes bound the inputs: table name up to 100 characters, key string up to 255,
                // action exactly one character.
                OdbcParameter[] parameters ={
                    new OdbcParameter("@tableName", OdbcType.VarChar, 100),
                    new OdbcParameter("@keyValues", OdbcType.VarChar, 255),
                    new OdbcParameter("@actionType", OdbcType.Char, 1),
                };

                parameters[0].Value = tableName;
                parameters[1].Value = keyValues;
                parameters[2].Value = actionType;

                // The procedure takes positional ? markers, bound in the order of the parameter
                // array.
                String sql = "DBA.pr_create_upload_json ?,?,?";
                int result = DbHelperOdbc.RunProcedureNon(sql, parameters);
                // A count of zero or less from RunProcedureNon counts as failure.
                return result > 0;
            }
            catch (Exception e)
            {
                Log.e(TAG, e.Message);
            }
            return false;
        }

        /// <summary>
        /// Callers decide how rows are fetched; this method only picks the key columns and calls
        /// the procedure once per row.
        /// </summary>
        public void OnCreateUploadJson(List<String> tableNames, Func<MarketCreateUploadJsonProcesser, List<JObject>> fnFindData)
        {
            if (tableNames == null || tableNames.Count == 0)
            {
                // A null or empty list is rejected with an exception rather than treated as
                // nothing to do.
                throw new ArgumentException("Table name not null.");
            }

            MarketUploadJsonFactory factory = new MarketUploadJsonFactory();

            // Tables missing from _TableAndPrimaryKeyMap are dropped without notice, so
            // [t_pos_tender, foo] leaves only t_pos_tender → {pt_auto_id}. A name repeated in
            // tableNames makes ToDictionary throw ArgumentException before any table is processed.
            Dictionary<String, HashSet<String>> fields = tableNames.ToDictionary(it => it,
                field =>
                {
                    if (!_TableAndPrimaryKeyMap.ContainsKey(field))
                    {
                        return null;
                    }
                    return _TableAndPrimaryKeyMap[field];
                })
                .Where(kv => kv.Value != null)
                .ToDictionary(kv => kv.Key, kv => kv.Value);

            foreach (var kv in fields)
            {
                HashSet<string> columns = kv.Value;
                String tableName = kv.Key;
                // Every row is sent with action U.
                String opt = "U";

                // The factory builds one processor per table, and that processor is what
                // fnFindData receives.
                var processer = factory.CreateProcess(tableName);

                try
                {
                    // Errors from the finder or from any row below are caught per table, so one
                    // table's failure does not stop the remaining tables.
                    List<JObject> data = fnFindData(processer);

                    if (data == null || data.Count == 0)
                    {
                        continue;
                    }

                    foreach (var obj in data)
                    {
                        Dictionary<String, Object> dt = new Dictionary<string, object>();
                        foreach (var column in columns)
                        {
                            // A missing or JSON-null key column throws to the table-level catch
                            // and skips this table's remaining rows; rows before it have already
                            // been sent.
                            var value = obj.SelectToken($"$.{column}")?.ToObject<Object>() ?? null;
                            if (value == null)
                            {
                                throw new Exception("The value corresponding to the key cannot be null. ");
                            }
                            // DateTime keys become yyyy-MM-dd HH:mm:ss.fff text so the key string
                            // has a fixed shape; other values use their default ToString in the
                            // join.
                            if (value is DateTime time)
                            {
                                value = time.ToString("yyyy-MM-dd HH:mm:ss.fff");
                            }
                            dt.Add(column, value);
                        }

                        // Keys join as column:value pairs split by |, e.g.
                        // "ps_trn_no:7|ps_stn:2|ps_id:1". Column order follows the HashSet's
                        // enumeration order.
                        String value2 = String.Join("|", dt.Select(entry => $"{entry.Key}:{entry.Value}"));

                        bool result = CreateUploadJson(tableName, value2, opt);
                        // A failed procedure call is logged, and the loop moves on to the next
                        // row.
                        if (!result)
                        {
                            Log.e(TAG, "Failed to invoke create upload json.");
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.e(TAG, $"Process '{tableName}' has error. " + e.ToString());
                }
            }
        }

        /// <summary>
        /// Local executes the SQL and outputs the query result as a JSON message.
        /// </summary>
        public JArray RequestLocalExecuteSQL(List<String> sqls)
        {
            // Each statement runs on its own and becomes {"dataset":[rows]}, so the output array
            // lines up with the input list by index. A failing query throws out of the whole call.
            List<JObject> objs = sqls.Select(it =>
            {
                List<JObject> dataset = dao.Query<JObject>(it);
                JArray dataArray = JArray.FromObject(dataset);

                JObject result = new JObject();
                result.Add("dataset", dataArray);

                return result;
            }).ToList();
            return JArray.FromObject(objs);
        }

        /// <summary>
        /// Sends an HTTP request to the specified address and includes
        /// the response as part of the upload confirmation message.
        /// </summary>
        /// <exception cref="WebApiException"></exception>
        public JObject OnUploadConfirmation(UploadConfirmationDTO dto)
        {
            // The cached token is used as it is; no refresh happens here.
            String accessToken = cloudRepository.GetCacheToken();

            var cloudApi = ApiService.GetInstance().GetERPCloudApi(dto.CloudUrl);

            // .Result blocks the calling thread until the POST completes, and any exception from
            // it arrives wrapped in an AggregateException.
            String respText = cloudApi.PostAsync(dto.Endpoint, dto.RequestBody.ToString(Formatting.None), accessToken).Result;

            if (String.IsNullOrEmpty(respText))
            {
                throw new WebApiException("Response content is empty. [Request SENT] -> " + dto.Endpoint + "] ");
            }

            JToken jobj = JToken.Parse(respText);

            // An object reply with an integer status field counts as an error report; an object
            // without one fails at the array check below.
            if (jobj is JObject responseObj)
            {
                var status = responseObj.SelectToken("$.status")?.ToObject<int>();
                if (status != null)
                {
                    throw new WebApiException("From Erp cloud api error: " + responseObj.ToString());
                }
            }

            // Only a JSON array is accepted as a successful reply.
            if (!(jobj is JArray respArray))
            {
                throw new WebApiException("From Erp cloud api error: " + jobj.ToString());
            }

            // erp 雲端接口返回數據出錯處理
            if (respArray == null || respArray.Count == 0)
            {
                // An empty array is also an error, so a returned result always holds at least one
                // local result.
                throw new WebApiException("No record. [Erp cloud api]");
            }

            // 解析返回值
            var tasks = new List<Task<JObject>>();
            // Every element must be a JSON object; any other token makes the foreach cast throw.
            foreach (JObject it in respArray)
            {
                // name and count are optional, and count is only printed; sql is the only required
                // field.
                var name = it["name"]?.ToString();
                var sql = it["sql"]?.ToString();
                var count = it["count"]?.ToString();

                // 输出解析结果
                Console.WriteLine("Name: " + name);
                Console.WriteLine("SQL: " + sql);
                Console.WriteLine("Count: " + count);
                Console.WriteLine(new string('-', 40));

                if (String.IsNullOrEmpty(sql))
                {
                    // One empty sql aborts the whole confirmation, even if queries for earlier
                    // elements have already started.
                    throw new WebApiException("The aggregated SQL statement is empty.");
                }
                
                // Each SQL statement runs on the thread pool and yields {"mapping_name": name,
                // "after_execution": [{"dataset": [...]}]}.
                var task = Task.Run(() =>
                {
                    return new JObject
                    {
                        { "mapping_name" , name },
                        { "after_execution",  RequestLocalExecuteSQL(new List<string>(){ sql }) }
                    };
                });
                tasks.Add(task);
            }

            // Waits for every query; WhenAll keeps input order, so taskResults[i] matches
            // respArray[i]. A failed query rethrows here inside an AggregateException.
            var taskResults = Task.WhenAll(tasks).Result;

            // exclude column
            foreach (JToken it in respArray)
            {
                // Removing sql changes jobj itself, so cloud_resp echoes the reply without the
                // statements; the SQL strings were already read into locals.
                if (it is JObject obj && obj["sql"] != null)
                {
                    obj.Remove("sql");
                }
            }

            // {local_res: {}, cloud_resp: {}, }
            JObject final = new JObject
            {
                { "local_res", JArray.FromObject(taskResults) },
                { "cloud_resp", jobj}
            };

            // The result has local_res, holding the per-mapping query outputs, and cloud_resp,
            // holding the trimmed cloud reply.
            return final;
        }
    }
}
