// Stand-in for TrueNorth.Geographic.MagVar (port of SimGear's sgMagVar): declination from a tilted centred dipole, not the full WMM.
using System;

namespace TrueNorth.Geographic
{
	public class MagVar
	{
		// Geomagnetic north pole of the dipole.
		const double PoleLat = 80.7 * Math.PI / 180.0;
		const double PoleLon = -72.7 * Math.PI / 180.0;

		// Magnetic declination in radians, east positive, at lat/lon in radians. The dipole does not change
		// with height, date or model order, and field is not filled.
		public double SGMagVar(double lat, double lon, double h, long dat, int model, double[] field)
		{
			double dLon = PoleLon - lon;
			return Math.Atan2(Math.Sin(dLon) * Math.Cos(PoleLat),
				Math.Cos(lat) * Math.Sin(PoleLat) - Math.Sin(lat) * Math.Cos(PoleLat) * Math.Cos(dLon));
		}
	}
}
