namespace Obdeno
{
    /// <summary>
    /// OCAPI error document: the fault envelope.
    /// </summary>
    public class OcapiErrorResponseDto
    {
        public FaultDto Fault { get; set; }

        /// <summary>
        /// OCAPI fault: exception type name, message and arguments.
        /// </summary>
        public class FaultDto
        {
            public string Type { get; set; }
            public string Message { get; set; }
            public FaultArgumentsDto Arguments { get; set; }
        }

        /// <summary>
        /// Arguments of a fault.
        /// </summary>
        public class FaultArgumentsDto
        {
            public double Quantity { get; set; }
            public string StatusMessage { get; set; }
        }
    }
}
