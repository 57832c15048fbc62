using System;

namespace nmeagen
{
    /// <summary>
    /// Great-circle geodesy on the mean Earth radius, with distances in metres and headings in
    /// degrees clockwise from north.
    /// </summary>
    public static class Coordinate
    {
        private const double EarthRadius = 6371008.8;

        /// <summary>
        /// Converts decimal degrees to the NMEA degrees-and-minutes form, so 37.5 gives 3730.0 and
        /// -33.25 gives -3315.0.
        /// </summary>
        public static GPSCoord WGS84toGPS(WGS84Coord p)
        {
            return new GPSCoord { Latitude = ToDegreeMinute(p.Latitude), Longitude = ToDegreeMinute(p.Longitude) };
        }

        private static double ToDegreeMinute(double value)
        {
            double abs = Math.Abs(value);
            double degree = Math.Floor(abs);
            return Math.Sign(value) * (degree * 100.0 + (abs - degree) * 60.0);
        }

        public static double distance(WGS84Coord a, WGS84Coord b)
        {
            double dLat = Rad(b.Latitude - a.Latitude);
            double dLon = Rad(b.Longitude - a.Longitude);
            double h = Math.Pow(Math.Sin(dLat / 2), 2)
                     + Math.Cos(Rad(a.Latitude)) * Math.Cos(Rad(b.Latitude)) * Math.Pow(Math.Sin(dLon / 2), 2);
            return 2 * EarthRadius * Math.Asin(Math.Min(1.0, Math.Sqrt(h)));
        }

        /// <summary>
        /// Initial bearing from a to b in [0, 360).
        /// </summary>
        public static double GetDegree(WGS84Coord a, WGS84Coord b)
        {
            double lat1 = Rad(a.Latitude), lat2 = Rad(b.Latitude), dLon = Rad(b.Longitude - a.Longitude);
            double y = Math.Sin(dLon) * Math.Cos(lat2);
            double x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLon);
            return (Deg(Math.Atan2(y, x)) + 360.0) % 360.0;
        }

        /// <summary>
        /// The point reached from p after that many metres on that heading.
        /// </summary>
        public static WGS84Coord GetCoordinates(WGS84Coord p, double metres, double degree)
        {
            double d = metres / EarthRadius, heading = Rad(degree), lat1 = Rad(p.Latitude);
            double lat2 = Math.Asin(Math.Sin(lat1) * Math.Cos(d) + Math.Cos(lat1) * Math.Sin(d) * Math.Cos(heading));
            double dLon = Math.Atan2(Math.Sin(heading) * Math.Sin(d) * Math.Cos(lat1), Math.Cos(d) - Math.Sin(lat1) * Math.Sin(lat2));
            return new WGS84Coord(Deg(lat2), (p.Longitude + Deg(dLon) + 540.0) % 360.0 - 180.0);
        }

        /// <summary>
        /// Returns 1 when target lies ahead of p for that heading (or abeam), -1 when it lies behind.
        /// </summary>
        public static int IsFrontRear(WGS84Coord p, WGS84Coord target, double degree)
        {
            return Math.Cos(Rad(GetDegree(p, target) - degree)) >= 0 ? 1 : -1;
        }

        private static double Rad(double degree) => degree * Math.PI / 180.0;

        private static double Deg(double radian) => radian * 180.0 / Math.PI;
    }
}
