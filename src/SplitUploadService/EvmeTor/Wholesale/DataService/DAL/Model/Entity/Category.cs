using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvmeTor.Wholesale.DataService.DAL.Model.Entity
{
    /// <summary>
    /// Category
    /// </summary>
    [Table("t_item_category", Schema = "DBA")]
    public class Category
    {
        /// <summary>
        /// Category No
        /// </summary>
        [Key]
        [Column("cat_no")]
        public int Id { get; set; }
        /// <summary>
        /// Category Name
        /// </summary>
        [Column("cat_name")]
        public string Name { get; set; }
        /// <summary>
        /// Display Its Name
        /// </summary>
        [Column("cat_display")]
        public string Display { get; set; }

        /// <summary>
        /// Has Child? Y/N
        /// </summary>
        [Column("cat_child")]
        [DefaultValue("N")]
        public string IsChind { get; set; }
        /// <summary>
        /// Display Order
        /// </summary>
        [Column("cat_order")]
        [DefaultValue(0)]
        public int Order { get; set; }
        /// <summary>
        /// Category is Parent? Y/N
        /// </summary>
        [Column("cat_parent")]
        [DefaultValue(0)]
        public int IsParent  { get; set; }
        /// <summary>
        /// Self Path from root
        /// </summary>
        [Column("cat_pathkey")]
        public string PathKey { get; set; }

    }
}
