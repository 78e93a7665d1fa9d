/*
 * Wraps one HttpClient bound to a base address and sets a JSON Accept header for every request.
 * The Get and Post methods build an absolute URL from the base address and the endpoint, then send
 * the request. ConveretToCommResultAsync turns a failed status, or an envelope whose Code is not
 * the OK code, into a thrown WebApiException. Transport and JSON failures are rethrown as
 * WebApiException through ReportError. PutAsync and DeleteAsync return the response as received,
 * and GetStringAsync and PostStringAsync return the body text without checking the status.
 */
using EvmeTor.Market.Common.Util;
using EvmeTor.Market.Core;
using EvmeTor.DataService.vposDataUploadService.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace EvmeTor.DataService.vposDataUploadService.Util
{

    public class HttpClientWrapper
    {
        private readonly HttpClient _client;

        /// <summary>
        /// baseUrl must be an absolute URI, or the Uri constructor throws.
        /// </summary>
        public HttpClientWrapper(string baseUrl)
        {
            _client = new HttpClient
            {
                BaseAddress = new Uri(baseUrl)
            };
            _client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json")); // Important
        }

        /// <summary>
        /// A null response gives null. A failed HTTP status goes to HandleHttpError, which throws.
        /// Otherwise the body is deserialized, and if the envelope's Code differs from the value
        /// GetCode yields for OK, ReportError throws with the envelope's Msg. A body that
        /// deserializes to null is returned as null without the code check.
        /// </summary>
        private async Task<CommResult<T>> ConveretToCommResultAsync<T>(HttpResponseMessage response)
        {
            if (response == null)
                return null;

            if (!response.IsSuccessStatusCode)
            {
                HandleHttpError(response.StatusCode);
                return null;
            }

            var content = await response.Content.ReadAsStringAsync();
            var apiResp = ParserResponseContent<CommResult<T>>(content);
            if (apiResp is not null && apiResp.Code != HttpStatusCode.OK.GetCode())
            {
                ReportError(apiResp.Msg);
                return null;
            }

            return apiResp;
        }

        public async Task<CommResult<JObject>> GetAsync(string endpoint)
        {

            // The endpoint is appended as plain text, so one side must supply the separator: a
            // base path ending in "/api/" plus "items" gives ".../api/items", while a base path
            // ending in "/api" gives ".../apiitems".
            string url = _client.BaseAddress.AbsoluteUri + endpoint;

            HttpResponseMessage response = null;

            try
            {
                response = await _client.GetAsync(url);
            }
            catch (Exception ex)
            {
                // ReportError throws, so a transport failure or timeout reaches the caller as a
                // WebApiException carrying the original message.
                ReportError(ex.Message);
            }

            return await ConveretToCommResultAsync<JObject>(response);
        }

        /// <summary>
        /// Same flow as the JObject overload, with the envelope's payload deserialized as T.
        /// </summary>
        public async Task<CommResult<T>> GetAsync<T>(string endpoint)
        {
            string url = _client.BaseAddress.AbsoluteUri + endpoint;

            HttpResponseMessage response = null;

            try
            {
                response = await _client.GetAsync(url);
            }
            catch (Exception ex)
            {
                ReportError(ex.Message);
            }

            return await ConveretToCommResultAsync<T>(response);
        }

        /// <summary>
        /// The caller supplies the content and its media type; the result passes the same status
        /// and envelope-code checks as GetAsync.
        /// </summary>
        public async Task<CommResult<T>> PostAsync<T>(string endpoint, HttpContent httpContent)
        {
            string url = _client.BaseAddress.AbsoluteUri + endpoint;

            HttpResponseMessage response = null;
            try
            {
                response = await _client.PostAsync(url, httpContent);
            }
            catch (Exception ex)
            {
                ReportError(ex.Message);
            }

            return await ConveretToCommResultAsync<T>(response);
        }

        /// <summary>
        /// The endpoint is passed as a relative URI that HttpClient resolves against BaseAddress,
        /// and the response is returned without status checks or error conversion.
        /// </summary>
        public async Task<HttpResponseMessage> PutAsync(string endpoint, HttpContent content)
        {
            return await _client.PutAsync(endpoint, content);
        }

        /// <summary>
        /// Same relative resolution and unchecked response as PutAsync.
        /// </summary>
        public async Task<HttpResponseMessage> DeleteAsync(string endpoint)
        {
            return await _client.DeleteAsync(endpoint);
        }

        /// <summary>
        /// The header joins the client's defaults, so it is sent with every later request made
        /// through this instance.
        /// </summary>
        public void AddDefaultHeader(string name, string value)
        {
            _client.DefaultRequestHeaders.Add(name, value);
        }

        /// <summary>
        /// Sends the dictionary as a form-urlencoded body and returns the parsed JSON object; HTTP
        /// errors throw through HandleHttpError, but no CommResult code is checked.
        /// </summary>
        public async Task<JObject> PostAsync(string endpoint, Dictionary<string, string> formData)
        {
            HttpContent httpContent = new FormUrlEncodedContent(formData);
            string url = _client.BaseAddress.AbsoluteUri + endpoint;
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = httpContent
            };

            HttpResponseMessage response = null;
            try
            {
                response = await _client.SendAsync(request);
            }
            catch (Exception ex)
            {
                ReportError(ex.Message);
            }

            if (response == null)
                return null;
            if (!response.IsSuccessStatusCode)
            {
                HandleHttpError(response.StatusCode);
                return null;
            }

            var content = await response.Content.ReadAsStringAsync();
            return ParserResponseContent<JObject>(content);
        }

        /// <summary>
        /// Json.NET failures become a WebApiException through ReportError; a body that parses to
        /// JSON null yields null.
        /// </summary>
        private T ParserResponseContent<T>(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception e)
            {
                ReportError(e.Message);
            }

            return default;
        }

        /// <summary>
        /// Always throws, so code after a call to it inside a catch block does not run.
        /// </summary>
        private void ReportError(string message)
        {
            throw new WebApiException(message);
        }

        // 分辨 Http client 狀態來報告錯誤
        private void HandleHttpError(HttpStatusCode statusCode)
        {
            // Maps the status to a fixed message and throws WebApiException with the numeric
            // status; for example, 404 gives code 404 with the not-found text, and a status with
            // no case, such as 429, gets the generic message.
            string friendlyMessage = "Unknown error.";
            // Handle specific HTTP status codes here
            switch (statusCode)
            {
                case HttpStatusCode.BadRequest:
                    friendlyMessage = "The request was invalid or cannot be otherwise served.";
                    break;
                case HttpStatusCode.Unauthorized:
                    friendlyMessage = "Access is denied due to invalid credentials.";
                    break;
                case HttpStatusCode.Forbidden:
                    friendlyMessage = "The request was valid, but the server is refusing action.";
                    break;
                case HttpStatusCode.NotFound:
                    friendlyMessage = "The requested resource could not be found.";
                    break;
                case HttpStatusCode.InternalServerError:
                    friendlyMessage = "The server encountered an error and could not complete your request.";
                    break;
                case HttpStatusCode.BadGateway:
                    friendlyMessage = "The server was acting as a gateway or proxy and received an invalid response.";
                    break;
                case HttpStatusCode.ServiceUnavailable:
                    friendlyMessage = "The server is currently unavailable (overloaded or down).";
                    break;
                default:
                    friendlyMessage = "An unexpected error occurred.";
                    break;
            }
            throw new WebApiException((int)statusCode, friendlyMessage);
        }

        /// <summary>
        /// Returns the body whatever the status code, so error content comes back as an ordinary
        /// string; only exceptions raised while sending or reading are converted by ReportError.
        /// </summary>
        public async Task<string> GetStringAsync(string endpoint)
        {
            string url = _client.BaseAddress.AbsoluteUri + endpoint;
            try
            {
                var response = await _client.GetAsync(url);
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                ReportError(ex.Message);
            }

            return null;
        }

        public async Task<string> PostStringAsync(string endpoint, string json)
        {
            var url = _client.BaseAddress.AbsoluteUri + endpoint;
            // The string is sent as UTF-8 JSON, and the body is returned without checking the
            // status.
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            try
            {
                var response = await _client.PostAsync(url, content);
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                ReportError(ex.Message);
            }

            return null;
        }
    }

}
