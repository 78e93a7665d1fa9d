using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvmeTor.Wholesale.DataService.DAL.Model.Entity
{
    /// <summary>
    /// client
    /// Customer address = Bill address
    /// </summary>
    [Table("client", Schema = "DBA")]
    public class Client
    {
        /// <summary>
        /// [char](10)      NOT NULL	Customer ID
        /// </summary>
        [Key]
        [Column("ccode")]
        [Required]
        [StringLength(10, ErrorMessage = "Customer Account # cannot be longer than 10 characters.")]
        public string Ccode { get; set; }
        /// <summary>
        /// [char](1)      NOT NULL	卡片是否有效，Y/N/H：有效/无效/保留
        /// N: No, Invalid
        /// Y: Yes, Valid && Should Used
        /// H: Pend
        /// </summary>
        [Column("cust_active")]
        [Required]
        [StringLength(1)]
        [DefaultValue("Y")]
        public string CustActive { get; set; }
        /// <summary>
        /// [char](1)      NOT NULL	unlimited card flag, Y/N.
        /// </summary>
        [Column("cust_unlimit_fl")]
        [Required]
        [StringLength(1)]
        [DefaultValue("N")]
        public string CustUnlimitFl { get; set; }
        /// <summary>
        /// [varchar](50)      NULL	英文名.
        /// </summary>
        [Column("ename")]
        [StringLength(50)]
        public string Ename { get; set; }
        /// <summary>
        /// [varchar](50)      NULL	中文名.
        /// </summary>
        [Column("cname")]
        [StringLength(50)]
        public string Cname { get; set; }
        /// <summary>
        /// [varchar](50)      NULL	英文地址.
        /// </summary>
        [Column("addr")]
        [StringLength(50)]
        public string Addr { get; set; }
        /// <summary>
        /// [varchar](30)      NULL	所在城市（英文）.
        /// </summary>
        [Column("city")]
        [StringLength(30)]
        public string City { get; set; }
        /// <summary>
        /// [char](5)      NULL	州.
        /// </summary>
        [Column("stat")]
        [StringLength(5)]
        public string Stat { get; set; }
        /// <summary>
        /// [varchar](10)      NULL	邮编.
        /// </summary>
        [Column("zip")]
        [StringLength(10)]
        public string Zip { get; set; }
        /// <summary>
        /// [varchar](15)      NULL	电话.
        /// </summary>
        [Column("tele")]
        [StringLength(15)]
        public string Tele { get; set; }
        /// <summary>
        /// [char](1)      NULL	GC: 租客, OC: 自营, RC:零售客户, W:厂家, WC:线上批发客户
        /// </summary>
        [Column("clt_type")]
        [StringLength(1)]
        [DefaultValue("W")]
        public string CltType { get; set; }
        /// <summary>
        /// [varchar](50)      NULL	账单寄送人名称.
        /// </summary>
        [Column("cust_bill_nm")]
        [StringLength(50)]
        public string CustBillNm { get; set; }
        /// <summary>
        /// [varchar](20)      NULL	联系人名称（英文）.
        /// </summary>
        [Column("cust_cntct")]
        [StringLength(20)]
        public string CustCntct { get; set; }
        /// <summary>
        /// [varchar](20)      NULL	其他联系人名称（英文）.
        /// </summary>
        [Column("cust_alt_cntct")]
        [StringLength(20)]
        public string CustAltCntct { get; set; }
        /// <summary>
        /// [varchar](15)      NULL	其他联系人电话.
        /// </summary>
        [Column("cust_alt_phn")]
        [StringLength(15)]
        public string CustAltPhn { get; set; }
        /// <summary>
        /// [varchar](15)      NULL	传真号.
        /// </summary>
        [Column("cust_fax")]
        [StringLength(15)]
        public string CustFax { get; set; }
        /// <summary>
        /// [int]      NULL	账单寄送周期.
        /// </summary>
        [Column("cust_term")]
        public int? CustTerm { get; set; }
        /// <summary>
        /// [numeric](12, 2)      NULL	信用额度.
        /// </summary>
        [Column("cust_credit_limit", TypeName = "numeric(12,2)")]
        public decimal? CustCreditLimit { get; set; }
        /// <summary>
        /// [char](1)      NULL	是否应税, Y/N.
        /// </summary>
        [Column("cust_taxable")]
        [StringLength(1)]
        [DefaultValue("N")]
        public string CustTaxable { get; set; }
        /// <summary>
        /// [varchar](50)      NULL	邮箱.
        /// </summary>
        [Column("cust_email")]
        [StringLength(50)]
        public string CustEmail { get; set; }
        /// <summary>
        /// [varchar](15)      NULL	转售许可编号.
        /// </summary>
        [Column("cust_resale_no")]
        [StringLength(15)]
        public string CustResaleNo { get; set; }
        /// <summary>
        /// [varchar](50)      NULL	收货人名称.
        /// </summary>
        [Column("cust_shp_nm")]
        [StringLength(50)]
        public string CustShpNm { get; set; }
        /// <summary>
        /// [varchar](50)      NULL	送货地址.
        /// </summary>
        [Column("cust_shp_addr")]
        [StringLength(50)]
        public string CustShpAddr { get; set; }
        /// <summary>
        /// [varchar](30)      NULL	送货城市.
        /// </summary>
        [Column("cust_shp_city")]
        [StringLength(30)]
        public string CustShpCity { get; set; }
        /// <summary>
        /// [varchar](2)      NULL	送货州.
        /// </summary>
        [Column("cust_shp_state")]
        [StringLength(2)]
        public string CustShpState { get; set; }
        /// <summary>
        /// [varchar](10)      NULL	送货邮编.
        /// </summary>
        [Column("cust_shp_zip")]
        [StringLength(10)]
        public string CustShpZip { get; set; }
        /// <summary>
        /// [numeric](6, 0)      NULL	关联销售员编号.
        /// </summary>
        [Column("cust_sales_no")]
        public int? CustSalesNo { get; set; }
        /// <summary>
        /// [varchar](50)      NULL	账单寄送人名称（中文）.
        /// </summary>
        [Column("bill_cnm")]
        [StringLength(50)]
        public string BillCnm { get; set; }
        /// <summary>
        /// [varchar](50)      NULL	收货人名称（中文）.
        /// </summary>
        [Column("shp_cnm")]
        [StringLength(50)]
        public string ShpCnm { get; set; }
        /// <summary>
        /// [varchar](40)      NULL	国家名称（英文）.
        /// </summary>
        [Column("ctry_nm")]
        [StringLength(40)]
        public string CtryNm { get; set; }
        /// <summary>
        /// [varchar](40)      NULL	送货国家（英文）.
        /// </summary>
        [Column("cust_shp_ctry")]
        [StringLength(40)]
        public string CustShpCtry { get; set; }
        /// <summary>
        /// [char](1)      NULL	是否暂停交易, Y/N.
        /// </summary>
        [Column("cust_hold")]
        [StringLength(1)]
        [DefaultValue("N")]
        public string CustHold { get; set; }
        /// <summary>
        /// [datetime]      NULL	8.0集团数据迁移备用字段，业务同事勿动.
        /// </summary>
        [Column("cust_extra_date")]
        public DateTime? CustExtraDate { get; set; }
        /// <summary>
        /// [char](10)      NULL	8.0集团数据迁移备用字段，业务同事勿动.
        /// </summary>
        [Column("cust_extra_1")]
        [StringLength(10)]
        public string CustExtra1 { get; set; }
        /// <summary>
        /// [char](15)      NULL	8.0集团数据迁移备用字段，业务同事勿动.
        /// </summary>
        [Column("cust_extra_2")]
        [StringLength(15)]
        public string CustExtra2 { get; set; }
        /// <summary>
        /// [numeric](5, 0)      NULL	运输商ID.
        /// </summary>
        [Column("ship_via")]
        public int? ShipVia { get; set; }
        /// <summary>
        /// [numeric](8, 0)      NULL	最大逾期天数.
        /// </summary>
        [Column("max_overdue_dt")]
        public int? MaxOverdueDt { get; set; }
        /// <summary>
        /// [numeric](14, 2)      NULL	最大逾期金额.
        /// </summary>
        [Column("max_overdue_amt", TypeName = "numeric(14,2)")]
        public decimal? MaxOverdueAmt { get; set; }
        /// <summary>
        /// [varchar](255)      NULL	备注.
        /// </summary>
        [Column("cust_memo")]
        [StringLength(255)]
        public string CustMemo { get; set; }
        /// <summary>
        /// [numeric](4, 0)      NULL	关联巨鹿编码计划ID.
        /// </summary>
        [Column("price_grp_id")]
        public int? PriceGrpId { get; set; }
        /// <summary>
        /// [varchar](15)      NULL	关联的联邦税号.
        /// </summary>
        [Column("cust_fed_no")]
        [StringLength(15)]
        public string CustFedNo { get; set; }
        /// <summary>
        /// [varchar](2)      NULL	关联的联邦税号所属州.
        /// </summary>
        [Column("cust_fed_state")]
        [StringLength(2)]
        public string CustFedState { get; set; }
        /// <summary>
        /// [datetime]      NULL	5.0数据迁移过来的销售许可的失效日，不用了.
        /// </summary>
        [Column("cust_fed_expy")]
        public DateTime? CustFedExpy { get; set; }
        /// <summary>
        /// [varchar](2)      NULL	关联的转售许可编号所属州.
        /// </summary>
        [Column("cust_resale_state")]
        [StringLength(2)]
        public string CustResaleState { get; set; }
        /// <summary>
        /// [datetime]      NULL	5.0数据迁移过来的转售许可证的失效日，不用了.
        /// </summary>
        [Column("cust_resale_expy")]
        public DateTime? CustResaleExpy { get; set; }
        /// <summary>
        /// [varchar](30)      NULL	租赁单号.
        /// </summary>
        [Column("cust_lz_no")]
        [StringLength(30)]
        public string CustLzNo { get; set; }
        /// <summary>
        /// [numeric](8, 0)      NULL	账户状态, 1.2.3：打印标签的时候用的，不知道为啥没用标签.
        /// </summary>
        [Column("status_code", TypeName = "numeric(8,0)")]
        public decimal? StatusCode { get; set; }
        /// <summary>
        /// [numeric](8, 0)      NULL	族裔.
        /// </summary>
        [Column("cmr_race", TypeName = "numeric(8,0)")]
        public decimal? CmrRace { get; set; }
        /// <summary>
        /// [date]      NULL	update before sync.
        /// </summary>
        [Column("updt_time")]
        public DateTime? UpdtTime { get; set; }
        /// <summary>
        /// [varchar](50)      NULL	邮箱2.
        /// </summary>
        [Column("cust_email_2")]
        [StringLength(50)]
        public string CustEmail2 { get; set; }
        /// <summary>
        /// [datetime]      NOT NULL	created time.
        /// </summary>
        [Column("crt_time")]
        public DateTime? CrtTime { get; set; }

    }
}
