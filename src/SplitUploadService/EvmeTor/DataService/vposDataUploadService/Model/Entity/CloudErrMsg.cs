/*
 * Maps the DBA.t_upld_error table for CloudErrMsgDao, which derives from
 * WholesaleDao<CloudErrMsg>. Data-annotation attributes give the table, key, column names and
 * length limits, and JsonProperty repeats the ue_ column names for JSON mapping.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;

namespace EvmeTor.DataService.vposDataUploadService.Model.Entity
{
    /// <summary>
    /// 云端错误消息记录表
    /// </summary>
    [Table("t_upld_error", Schema = "DBA")]
    public class CloudErrMsg
    {
        /// <summary>
        /// PK
        /// </summary>
        [Key]
        [JsonProperty("ue_id")]
        [Required]
        [Column("ue_id")]
        public long? Id { get; set; }

        [JsonProperty("ue_data")]
        [Required]
        [Column("ue_data")]
        public string Data { get; set; }


        /// <summary>
        /// CreateTime and ExecuteTime are non-nullable, so a value never set stays
        /// DateTime.MinValue.
        /// </summary>
        [JsonProperty("ue_create_time")]
        [Required]
        [Column("ue_create_time")]
        public DateTime CreateTime { get; set; }


        [JsonProperty("ue_execute_time")]
        [Required]
        [Column("ue_execute_time")]
        public DateTime ExecuteTime { get; set; }


        /// <summary>
        /// StringLength caps Status at 1, Table at 20 and ErrMsg at 225 characters for
        /// annotation-based validation.
        /// </summary>
        [JsonProperty("ue_status")]
        [Required]
        [StringLength(1)]
        [Column("ue_status")]
        public string Status { get; set; }

        [JsonProperty("ue_table")]
        [Required]
        [StringLength(20)]
        [Column("ue_table")]
        public string Table { get; set; }

        /// <summary>
        /// 云端的错误ID
        /// </summary>
        [JsonProperty("ue_cloud_id")]
        [Required]
        [Column("ue_cloud_id")]
        public long CloudId { get; set; }

        [JsonProperty("ue_err_msg")]
        [Required]
        [StringLength(225)]
        [Column("ue_err_msg")]
        public string ErrMsg { get; set; }
    }
}
