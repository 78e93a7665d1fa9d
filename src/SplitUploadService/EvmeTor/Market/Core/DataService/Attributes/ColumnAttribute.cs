/*
 * Marks a property with the column names it corresponds to, one or more per property.
 */
using System;

namespace EvmeTor.Market.Core.DataService.Attributes
{
    /// <summary>
    /// 属性对应的列名(可对应多列)
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ColumnAttribute : Attribute
    {
        public string[] ColumnNames { get; }

        public ColumnAttribute(params string[] columnNames)
        {
            ColumnNames = columnNames;
        }
    }
}
