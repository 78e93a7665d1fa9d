/*
 * Maps a customer statement entry in DBA.t_cmr_statement: the account, transaction type and
 * number, dates, total and paid amount.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace EvmeTor.Wholesale.DataService.DAL.Model.Entity
{
    [Table("t_cmr_statement",Schema ="DBA")]
    public class Statement
    {
        /// <summary>
        /// The key is a nullable int, so an entry can exist in memory with no id.
        /// </summary>
        [Key]
        [Column("cs_id")]
        public int? Id { get; set; }
        [Column("cs_cmr")]
        public string AccountNo { get; set; }
        [Column("cs_type")]
        public string TransactionType { get; set; }
        [Column("cs_tran_no")]
        public string TransactionNo { get; set; }
        [Column("cs_date")]
        public DateTime TransactionDate { get; set; }
        [Column("cs_due_date")]
        public DateTime? TransactionDueDate { get; set; }
        /// <summary>
        /// Total and Paid are non-nullable and start at 0 on a new object.
        /// </summary>
        [Column("cs_total")]
        public decimal Total { get; set; }
        [Column("cs_paid")]
        public decimal Paid { get; set; }
    }
}
