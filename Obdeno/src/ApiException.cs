/*
 * Exception for failed API calls; both constructors leave Code and ResponseContent unset, so the
 * thrower assigns them.
 */
using System;

namespace Obdeno
{
    public class ApiException : Exception
    {
        public ApiException(string message) : base(message) { }

        public ApiException(string message, Exception inner) : base(message, inner) { }

        public int Code { get; set; }

        public string ResponseContent { get; set; }
    }
}
