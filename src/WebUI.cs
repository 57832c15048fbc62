using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Threading;
using Microsoft.Web.WebView2.Wpf;

namespace nmeagen
{
    /// <summary>
    /// Calls the functions of the map page (map/openlayers643_nmeagen.html) in the WebView2
    /// control. Each member runs one call with its arguments written as JSON, and returns only once
    /// the script has run, so the window can use the result at once.
    /// </summary>
    public class WebUI
    {
        private readonly WebView2 view;

        public WebUI(WebView2 view)
        {
            this.view = view;
        }

        public void SetCoords(WGS84Coord[] coords) => Call("setCoords", Points(coords));

        public void ClearCoords() => Call("clearCoords");

        /// <summary>
        /// The route that the page holds, in order; empty when there is none.
        /// </summary>
        public WGS84Coord[] GetCoordinate()
        {
            using var json = JsonDocument.Parse(Call("getCoords"));
            return json.RootElement.EnumerateArray()
                .Select(c => new WGS84Coord(c.GetProperty("lat").GetDouble(), c.GetProperty("lon").GetDouble()))
                .ToArray();
        }

        /// <summary>
        /// Stores the speed of the segment from point id to id+1 (ids from 1).
        /// </summary>
        public void AddSpeed(int id, double speed) => Call("addSpeed", id, speed);

        /// <summary>
        /// Gives 0 for an id with no speed.
        /// </summary>
        public double ReadSpeed(int id) => JsonSerializer.Deserialize<double>(Call("readSpeed", id));

        public void RemoveAllSpeed() => Call("removeAllSpeed");

        public void SetCenter(double latitude, double longitude) => Call("setCenter", latitude, longitude);

        /// <summary>
        /// Draws one lane of a MAP; a second call for the same map id and lane index replaces it.
        /// </summary>
        public void SetMAP(string mapid, string laneindex, string laneid, string type, WGS84Coord[] coords, string a, string b)
            => Call("setMAP", mapid, laneindex, laneid, type, Points(coords), a, b);

        public void ClearAllMAP() => Call("clearAllMAP");

        /// <summary>
        /// Typed as one object, so that Call sends the points as a single array argument.
        /// </summary>
        private static object Points(WGS84Coord[] coords)
        {
            return coords.Select(c => new { lat = c.Latitude, lon = c.Longitude }).ToArray();
        }

        /// <summary>
        /// Runs function(args) and returns its result as JSON. The UI thread keeps pumping messages
        /// in a nested frame until the script has run, because ExecuteScriptAsync completes there.
        /// </summary>
        private string Call(string function, params object?[] args)
        {
            string script = function + "(" + string.Join(",", args.Select(a => JsonSerializer.Serialize(a))) + ")";
            Task<string> task = view.CoreWebView2.ExecuteScriptAsync(script);
            var frame = new DispatcherFrame();
            task.ContinueWith(_ => frame.Continue = false, TaskScheduler.Default);
            Dispatcher.PushFrame(frame);
            return task.GetAwaiter().GetResult();
        }
    }
}
