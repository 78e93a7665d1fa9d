/*
 * Attaches a message text to an enum field; AttributeUsage allows fields only, and the constructor
 * fixes the text.
 */
using System;

namespace EvmeTor.Security.Common
{
    /// <summary>
    /// ResultCode 的提示信息.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ResultMessageAttribute : Attribute
    {
        public string Description { get; }

        public ResultMessageAttribute(string description)
        {
            Description = description;
        }
    }
}
