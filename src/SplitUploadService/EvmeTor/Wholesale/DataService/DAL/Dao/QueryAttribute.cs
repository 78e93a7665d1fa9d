/*
 * Declares a method-only attribute, at most one per method, that holds an SQL text in its SQL
 * property.
 */
using System;

namespace EvmeTor.Wholesale.DataService.DAL.Dao
{
    //自定义属性
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class QueryAttribute : Attribute
    {
        public string SQL { get; set; }
    }
}
