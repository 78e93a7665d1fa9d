/*
 * Maps one line of a quote, with its product code, names, rates, quantities and flags, held
 * against the quote's qo_id. The class has no Table attribute, so the table name is not set here
 * and comes from whatever mapping the data layer applies. Only QoId carries Key, and QoEntryNo is
 * Required but is not marked as part of the key.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace EvmeTor.Wholesale.DataService.DAL.Model.Entity
{
    public class QuoteDetail
    {
        [Key]
        [Column("qo_id")]
        public long QoId { get; set;  }
        [Required]
        [Column("qo_entry_no")]
        public int QoEntryNo { get; set;  }
        [Column("qo_qty_per_case")]
        public int? QoQtyPerCase { get; set;  }
        [Column("qo_entry_lnk")]
        public int? QoEntryLnk { get; set;  }
        [Column("qo_auth_fl")]
        public int? QoAuthFl { get; set;  }
        [Column("qo_prc_lvl")]
        public int? QoPrcLvl { get; set;  }
        /// <summary>
        /// When validated, rates must be between 0 and 99999999.999999999 and quantities between 0
        /// and 9999999999999, so a line with a quantity of -2 fails.
        /// </summary>
        [Required]
        [Column("qo_rate")]
        [Range(0, 99999999.999999999)]
        public decimal QoRate { get; set;  }
        [Required]
        [Column("qo_qty")]
        [Range(0, 9999999999999)]
        public decimal QoQty { get; set;  }
        [Column("qo_3_dim")]
        [Range(0, 99999999.999999999)]
        public decimal? Qo3Dim { get; set;  }
        [Column("qo_wg")]
        [Range(0, 99999999.999999999)]
        public decimal? QoWg { get; set;  }
        /// <summary>
        /// The org and inv rates and quantities are separate nullable columns beside QoRate and
        /// QoQty, and only those two are required.
        /// </summary>
        [Column("qo_org_rate")]
        [Range(0, 99999999.999999999)]
        public decimal? QoOrgRate { get; set;  }
        [Column("qo_org_qty")]
        [Range(0, 9999999999999)]
        public decimal? QoOrgQty { get; set;  }
        [Column("qo_inv_rate")]
        [Range(0,99999999.999999999)]
        public decimal? QoInvRate { get; set;  }
        [Column("qo_inv_qty")]
        [Range(0, 9999999999999)]
        public decimal? QoInvQty { get; set;  }
        [Column("qo_msp")]
        [Range(0, 99999999.999999999)]
        public decimal? QoMsp { get; set;  }
        /// <summary>
        /// StringLength caps each string, so a 16-character product code fails against the limit of
        /// 15.
        /// </summary>
        [Required]
        [Column("qo_pcode")]
        [StringLength(15)]
        public string QoPcode { get; set; } 
        [Column("qo_item_nm")]
        [StringLength(50)]
        public string QoItemNm { get; set; }
        [Column("qo_item_dsc")]
        [StringLength(50)]
        public string QoItemDsc { get; set; }
        [Column("qo_unit_pkg")]
        [StringLength(30)]
        public string QoUnitPkg { get; set;  }
        /// <summary>
        /// With default Required settings a null, empty or whitespace value fails, so these flags
        /// must be exactly one non-blank character.
        /// </summary>
        [Required]
        [Column("qo_tax_fl")]
        [StringLength(1)]
        public string QoTaxFl { get; set;  }
        [Column("qo_pkg_dsc")]
        [StringLength(30)]
        public string QoPkgDsc { get; set; }
        [Required]
        [Column("qo_sp_fl")]
        [StringLength(1)]
        public string QoSpFl { get; set;  }
        [Column("qo_item_type")]
        [StringLength(1)]
        public string QoItemType { get; set; } 
        [Column("qo_item_no")]
        [StringLength(15)]
        public string QoItemNo { get; set; } 
        [Required]
        [Column("qo_retail_type")]
        [StringLength(1)]
        public string QoRetailType { get; set;  }
        [Column("qo_item_memo")]
        [StringLength(50)]
        public string QoItemMemo { get; set; }
    }
}
