/*
 * Maps DBA.t_measure_dsc, where the measure description itself is the key and a short form of it
 * sits beside it.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace EvmeTor.Wholesale.DataService.DAL.Model.Entity
{
    [Table("t_measure_dsc",Schema ="DBA")]
    public class Measure
    {
        [Key]
        [Column("mes_dsc")]
        public string Desc { get; set; }
        [Column("mes_short_dsc")]
        public string ShortDesc { get; set; }
    }
}
