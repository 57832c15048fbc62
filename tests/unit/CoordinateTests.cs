/*
 * Checks the Coordinate helpers against hand-worked values: the NMEA degrees-and-minutes form, the
 * great-circle distance, the bearing in each quadrant, a destination point read back through
 * distance and bearing, and the ahead-or-behind test.
 */
using nmeagen;
using Xunit;

namespace NMEAGEN.Tests
{
    public class CoordinateTests
    {
        private static readonly WGS84Coord Seoul = new(37.5, 127.0);

        [Fact]
        public void WGS84toGPS_GivesDegreesAndMinutesWithTheSignKept()
        {
            GPSCoord north = Coordinate.WGS84toGPS(new WGS84Coord(37.5, 127.0));
            Assert.Equal(3730.0, north.Latitude, 6);
            Assert.Equal(12700.0, north.Longitude, 6);

            // For southern and western inputs, 33.25 gives 33*100 + 0.25*60 = 3315 and 70.6 gives
            // 7000 + 36 = 7036, each with the minus sign put back.
            GPSCoord south = Coordinate.WGS84toGPS(new WGS84Coord(-33.25, -70.6));
            Assert.Equal(-3315.0, south.Latitude, 6);
            Assert.Equal(-7036.0, south.Longitude, 6);
        }

        [Fact]
        public void Distance_OfOneDegreeOfLatitude()
        {
            // One degree of arc on the 6371008.8 m radius is about 111195.08 m, and precision 0
            // rounds that to whole metres.
            Assert.Equal(111195.0, Coordinate.distance(new WGS84Coord(0, 0), new WGS84Coord(1, 0)), 0);
        }

        [Fact]
        public void GetDegree_IsClockwiseFromNorthInEveryQuadrant()
        {
            Assert.Equal(0.0, Coordinate.GetDegree(Seoul, new WGS84Coord(37.6, 127.0)), 6);
            Assert.Equal(90.0, Coordinate.GetDegree(new WGS84Coord(0, 0), new WGS84Coord(0, 1)), 6);
            Assert.Equal(180.0, Coordinate.GetDegree(Seoul, new WGS84Coord(37.4, 127.0)), 6);
            Assert.Equal(270.0, Coordinate.GetDegree(new WGS84Coord(0, 0), new WGS84Coord(0, -1)), 6);
        }

        [Fact]
        public void GetCoordinates_ReadsBackThroughDistanceAndGetDegree()
        {
            // A heading of 225 points southwest, so latitude and longitude must both fall, and the
            // next two asserts turn the step back into its distance and heading.
            WGS84Coord reached = Coordinate.GetCoordinates(Seoul, 1000.0, 225.0);
            Assert.True(reached.Latitude < Seoul.Latitude && reached.Longitude < Seoul.Longitude);
            Assert.Equal(1000.0, Coordinate.distance(Seoul, reached), 6);
            Assert.Equal(225.0, Coordinate.GetDegree(Seoul, reached), 3);
        }

        [Fact]
        public void IsFrontRear_TellsAheadFromBehind()
        {
            WGS84Coord east = new(37.5, 127.01);
            // The point due east has a bearing near 90, so heading 80 leaves cos(10°) > 0 and
            // gives 1, while heading 260 leaves cos(-170°) < 0 and gives -1.
            Assert.Equal(1, Coordinate.IsFrontRear(Seoul, east, 80.0));
            Assert.Equal(-1, Coordinate.IsFrontRear(Seoul, east, 260.0));
        }
    }
}
