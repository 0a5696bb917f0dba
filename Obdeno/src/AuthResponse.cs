/*
 * Holds a status, a list of messages and a single string result.
 */
using System.Collections.Generic;

namespace Obdeno
{
    class AuthResponse
    {
        public string Status { get; set; }
        public IEnumerable<string> Messages { get; set; }
        public string Result { get; set; }
    }
}
