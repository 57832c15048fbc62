/*
 * Runs the KML reader on small files written to a temporary path, with one SimpleData attribute
 * and one geometry in each Placemark. The root's default KML namespace exercises the reader's
 * local-name matching, and the finally block removes the file even when parsing throws.
 */
using System.IO;
using nmeagen;
using Xunit;

namespace NMEAGEN.Tests
{
    public class KmlTests
    {
        private static string Placemark(string field, string value, string geometry) =>
            $"<Placemark><ExtendedData><SchemaData schemaUrl=\"#map\"><SimpleData name=\"{field}\">{value}</SimpleData></SchemaData></ExtendedData>{geometry}</Placemark>";

        private static MAPCoordinate Read(params string[] placemarks)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\" ?><kml xmlns=\"http://www.opengis.net/kml/2.2\"><Document><Folder>"
                + string.Concat(placemarks) + "</Folder></Document></kml>");
            try { return kml.ReadQGISMAPCoordinates(path); }
            finally { File.Delete(path); }
        }

        [Fact]
        public void ReadQGISMAPCoordinates_ReadsTheReferencePointAndTheLanesInOrder()
        {
            // The first lane uses lon,lat,alt tuples split by a newline and the last uses plain
            // lon,lat pairs split by spaces, and the Point between them must not change the lane
            // order.
            var m = Read(
                Placemark("laneid", "7", "<LineString><coordinates>127.001,37.5,0\n127.002,37.501,0</coordinates></LineString>"),
                Placemark("id", "1001", "<Point><coordinates>127.0,37.49</coordinates></Point>"),
                Placemark("laneid", "3", "<LineString><coordinates>127.003,37.502 127.004,37.503 127.005,37.504</coordinates></LineString>"));

            Assert.Equal("1001", m.id);
            Assert.Equal(37.49, m.refpoint.Latitude);
            Assert.Equal(127.0, m.refpoint.Longitude);
            // Lane ids follow document order, not numeric order.
            Assert.Equal(new[] { "7", "3" }, m.laneid);
            Assert.Equal(2, m.lanecoords[0].Length);
            Assert.Equal(3, m.lanecoords[1].Length);
            Assert.Equal(37.501, m.lanecoords[0][1].Latitude);
            Assert.Equal(127.005, m.lanecoords[1][2].Longitude);
        }

        [Fact]
        public void ReadQGISMAPCoordinates_GivesNoLaneForAFileWithoutLineString()
        {
            // With only a Point in the file, lanecoords is an empty array rather than null.
            var m = Read(Placemark("id", "1001", "<Point><coordinates>127.0,37.49</coordinates></Point>"));
            Assert.Empty(m.lanecoords);
        }
    }
}
