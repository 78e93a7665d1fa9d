/*
 * Turns an enum value into display text from attributes on the enum field named like the value,
 * falling back to the value's own name.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace EvmeTor.Ming.Core
{
    /// <summary>
    /// 读取枚举值上的说明: Description 为值的描述, Display(Name) 为提示
    /// </summary>
    public static class EnumExtractor
    {
        public static string GetEnumDesc(Enum value)
        {
            return GetField(value)?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
        }

        public static string GetEnumTips(Enum value)
        {
            return GetField(value)?.GetCustomAttribute<DisplayAttribute>()?.Name ?? value.ToString();
        }

        private static FieldInfo GetField(Enum value)
        {
            // Yields null when ToString names no single field, such as a combined flags value like
            // "Read, Write" or an undefined value printed as "7", so the callers fall back.
            return value.GetType().GetField(value.ToString());
        }
    }
}
