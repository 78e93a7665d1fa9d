/*
 * Maps DBA.t_item_prc_lvl, which holds prices for one product code at one numbered level. ProdCode
 * and Level both carry Key, so together they form the row identity.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace EvmeTor.Wholesale.DataService.DAL.Model.Entity
{
    [Table("t_item_prc_lvl", Schema = "DBA")]
    public class ItemPriceLevel
    {
        [Key]
        [Column("pl_pcode")]
        [Required]
        [MaxLength(15)]
        public string ProdCode { get; set; }

        /// <summary>
        /// The prices are nullable and, when validated, must lie between 0 and 99999999.999999999,
        /// so a negative price is rejected.
        /// </summary>
        [Column("pl_s_prc")]
        [Range(0, 99999999.999999999)]
        public decimal? SalePrice { get; set; }

        [Column("pl_b_prc")]
        [Range(0, 99999999.999999999)]
        public decimal? BuyPrice { get; set; }

        [Column("pl_pct_ref")]
        [Range(0, 99999999.999999999)]
        public decimal? PercentageReference { get; set; }

        [Key]
        [Column("pl_lvl")]
        [Required]
        public int Level { get; set; }

        /// <summary>
        /// MaxLength(1) allows one character, an empty string or null for these flags.
        /// </summary>
        [Column("pl_bulk_fl")]
        [MaxLength(1)]
        public string BulkFlag { get; set; }

        [Column("pl_calc_type")]
        [MaxLength(1)]
        public string CalculationType { get; set; }
    }
}
