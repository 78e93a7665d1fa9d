/*
 * Maps DBA.t_invoice_lst down to its inv_id key column, and carries no other columns.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace EvmeTor.Wholesale.DataService.DAL.Model.Entity
{
    [Table("t_invoice_lst",Schema ="DBA")]
    public class Invoice
    {
        [Key]
        [Column("inv_id")]
        public long Id { get; set; }
    }
}
