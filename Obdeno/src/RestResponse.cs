/*
 * Pairs the HTTP response with its deserialized body and, when sending or deserializing failed,
 * the exception RestClient caught. ResponseHandlerBase rethrows that exception before anything
 * reads Content.
 */
namespace Obdeno
{
    using System;
    using System.Net.Http;

    public class RestResponse<T>
        where T : class
    {
        public RestResponse(HttpResponseMessage httpResponseMessage, T content)
        {
            this.HttpResponseMessage = httpResponseMessage;
            this.Content = content;
        }

        public RestResponse(HttpResponseMessage httpResponseMessage, T content, Exception serializationException)
            : this(httpResponseMessage, content)
        {
            // RestClient stores any caught send or deserialization failure here, not only
            // serialization errors.
            this.Exception = serializationException;
        }

        public HttpResponseMessage HttpResponseMessage { get; private set; }

        public Exception Exception { get; private set; }

        public T Content { get; private set; }
    }
}
