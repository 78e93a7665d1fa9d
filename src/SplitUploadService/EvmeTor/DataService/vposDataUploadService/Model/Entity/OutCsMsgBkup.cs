/*
 * Describes the DBA.t_out_csmsg_bkup table with data annotations: the key, the required columns
 * and SQL column types such as CHAR(1) for status and text for data. JsonProperty repeats each ob_
 * column name for JSON mapping. Required string properties start as empty strings, except
 * ObStatus, which starts null.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvmeTor.DataService.vposDataUploadService.Model.Entity
{
    [Table("t_out_csmsg_bkup", Schema = "DBA")]
    public class OutCsMsgBkup
    {
        [Key]
        [Column("ob_id")]
        [JsonProperty("ob_id")]
        public long ObId { get; set; }

        /// <summary>
        /// 请求id
        /// </summary>
        [Required]
        [Column("ob_req_id", TypeName = "VARCHAR(20)")]
        [JsonProperty("ob_req_id")]
        public string ObReqId { get; set; } = string.Empty;

        [Required]
        [Column("ob_status", TypeName = "CHAR(1)")]
        [JsonProperty("ob_status")]
        public string ObStatus { get; set; }

        [Required]
        [Column("ob_table", TypeName = "VARCHAR(50)")]
        [JsonProperty("ob_table")]
        public string ObTable { get; set; } = string.Empty;

        /// <summary>
        /// 局部更新的包
        /// </summary>
        [Column("ob_bin_col", TypeName = "VARCHAR(50)")]
        [JsonProperty("ob_bin_col")]
        public string ObBinCol { get; set; }

        [Required]
        [Column("ob_data", TypeName = "text")]
        [JsonProperty("ob_data")]
        public string ObData { get; set; } = string.Empty;

        [Required]
        [Column("ob_create_time", TypeName = "datetime")]
        [JsonProperty("ob_create_time")]
        public DateTime ObCreateTime { get; set; }

        /// <summary>
        /// A non-nullable, required datetime, so every backup row carries an execution time, unlike
        /// OutCsMsg.ExecuteAt.
        /// </summary>
        [Required]
        [Column("ob_execute_time", TypeName = "datetime")]
        [JsonProperty("ob_execute_time")]
        public DateTime ObExecuteTime { get; set; }
 
        /// <summary>
        /// ObErrMsg and ObBinCol are the only columns besides the key without Required; both are
        /// VARCHAR strings.
        /// </summary>
        [Column("ob_err_msg", TypeName = "VARCHAR(225)")]
        [JsonProperty("ob_err_msg")]
        public string ObErrMsg { get; set; }
    }

}
