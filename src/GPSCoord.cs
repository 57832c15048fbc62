namespace nmeagen
{
    /// <summary>
    /// A point in the NMEA form: degrees and minutes, ddmm.mmmmm for latitude and dddmm.mmmmm for
    /// longitude, with the sign of the decimal degrees kept.
    /// </summary>
    public class GPSCoord
    {
        public double Latitude { get; init; }
        public double Longitude { get; init; }
    }
}
