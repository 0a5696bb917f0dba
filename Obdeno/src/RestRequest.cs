/*
 * Holds the parts of one HTTP call (method, resource path, headers and body) until RestClient
 * turns them into a request message.
 */
namespace Obdeno
{
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using Newtonsoft.Json;

    public class RestRequest
    {
        public Dictionary<string, object> Headers { get; } = new Dictionary<string, object>();

        public RestRequest(string resource, HttpMethod method)
        {
            this.Resource = resource;
            this.Method = method;
        }

        public HttpMethod Method { get; private set; }

        public string Resource { get; private set; }

        public object Body { get; set; }

        public void AddHeader(string key, object value)
        {
            // Setting a key again replaces its value rather than adding a second header.
            this.Headers[key] = value;
        }

        public Uri GetResourceUri(string baseUrl)
        {
            // Plain concatenation, so the base URL must end with a slash: base "a/" and resource
            // "b?x=1" give "a/b?x=1".
            return new Uri(baseUrl + this.Resource);
        }

        public string GetRequestBody()
        {
            if (this.Body == null)
            {
                return string.Empty;
            }

            return JsonConvert.SerializeObject(this.Body);
        }
    }
}
