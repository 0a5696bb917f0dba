/*
 * Handles an HTTP response or exception, and re-authenticates a header dictionary given a retry
 * count, returning a bool.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Obdeno
{
    public interface IResponseHandler
    {
        Task HandleResponse(HttpResponseMessage responseMessage, Exception exception);
        Task<bool> ReauthHeaders(IDictionary<string, object> headers, int retries);
    }
}
