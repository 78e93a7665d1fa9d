/*
 * Repository for inbound messages. It reads pending jobs, counts them by status, deletes jobs or
 * marks them failed, and inserts new jobs. OnProcessActionWithResult parses one message's JSON,
 * builds SQL through Parse2SQL, executes it through InMsgDao, and reports success, the message id,
 * the result and any error. For non-query actions, Parse2SQL calls Convert2Prop, which reads the
 * table's columns from SybaseFuncDao and turns the JSON content into typed field values with
 * primary-key flags through ParseRealValByType. It then asks DatabaseExtCtrl for insert, save or
 * delete SQL against the DBA schema.
 */
using EvmeTor.DataService.vposDataUploadService.DAL;
using EvmeTor.DataService.vposDataUploadService.Model.BO;
using EvmeTor.DataService.vposDataUploadService.Model.Entity;
using EvmeTor.DataService.vposDataUploadService.MVC.DAL;
using EvmeTor.Market.Common.Util;
using SQL.Formatter;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvmeTor.DataService.vposDataUploadService.Repository
{
    public class InMsgRepository: BaseRepository
    {
        public static string TAG = "InMsgRepository";
        private InMsgDao inMsgDao;
        private SybaseFuncDao sybaseSysDao = null;

        public InMsgRepository() : base()
        {
            inMsgDao = new InMsgDao();
            sybaseSysDao = new SybaseFuncDao();
        }


        /// <summary>
        /// This reads up to num pending rows and copies Id, Status, Data and Tip into business
        /// objects.
        /// </summary>
        public List<InCsMsgBO> GetActions(int num)
        {
            return inMsgDao.ListPendingTopRecord(num)
                .Select(it => new InCsMsgBO() { 
                    Id=it.Id,
                    Status=it.Status,
                    Data=it.Data,
                    Tip=it.Tip,
                })
                .ToList();
        }
        /// <summary>
        /// This runs three count queries and sums statuses A, R and D, so 5 A, 2 R and 1 D give 8.
        /// Status E is excluded and counted separately by GetErrorRecordCount.
        /// </summary>
        public int GetPendingCount()
        {
            var pendCount = inMsgDao.ListCountByStatus("A");
            var restoredCount = inMsgDao.ListCountByStatus("R");
            var restoring = inMsgDao.ListCountByStatus("D");

            return pendCount + restoredCount + restoring;
        }

        public int GetErrorRecordCount()
        {
            return inMsgDao.ListCountByStatus("E");
        }

        public void RemoveAction(long id)
        {
            inMsgDao.Delete(id);
        }

        /// <summary>
        /// The new status depends on the original one: R becomes S, A becomes E, and any other
        /// value, such as D, becomes U.
        /// </summary>
        public void MarkAsError(long id, string orgStatus,  string err)
        {
            var status = "U";
            if(orgStatus == "R")
            {
                status = "S";
            }else if(orgStatus == "A")
            {
                status = "E";
            }
            inMsgDao.MarkAsError(id, status,  err);
        }

        /// <summary>
        /// The tuple holds the success flag, the mc_aid id, the execution result and the error
        /// message. On failure the id is still returned if it was read before the exception.
        /// </summary>
        public (bool, long?, object, string) OnProcessActionWithResult(string content)
        {
            var err = "Unknown error.";
            long? id = null;
            try
            {
                var jItem = Newtonsoft.Json.Linq.JObject.Parse(content);

                // The id is read before the SQL is built, so a failure in a later step still
                // reports which message failed.
                id = jItem.SelectToken("$.mc_aid")?.ToObject<long>();
                var sql = Parse2SQL(jItem);
                Console.WriteLine("================ restored SQL =================");
                Console.WriteLine(sql);
                Console.WriteLine("======================================");
                var formattedSql = SqlFormatter.Format(sql);
                // The SQL that runs is the unformatted text, with null parameters.
                var result = inMsgDao.ExecuteSQLWithReturn(sql, null);
                Console.WriteLine("============== Executed sql successfully ========================");

                return (true, id, result, null);
            }
            catch (Exception ex)
            {
                Log.e(TAG,ex.Message);
                Console.WriteLine("============== Execution sql error ========================");
                Console.WriteLine(ex.Message);
                Console.WriteLine("======================================");
                err = ex.Message;
            }

            return (false, id, null, err);
        }

        /// <summary>
        /// For action type Q, this returns the text of the first property named "query" in any
        /// letter case, or null when none exists.
        /// </summary>
        public string Parse2SQL(Newtonsoft.Json.Linq.JObject item)
        {
           
            var sql = string.Empty;
            var actionType = item.SelectToken("$.action_type")?.ToObject<string>();
            if (actionType == "Q")
            {
                //æ‰§è¡Œçº¯SQLè¯­å¥
                var firstProp = item.Children<Newtonsoft.Json.Linq.JProperty>()
                    .FirstOrDefault(p => string.Equals(p.Name, "query", StringComparison.OrdinalIgnoreCase))?.Value;
                sql = firstProp?.ToObject<string>();

                return sql;
            }

            var schema = "DBA.";
            var tableName = item.SelectToken("$.table_name")?.ToObject<string>();
            // pk is a '|' separated list, so "store_id|order_no" gives two key columns. A missing
            // pk yields null, and no column is flagged as a key.
            var pks = item.SelectToken("$.pk")?.ToObject<string>().Split('|');
            // content is required. Without it, ToObject is called on null and throws, which
            // OnProcessActionWithResult catches as a failure.
            var props = item.SelectToken("$.content").ToObject<Dictionary<string, object>>();

            // Columns are looked up with the bare table name, before the DBA. prefix is added on
            // the next line.
            var dbfs = Convert2Prop(tableName, pks, props);

            tableName = schema + tableName;
            // An action type other than I, U or D leaves sql as an empty string.
            switch (actionType)
            {
                case "I":
                    sql = Market.Database.Ctrl.DatabaseExtCtrl.GenerateInsertSql(tableName, dbfs);
                    break;
                case "U":
                    sql = Market.Database.Ctrl.DatabaseExtCtrl.CreateSaveSQL(tableName, dbfs);
                    break;
                case "D":
                    sql = Market.Database.Ctrl.DatabaseExtCtrl.CreateDeleteSQL(tableName, dbfs);
                    break;
            }

            return sql;
        }

        /// <summary>
        /// One field is built per catalog column, in catalog order. Every column must exist in
        /// props under its exact name, or the dictionary lookup throws KeyNotFoundException. Key
        /// matching ignores case because both sides are upper-cased. Columns whose default is
        /// autoincrement get a null value and are never keys.
        /// </summary>
        public List<Market.Database.Ctrl.SybaseDBField> Convert2Prop(string tableName, string[] pks, Dictionary<string, object> props)
        {
            var sysCols = sybaseSysDao.ListColumns(tableName);
            List<string> canUsePks = (pks is null) ? null : pks.ToList().Select(it => it.ToUpper()).ToList();
            return sysCols.Select(x =>
            {
                var colType = x.ColType;
                var colName = x.CName;
                var val = props[colName];
                var isKeyField = canUsePks?.Contains(colName.ToUpper()) ?? false;
                val = ParseRealValByType(colType, val);
                if(string.IsNullOrEmpty(x.DefaultValue) == false && x.DefaultValue.ToUpper() == "autoincrement".ToUpper())
                {
                    isKeyField = false;
                    val = null;
                }

                return new Market.Database.Ctrl.SybaseDBField() { ColumnName = colName, Value = val, IsPrimaryKey = isKeyField };
            }).ToList();
        }

        /// <summary>
        /// Each value becomes text for its column type. Dates are reformatted as yyyy-MM-dd
        /// HH:mm:ss. Integers go through Convert.ToInt64, so 3.0 gives "3" and 2.5 gives "2".
        /// Booleans become "1" or "0". A conversion error, an unparseable date or an unlisted type
        /// falls back to value.ToString().
        /// </summary>
        private object ParseRealValByType(string colType, object value)
        {
            if (value is null)
                return null;

            var upperType = colType.ToUpper();
            try
            {
                switch (upperType)
                {
                    case "DATETIME":
                    case "DATE":
                    case "TIME":
                        string valStr = value as string;
                        if (valStr is not null)
                        {
                            if (DateTime.TryParse(valStr, out DateTime dt))
                            {
                                return dt.ToString("yyyy-MM-dd HH:mm:ss");
                            }
                        }
                        break;

                    case "INT":
                    case "SMALLINT":
                    case "TINYINT":
                    case "BIGINT":
                        return Convert.ToInt64(value).ToString();

                    case "DECIMAL":
                    case "NUMERIC":
                    case "FLOAT":
                    case "REAL":
                        return Convert.ToDecimal(value).ToString();

                    case "BIT":
                        return Convert.ToBoolean(value) ? "1" : "0";

                    case "CHAR":
                    case "VARCHAR":
                    case "TEXT":
                        break;
                }
            }
            catch
            {
                return value.ToString();
            }

            return value.ToString();
        }
        /// <summary>
        /// Returns true when the insert reports at least one affected row.
        /// </summary>
        public bool AddJob(InCsMsgBO bo)
        {
            var inCsMsg = new InCsMsg() { 
                Id=bo.Id,
                Status = bo.Status,
                Data = bo.Data,
                Tip = bo.Tip
            };

            return inMsgDao.Insert(inCsMsg) > 0;
        }
        /// <summary>
        /// One parameterized insert runs per job within a single ExecuteSQLByTran call. ic_id is
        /// passed as NULL and ic_msg stays NULL.
        /// </summary>
        public bool AddJobs(List<InCsMsgBO> bos) {

            var insertSql = "INSERT INTO \"DBA\".\"t_in_csmsg\"(\"ic_id\", \"ic_data\", \"ic_create_time\", \"ic_execute_time\",   \"ic_complete_time\", \"ic_store_id\", \"ic_status\",   \"ic_msg\") VALUES(NULL, ?, ?,?,?, ?, ?, NULL)";
            
            // The dictionary entries follow the order of the six placeholders. All three
            // timestamps get the same microsecond-precision value, taken per row.
            var dicParams = bos.Select(bo =>
            {
                var nowDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffffff");
                return new Dictionary<string, object>()
                {
                    { "ic_data", bo.Data },
                    { "ic_create_time", nowDate },
                    { "ic_execute_time", nowDate },
                    { "ic_complete_time", nowDate },
                    { "ic_store_id", bo.StoreId },
                    { "ic_status", bo.Status },
                };
            }).ToList();

            return inMsgDao.ExecuteSQLByTran(insertSql, dicParams) > 0;
            
        }
    }
}
