// Stand-in for Proyecto26.RequestException (RestClient for Unity package): the rejection of a failed request.
using System;

namespace Proyecto26
{
    /// <summary>
    /// An HTTP error (status >= 400; Message like "HTTP/1.1 404 Not Found") or a network failure
    /// (StatusCode 0; Message is the failure's message).
    /// </summary>
    public class RequestException : Exception
    {
        public RequestException(string message, bool isHttpError, bool isNetworkError, long statusCode, string response)
            : base(message)
        {
            IsHttpError = isHttpError;
            IsNetworkError = isNetworkError;
            StatusCode = statusCode;
            Response = response;
        }

        public bool IsHttpError { get; }

        public bool IsNetworkError { get; }

        public long StatusCode { get; }

        /// <summary>The reply body as text (empty on a network failure).</summary>
        public string Response { get; }
    }
}
