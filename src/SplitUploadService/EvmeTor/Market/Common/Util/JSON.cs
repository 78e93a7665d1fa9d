/*
 * JSON helpers built on Newtonsoft.Json: serialize, deserialize, check validity, gather every
 * value of a property name at any depth, and derive a task id from the MD5 of the JSON text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace EvmeTor.Market.Common.Util
{
    public static class JSON
    {
        public static string ToJSONString(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static T ParseObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static bool IsValidJson(string json)
        {
            // Null, empty or whitespace-only text is rejected without parsing.
            if (string.IsNullOrWhiteSpace(json)) return false;
            try
            {
                JToken.Parse(json);
                return true;
            }
            catch (JsonReaderException)
            {
                return false;
            }
        }

        /// <summary>
        /// json 中所有名为 key 的属性的值 (任意层级)
        /// </summary>
        public static List<string> GetAllJsonValues(string json, string key)
        {
            // "$.." is JSONPath recursive descent, so for key "id" the text {"a":{"id":1},"id":2}
            // yields both "1" and "2". Object values come back as their JSON text.
            return JToken.Parse(json).SelectTokens("$.." + key).Select(it => it.ToString()).ToList();
        }

        /// <summary>
        /// 相同内容得到相同的任务ID
        /// </summary>
        public static string CreateConsistentTaskId(string json)
        {
            // The hash covers the exact text, so equal data with different whitespace or property
            // order gets a different id.
            return EncryptUtils.MD5Encrypt(json);
        }
    }
}
