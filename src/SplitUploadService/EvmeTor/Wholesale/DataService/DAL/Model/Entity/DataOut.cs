using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvmeTor.Wholesale.DataService.DAL.Model.Entity
{
    /// <summary>
    /// t_summit_data_out
    /// </summary>
    [Table("t_summit_data_out", Schema = "DBA")]
    public class DataOut
    {
        /// <summary>
        /// Summit ID
        /// </summary>
        [Key]
        [Column("do_id")]
        public decimal ID { get; set; }
        /// <summary>
        /// Type: 
        /// 0. S: Sold Out
        /// 1. I: Display  On  Website
        /// 2. B: Brand archive
        /// 3. T: Test 
        /// 4. C: Category archive
        /// </summary>
        [Column("do_type")]
        public int Type { get; set; }
        /// <summary>
        /// Summit Out KEY
        /// </summary>
        [Column("do_key")]
        public string Key { get; set; }
        /// <summary>
        /// DataOut Create At
        /// </summary>
        [Column("do_crt_time")]
        public DateTime CreateAt { get; set; }
    }
}
