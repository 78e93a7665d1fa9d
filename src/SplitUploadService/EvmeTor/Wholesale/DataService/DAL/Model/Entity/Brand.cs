/*
 * Maps a row of DBA.t_brand_lst, where SQLUtil's builders take column names from the Column
 * attributes and match rows on the single key bnd_id.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvmeTor.Wholesale.DataService.DAL.Model.Entity
{
    [Table("t_brand_lst", Schema = "DBA")]
    public class Brand
    {
        [Key]
        [Column("bnd_id")]
        public int BndId {  get; set; }
        [Column("bnd_name")]
        public string BndName { get; set; }
        [Column("bnd_dsc")]
        public string BndDsc { get; set; }
        [Column("bnd_origin")]
        public int? BndOrigin { get; set; }
        [Column("bnd_code")]
        public string BndCode { get; set; }

        public override string ToString()
        {
            // A null description, origin or code prints "N/A", but a null name prints empty
            // because BndName has no fallback.
            return $"Brand ID: {BndId}, Name: {BndName}, Description: {BndDsc?? "N/A"}, " +
                   $"Origin: {BndOrigin?.ToString() ?? "N/A"}, Code: {BndCode ?? "N/A"}";
        }
    }
}
