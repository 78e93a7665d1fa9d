/*
 * Exception for web API failures. Both constructors pass only the message text to the base
 * Exception.
 */
using System;

namespace EvmeTor.DataService.vposDataUploadService.Exceptions
{
    public class WebApiException : Exception
    {
        public WebApiException(string message) : base(message) { }

        public WebApiException(int statusCode, string message) : base(message)
        {
        }
    }
}
