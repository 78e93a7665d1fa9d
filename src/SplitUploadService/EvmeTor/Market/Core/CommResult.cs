using System.Net;

namespace EvmeTor.Market.Core
{
    /// <summary>
    /// 云端接口的统一返回格式 {code, msg, data}.
    /// </summary>
    public class CommResult<T>
    {
        public int Code { get; set; }
        public string Msg { get; set; }
        public T Data { get; set; }
    }

    public static class HttpStatusCodeExtensions
    {
        /// <summary>
        /// CommResult.Code 中使用的数值.
        /// </summary>
        public static int GetCode(this HttpStatusCode statusCode)
        {
            return (int)statusCode;
        }
    }
}
