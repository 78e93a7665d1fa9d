/*
 * Maps one row of DBA.t_item_lot, an item lot with its quantities, cost, flags and dates. Two
 * properties carry Key, so a row is identified by lot number and item code together. Required,
 * MaxLength and Range limit values only when DataAnnotations validation is run on the object.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace EvmeTor.Wholesale.DataService.DAL.Model.Entity
{
    [Table("t_item_lot", Schema = "DBA")]
    public class ItemLot
    {
        [Key]
        [Column("lot_no")]
        [Required]
        [Range(0, 99999999)]
        public decimal LotNumber { get; set; }

        [Column("lot_adj_fl")]
        [Required]
        [MaxLength(1)]
        public string LotAdjustmentFlag { get; set; }

        [Column("lot_asm_item")]
        [MaxLength(15)]
        public string AssemblyItem { get; set; }

        [Column("lot_hold")]
        [MaxLength(1)]
        public string LotHold { get; set; }

        [Key]
        [Column("lot_item")]
        [Required]
        [MaxLength(15)]
        public string LotItem { get; set; }

        [Column("lot_vdr_no")]
        [MaxLength(12)]
        public string VendorNumber { get; set; }

        /// <summary>
        /// Unlike LotDate, this date is nullable, so a lot may carry no update time.
        /// </summary>
        [Column("updt_time")]
        public DateTime? UpdateTime { get; set; }

        [Column("lot_asm_lot")]
        [Range(0, 99999999)]
        public decimal? AssemblyLot { get; set; }

        [Column("lot_aval")]
        [Required]
        [Range(0, 9999999999999)]
        public decimal AvailableQuantity { get; set; }

        /// <summary>
        /// Cost and the three quantities are required and non-negative when validated, so a lot
        /// with a quantity of -1 fails.
        /// </summary>
        [Column("lot_cost")]
        [Required]
        [Range(0, 99999999.999999999)]
        public decimal Cost { get; set; }

        [Column("lot_qty")]
        [Required]
        [Range(0, 9999999999999)]
        public decimal Quantity { get; set; }

        [Column("lot_remain")]
        [Required]
        [Range(0, 9999999999999)]
        public decimal RemainingQuantity { get; set; }

        [Column("lot_date")]
        [Required]
        public DateTime LotDate { get; set; }

        [Column("lot_exp_date")]
        public DateTime? ExpirationDate { get; set; }

        [Column("lot_sug_sale_dt")]
        public DateTime? SuggestedSaleDate { get; set; }
    }
}
