/*
 * Small synchronous helpers over HttpWebRequest for GET and JSON POST calls. Each request asks for
 * JSON and takes optional extra headers. Response bodies are read fully as UTF-8 text, and the
 * response is disposed.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace EvmeTor.Market.Common.Util
{
    public static class HttpUtil
    {
        private static HttpWebRequest Create(string url, string method, Dictionary<string, string> headers)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Accept = "application/json";
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    // The indexer replaces a header of the same name instead of adding a second
                    // value.
                    request.Headers[header.Key] = header.Value;
                }
            }
            return request;
        }

        private static string Read(WebResponse response)
        {
            // Disposing the response here closes the underlying connection stream once it has been
            // read.
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        public static string Get(string url, Dictionary<string, string> headers = null)
        {
            return Read(Create(url, "GET", headers).GetResponse());
        }

        /// <summary>
        /// POST json; 服务器返回错误状态时同样返回其内容, 没有回应时抛出 WebException.
        /// </summary>
        public static string HttpPostIgnoreException(string url, string postData, Dictionary<string, string> headers = null)
        {
            var request = Create(url, "POST", headers);
            request.ContentType = "application/json";
            // A null body is sent as an empty one.
            var body = Encoding.UTF8.GetBytes(postData ?? string.Empty);
            // The body must be written and its stream closed before GetResponse is called.
            using (var stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            try
            {
                return Read(request.GetResponse());
            }
            catch (WebException ex) when (ex.Response != null)
            {
                return Read(ex.Response);
            }
        }
    }
}
