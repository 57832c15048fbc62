namespace nmeagen
{
    /// <summary>
    /// A point in decimal degrees, north and east positive.
    /// </summary>
    public class WGS84Coord
    {
        public double Latitude { get; }
        public double Longitude { get; }

        public WGS84Coord(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }
    }
}
