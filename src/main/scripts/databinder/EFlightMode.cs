/// <summary>
/// ArduCopter flight modes (MAVLink custom_mode), named as GPSFlightMode shows them.
/// </summary>
public enum EFlightMode
{
    STABILIZE = 0,
    ACRO = 1,
    INDOOR = 2,
    AUTO = 3,
    GUIDED = 4,
    GPS = 5,
    RTL = 6,
    CIRCLE = 7,
    LAND = 9,
    DRIFT = 11,
    SPORT = 13,
    FLIP = 14,
    AUTOTUNE = 15,
    POSHOLD = 16,
    BRAKE = 17,
    THROW = 18,
    AVOID_ADSB = 19,
    GUIDED_NOGPS = 20
}
