/*
 * Holds one column's name, value and key flag for DatabaseExtCtrl's list-based statement builders.
 */
namespace EvmeTor.Market.Database.Ctrl
{
    /// <summary>
    /// datatable的列信息。生成Sql使用
    /// </summary>
    public class SybaseDBField
    {
        public bool IsPrimaryKey { get; set; }
        public string ColumnName { get; set; }
        public object Value { get; set; }
    }
}
