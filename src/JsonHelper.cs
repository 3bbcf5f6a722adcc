/*
 * Extension method that turns a JSON string into a typed dictionary by handing it to
 * Newtonsoft.Json's JsonConvert.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace QuaviNia.XTime.Helper
{
    /// <summary>
    /// Json辅助工具类
    /// </summary>
    public static class JsonHelper
    {
        /// <summary>
        /// 将Json字符串反序列化为字典
        /// </summary>
        /// <param name="json">Json字符串</param>
        /// <returns></returns>
        public static Dictionary<TKey, TValue> DeserializeStringToDictionary<TKey, TValue>(this string json)
        {
            // Keys and values are converted to TKey and TValue by the serializer, and malformed
            // JSON throws from JsonConvert.
            return JsonConvert.DeserializeObject<Dictionary<TKey, TValue>>(json);
        }
    }
}
