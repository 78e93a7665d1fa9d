/*
 * Marks an entity class with the name of its table.
 */
using System;

namespace EvmeTor.Market.Core.DataService.Attributes
{
    /// <summary>
    /// 实体对应的表名
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute
    {
        public string Name { get; }

        public TableAttribute(string name)
        {
            Name = name;
        }
    }
}
