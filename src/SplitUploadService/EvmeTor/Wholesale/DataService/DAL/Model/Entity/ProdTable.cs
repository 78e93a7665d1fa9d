/*
 * Maps one product row of DBA.prodtable, keyed by p_code, with its names, barcode, brand, cost,
 * three price tiers and a second B set, packaging, tax and status fields. Column attributes link
 * each property to its database column, so property names differ from column names, and several
 * properties use lowercase names as they stand. DefaultValue attributes only describe a default
 * and do not assign it, so a new ProdTable holds null or 0 until code or the database supplies a
 * value.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvmeTor.Wholesale.DataService.DAL.Model.Entity
{
    [Table("prodtable", Schema = "DBA")]
    public class ProdTable
    {
        [Key]
        [Column("p_code")]
        public string ProductCode { get; set; }
        [Column("barcode")]
        public string barcode { get; set; }
        [Column("item_no")]
        public string itemNumber { get; set; }
        [Column("proname")]
        public string itemName { get; set; }
        [Column("cpronam")]
        public string itemDesc { get; set; }
        [Column("item_brand")]
        public Nullable<int> itemBrand { get; set; }
        [Column("item_fob")]
        public string fob { get; set; }
        [Column("item_cost")]
        public Nullable<decimal> cost { get; set; }
        /// <summary>
        /// Non-nullable decimals such as gw and the prices start at 0 on a new instance, and these
        /// properties cannot hold a database NULL.
        /// </summary>
        [Column("pk_wt")]
        public decimal gw { get; set; }
        [Column("p1")]
        public decimal priceA { get; set; }
        [Column("p2")]
        public decimal priceB { get; set; }
        [Column("p3")]
        public decimal priceC { get; set; }
        [Column("vdr_p_code")]
        public string VendorNumber { get; set; }
        [Column("p1_b")]
        public decimal Price1B { get; set; }
        [Column("p2_b")]
        public decimal Price2B { get; set; }
        [Column("p3_b")]
        public decimal Price3B { get; set; }
        [Column("pkg_display")]
        public string PackageDisplay { get; set; }
        [Column("pkg_dsc")]
        public string PkgDsc { get; set; }
        [Column("item_pk_ct")]
        public Nullable<int> ItemPkCt { get; set; }
        [Column("item_dsc")]
        public string ItemPkgDsc { get; set; }
        [Column("def_loc")]
        public int DefLoc { get; set; }
        /// <summary>
        /// PkgCt is nullable, so despite DefaultValue(1) a new object has PkgCt equal to null, not
        /// 1.
        /// </summary>
        [Column("pkg_ct")]
        [DefaultValue(1)]
        public Nullable<int> PkgCt { get; set; }
        [Column("pkg_3_dim")]
        [DefaultValue(1)]
        public Nullable<int> Pkg3Dim { get; set; }
        [Column("sale_tax")]
        [DefaultValue("N")]
        public string SaleTax { get; set; }
        [Column("amt_type")]
        [DefaultValue("S")]
        public string AmtType { get; set; }
        [Column("base_ct")]
        [DefaultValue(1d)]
        public Nullable<decimal> BaseCt { get; set; }
        [Column("active_fl")]
        [DefaultValue("Y")]
        public string ActiveFlag { get; set; }
        [Column("item_type")]
        [DefaultValue("I")]
        public string ItemType { get; set; }
        [Column("min_price")]
        [DefaultValue(0d)]
        public decimal MinPrice { get; set; }
        [Column("smart_link")]
        public string SmartLink { get; set; }
        /// <summary>
        /// Nullable, so a product may have no category number.
        /// </summary>
        [Column("cat_no")]
        public int? CategoryNo { get; set; }
    }
}
