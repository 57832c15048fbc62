using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using NMEAGEN;

namespace nmeagen
{
    /// <summary>
    /// Reads a MAP from a layer that QGIS exported as KML: each Placemark holds its attributes as
    /// ExtendedData/SchemaData/SimpleData and one geometry. Every LineString is a lane, in document
    /// order, named by its "laneid"; the Point is the reference point, named by its "id".
    /// </summary>
    public static class kml
    {
        public static MAPCoordinate ReadQGISMAPCoordinates(string filePath)
        {
            var map = new MAPCoordinate();
            var laneid = new List<string>();
            var lanecoords = new List<WGS84Coord[]>();

            foreach (var placemark in XDocument.Load(filePath).Descendants().Where(e => e.Name.LocalName == "Placemark"))
            {
                var geometry = placemark.Descendants().FirstOrDefault(e => e.Name.LocalName is "LineString" or "Point");
                var coordinates = geometry?.Descendants().FirstOrDefault(e => e.Name.LocalName == "coordinates");
                if (geometry == null || coordinates == null) continue;

                // "lon,lat[,alt]" tuples separated by white space.
                var points = coordinates.Value.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries)
                    .Select(tuple => tuple.Split(','))
                    .Select(v => new WGS84Coord(double.Parse(v[1], CultureInfo.InvariantCulture),
                                                double.Parse(v[0], CultureInfo.InvariantCulture)))
                    .ToArray();

                if (geometry.Name.LocalName == "LineString")
                {
                    lanecoords.Add(points);
                    laneid.Add(SimpleData(placemark, "laneid")!);
                }
                else
                {
                    map.refpoint = points[0];
                    map.id = SimpleData(placemark, "id")!;
                }
            }

            map.laneid = laneid.ToArray();
            map.lanecoords = lanecoords.ToArray();
            return map;
        }

        private static string? SimpleData(XElement placemark, string name)
        {
            return placemark.Descendants()
                .FirstOrDefault(e => e.Name.LocalName == "SimpleData" && (string?)e.Attribute("name") == name)?.Value;
        }
    }
}
