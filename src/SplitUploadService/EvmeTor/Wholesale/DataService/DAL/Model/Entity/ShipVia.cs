/*
 * Maps DBA.t_ship_via, a shipping method keyed by sh_via_no with its name, description, address,
 * contact, phone and an optional price level id.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace EvmeTor.Wholesale.DataService.DAL.Model.Entity
{
    [Table("t_ship_via", Schema = "DBA")]
    public class ShipVia
    {
        [Key]
        [Column("sh_via_no")]
        public int ShViaNo { get; set; }
        
        /// <summary>
        /// Nullable, so a shipping method may have no price level.
        /// </summary>
        [Column("sh_plvl_id")]
        public int? PriceLevelId { get; set; } 

        [Column("sh_via_name")]
        [StringLength(20)]
        public string ShipViaName { get; set; } 

        [Column("sh_via_desc")]
        [StringLength(35)]
        public string ShipViaDescription { get; set; } 

        [Column("sh_via_addr")]
        [StringLength(50)]
        public string ShipViaAddress { get; set; } 

        [Column("sh_via_city")]
        [StringLength(30)]
        public string ShipViaCity { get; set; } 

        /// <summary>
        /// The state is capped at two characters and the zip at ten, so "CA" passes and "Calif"
        /// fails when validated.
        /// </summary>
        [Column("sh_via_state")]
        [StringLength(2)]
        public string ShipViaState { get; set; } 

        [Column("sh_via_zip")]
        [StringLength(10)]
        public string ShipViaZip { get; set; } 

        [Column("sh_via_cntct")]
        [StringLength(15)]
        public string ShipViaContact { get; set; } 

        [Column("sh_via_phone")]
        [StringLength(15)]
        public string ShipViaPhone { get; set; }
    }
}
