// Part of the Android stand-in's host: tells when the app has HTTP requests in flight, so the screen waits for their answers.
using System.Diagnostics.Metrics;
using System.Threading;

namespace Android
{
    /// <summary>
    /// Follows System.Net.Http's http.client.active_requests counter.
    /// </summary>
    internal static class HttpActivity
    {
        private static long _active;
        private static MeterListener _listener;

        public static bool Busy => Interlocked.Read(ref _active) > 0;

        public static void Start()
        {
            if (_listener != null) return;
            _listener = new MeterListener
            {
                InstrumentPublished = (instrument, listener) =>
                {
                    if (instrument.Meter.Name == "System.Net.Http" && instrument.Name == "http.client.active_requests")
                        listener.EnableMeasurementEvents(instrument);
                }
            };
            _listener.SetMeasurementEventCallback<long>((instrument, value, tags, state) => Interlocked.Add(ref _active, value));
            _listener.Start();
        }
    }
}
