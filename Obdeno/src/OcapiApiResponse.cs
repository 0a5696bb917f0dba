using System.Collections.Generic;

namespace Obdeno
{
    /// <summary>
    /// Mobile API response envelope: success flag, status messages and the result.
    /// </summary>
    public class OcapiApiResponse<T>
    {
        public bool Success { get; set; }
        public IEnumerable<StatusItemDto> StatusItems { get; set; }
        public T Result { get; set; }

        /// <summary>
        /// A status message of the response.
        /// </summary>
        public class StatusItemDto
        {
            public string Message { get; set; }
        }
    }
}
