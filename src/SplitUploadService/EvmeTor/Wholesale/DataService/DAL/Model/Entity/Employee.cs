using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvmeTor.Wholesale.DataService.DAL.Model.Entity
{
    /// <summary>
    /// Employee
    /// </summary>
    [Table("t_empl_profile", Schema = "DBA")]
    public class Employee
    {
        /// <summary>
        /// Employee No.
        /// </summary>
        [Key]
        [Column("empl_no")]
        public int EmplNo { get; set; }

        /// <summary>
        /// First Name
        /// </summary>
        [Column("empl_first_nm")]
        [Required]
        [StringLength(20)]
        public string EmplFirstNm { get; set; }

        /// <summary>
        /// Last Name
        /// </summary>
        [Column("empl_last_nm")]
        [Required]
        [StringLength(20)]
        public string EmplLastNm { get; set; }

        /// <summary>
        /// SS No.
        /// </summary>
        [Column("empl_ss_no")]
        [StringLength(9)]
        public string EmplSsNo { get; set; }

        /// <summary>
        /// Status: A = Active; I = Inactive
        /// </summary>
        [Column("empl_status")]
        [Required]
        [StringLength(1)]
        public string EmplStatus { get; set; }

        /// <summary>
        /// Address
        /// </summary>
        [Column("empl_address")]
        [StringLength(50)]
        public string EmplAddress { get; set; }

        /// <summary>
        /// City
        /// </summary>
        [Column("empl_city")]
        [StringLength(50)]
        public string EmplCity { get; set; }

        /// <summary>
        /// Zip-Code
        /// </summary>
        [Column("empl_zip")]
        [StringLength(10)]
        public string EmplZip { get; set; }

        /// <summary>
        /// Telephone No.
        /// </summary>
        [Column("empl_phone")]
        [StringLength(10)]
        public string EmplPhone { get; set; }

        /// <summary>
        /// State: South Carolina = SC; North Carolina = NC
        /// </summary>
        [Column("empl_state")]
        [StringLength(2)]
        public string EmplState { get; set; }

        /// <summary>
        /// Sex: Male = M; Female = F
        /// </summary>
        [Column("empl_sex")]
        [StringLength(1)]
        public string EmplSex { get; set; }

        /// <summary>
        /// Salary type: Regular = R; Piecework = P; Sales = S; Full-Time = F
        /// </summary>
        [Column("empl_salary_type")]
        [StringLength(1)]
        public string EmplSalaryType { get; set; }

        /// <summary>
        /// Remark
        /// </summary>
        [Column("empl_remark")]
        [StringLength(50)]
        public string EmplRemark { get; set; }

        /// <summary>
        /// Alternative Phone
        /// </summary>
        [Column("empl_alt_phone")]
        [StringLength(10)]
        public string EmplAltPhone { get; set; }

        /// <summary>
        /// Middle Name
        /// </summary>
        [Column("empl_mi")]
        [StringLength(1)]
        public string EmplMi { get; set; }

        /// <summary>
        /// Brief Name
        /// </summary>
        [Column("empl_brief_nm")]
        [StringLength(20)]
        public string EmplBriefNm { get; set; }

        /// <summary>
        /// Pay ID
        /// </summary>
        [Column("empl_pay_id")]
        [StringLength(15)]
        public string EmplPayId { get; set; }

        /// <summary>
        /// Login ID (for Enterprise Ladder)
        /// </summary>
        [Column("empl_login_id")]
        [StringLength(20)]
        public string EmplLoginId { get; set; }

        /// <summary>
        /// Label = Employee ID
        /// </summary>
        [Column("empl_lbl")]
        [Required]
        [StringLength(10)]
        public string EmplLbl { get; set; }

        /// <summary>
        /// Commission YES/NO flag
        /// </summary>
        [Column("empl_cms_fl")]
        [StringLength(1)]
        public string EmplCmsFl { get; set; }

        /// <summary>
        /// Salary
        /// </summary>
        [Column("empl_salary", TypeName = "numeric(8,2)")]
        public decimal? EmplSalary { get; set; }

        /// <summary>
        /// Commission Rate
        /// </summary>
        [Column("empl_cms_rt", TypeName = "numeric(8,2)")]
        public decimal? EmplCmsRt { get; set; }

        /// <summary>
        /// Department No
        /// </summary>
        [Column("empl_dep_id")]
        public int? EmplDepId { get; set; }

        /// <summary>
        /// Position No
        /// </summary>
        [Column("empl_posit_id")]
        public int? EmplPositId { get; set; }

        /// <summary>
        /// Date when hired
        /// </summary>
        [Column("empl_start_dt")]
        public DateTime? EmplStartDt { get; set; }

        /// <summary>
        /// Date when terminated
        /// </summary>
        [Column("empl_end_dt")]
        public DateTime? EmplEndDt { get; set; }




    }
}
