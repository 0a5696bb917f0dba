/*
 * Holds a latitude and longitude pair as plain settable values.
 */
namespace Obdeno
{
    public class Location
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}
