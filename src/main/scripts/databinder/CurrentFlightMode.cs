// ProSeriesFeatures reads this through its `using TrueNorth.Geographic;`: a global CurrentFlightMode would clash
// (CS0576) with InflightMapController's alias of MavlinkFlightComms.CurrentFlightMode.
namespace TrueNorth.Geographic
{
    /// <summary>
    /// Takeoff state of the drone as sent in Telemetry_TakeoffState.
    /// </summary>
    public enum CurrentFlightMode
    {
        atRest = 0,
        Landing = 1,
        AutoHover = 2,
        Manual = 3
    }
}
