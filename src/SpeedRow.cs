namespace NMEAGEN
{
    /// <summary>
    /// One row of the speed grid: the segment "i -&gt; i+1" and its speed in km/h.
    /// </summary>
    public class SpeedRow
    {
        public string Range { get; set; } = "";
        public double Speed { get; set; }
    }
}
