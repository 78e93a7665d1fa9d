/*
 * Reads a named public property by reflection and returns it as T. A null object or blank name
 * throws ArgumentNullException, and an unknown name throws ArgumentException. A null value gives
 * default(T), a value already of type T is returned as is, and any other value goes through
 * Convert.ChangeType.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace EvmeTor.DataService.vposDataUploadService.Util
{
    public class ViewModelHelper
    {
        public static T GetPropertyValue<T>(object viewModel, string propertyName)
        {
            if (viewModel == null || string.IsNullOrWhiteSpace(propertyName))
                throw new ArgumentNullException("viewModel or propertyName cannot be null");

            PropertyInfo property = viewModel.GetType().GetProperty(propertyName);
            if (property == null)
                throw new ArgumentException($"Property '{propertyName}' not found on {viewModel.GetType().Name}");

            object value = property.GetValue(viewModel);

            if (value == null)
                return default(T);

            // 如果值已经是目标类型，直接返回
            if (value is T tValue)
                return tValue;

            // 尝试类型转换（如int到string）
            try
            {
                // For example, an int 42 read as string becomes "42"; only InvalidCastException is
                // rewrapped, so a FormatException, such as "abc" read as int, propagates
                // unchanged.
                return (T)Convert.ChangeType(value, typeof(T));
            }
            catch (InvalidCastException)
            {
                throw new InvalidCastException($"Cannot convert property '{propertyName}' value to type {typeof(T).Name}");
            }
        }
    }
}
