/*
 * Maps a quote header row of DBA.t_quote_lst: customer, bill-to and ship-to details, tax and total
 * amounts, dates, salesperson, location and shipping method. Id is the key and is marked
 * database-generated, meaning the database supplies it on insert. QuoteNumber is separate from Id
 * and is nullable, so a quote can exist without a number.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace EvmeTor.Wholesale.DataService.DAL.Model.Entity
{
    [Table("t_quote_lst", Schema = "DBA")]
    public class Quote
    {
        [Key]
        [Column("qo_id")]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set;  }
        [Column("qo_no")]
        public long? QuoteNumber { get; set;  }
        /// <summary>
        /// QuoteDate, TaxRate, TaxAmount and Total are non-nullable and read DateTime.MinValue or 0
        /// on a new object, while the other dates are nullable.
        /// </summary>
        [Column("qo_date")]
        public DateTime QuoteDate { get; set;  }
        [Column("qo_cust_no")]
        public string CustomerNumber { get; set; }
        [Column("qo_cleared_fl")]
        public string ClearedFlag { get; set; }
        [Column("qo_expire_date")]
        public DateTime? ExpireDate { get; set;  }
        [Column("qo_ref")]
        public string ReferenceNumber { get; set; }
        /// <summary>
        /// These amounts carry no Range, so unlike the QuoteDetail amounts they are not bounded by
        /// validation.
        /// </summary>
        [Column("qo_tax_rate")]
        public decimal TaxRate { get; set;  }
        [Column("qo_tax_amt")]
        public decimal TaxAmount { get; set;  }
        [Column("qo_total")]
        public decimal Total { get; set;  }
        [Column("qo_memo")]
        public string Memo { get; set; } 
        /// <summary>
        /// SalesNumber, Location and ShipVia are nullable ints, and ShipVia holds a number rather
        /// than a ShipVia entity.
        /// </summary>
        [Column("qo_sales_no")]
        public int? SalesNumber { get; set;  }
        [Column("qo_cmr_nm")]
        public string CustomerName { get; set; }
        [Column("qo_cmr_cnm")]
        public string CustomerCompanyName { get; set; }
        [Column("qo_cmr_addr")]
        public string CustomerAddress { get; set; } 
        [Column("qo_cmr_city")]
        public string CustomerCity { get; set; }
        [Column("qo_cmr_st")]
        public string CustomerState { get; set; }
        [Column("qo_cmr_zip")]
        public string CustomerZip { get; set; }
        [Column("qo_loc")]
        public int? Location { get; set;  }
        [Column("qo_map_loc")]
        public string MapLocation { get; set; }
        [Column("updt_time")]
        public DateTime? UpdateTime { get; set;  }
        [Column("qo_delvy_date")]
        public DateTime? DeliveryDate { get; set;  }
        [Column("qo_shp_nm")]
        public string ShipName { get; set; }
        [Column("qo_shp_cnm")]
        public string ShipCompanyName { get; set; }
        [Column("qo_shp_addr")]
        public string ShipAddress { get; set; } 
        [Column("qo_shp_city")]
        public string ShipCity { get; set; } 
        [Column("qo_shp_st")]
        public string ShipState { get; set; }
        [Column("qo_shp_zip")]
        public string ShipZip { get; set; }
        [Column("qo_ship_via")]
        public int? ShipVia { get; set;  }
        /// <summary>
        /// Kept apart from UpdateTime, which maps updt_time; both are nullable.
        /// </summary>
        [Column("upld_time")]
        public DateTime? UploadTime { get; set;  }
    }
}
