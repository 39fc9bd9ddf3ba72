// Stand-in for OnlineMaps' OnlineMapsUtils: great-circle distance, bearing and destination, Web-Mercator tile coordinates (256-pixel tiles).
using System;
using UnityEngine;

public static class OnlineMapsUtils
{
	public const int tileSize = 256;

	const double EarthRadiusKm = 6371.0;
	const double Deg2Rad = Math.PI / 180.0;
	const double MaxLatitude = 85.05112878;

	// Haversine distance in km between two points given as (x = longitude, y = latitude) in degrees.
	public static double DistanceBetweenPointsD(Vector2 point1, Vector2 point2)
	{
		double lat1 = point1.y * Deg2Rad;
		double lat2 = point2.y * Deg2Rad;
		double dLat = lat2 - lat1;
		double dLng = (point2.x - point1.x) * Deg2Rad;
		double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
		return EarthRadiusKm * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
	}

	// Initial bearing in degrees, clockwise from north (0..360).
	public static double InitialBearingBetweenPoints(Vector2 from, Vector2 to)
	{
		double lat1 = from.y * Deg2Rad;
		double lat2 = to.y * Deg2Rad;
		double dLng = (to.x - from.x) * Deg2Rad;
		double y = Math.Sin(dLng) * Math.Cos(lat2);
		double x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLng);
		return (Math.Atan2(y, x) / Deg2Rad + 360.0) % 360.0;
	}

	// The point distanceKm away from start along the great circle leaving at bearing (degrees).
	public static Vector2 DestinationFromStartAndBearing(Vector2 start, double bearing, double distanceKm)
	{
		double lat1 = start.y * Deg2Rad;
		double lng1 = start.x * Deg2Rad;
		double d = distanceKm / EarthRadiusKm;
		double b = bearing * Deg2Rad;
		double lat2 = Math.Asin(Math.Sin(lat1) * Math.Cos(d) + Math.Cos(lat1) * Math.Sin(d) * Math.Cos(b));
		double lng2 = lng1 + Math.Atan2(Math.Sin(b) * Math.Sin(d) * Math.Cos(lat1), Math.Cos(d) - Math.Sin(lat1) * Math.Sin(lat2));
		return new Vector2((float)(lng2 / Deg2Rad), (float)(lat2 / Deg2Rad));
	}

	// Tile coordinates (whole part = tile index, x east, y south) of a longitude/latitude at a zoom.
	public static void LatLongToTiled(double dx, double dy, int zoom, out double tx, out double ty)
	{
		double lat = Math.Max(-MaxLatitude, Math.Min(MaxLatitude, dy)) * Deg2Rad;
		double count = 1 << zoom;
		double sy = Math.Sin(lat);
		tx = (dx + 180.0) / 360.0 * count;
		ty = (0.5 - Math.Log((1 + sy) / (1 - sy)) / (4 * Math.PI)) * count;
	}

	public static void TileToLatLong(double tx, double ty, int zoom, out double lng, out double lat)
	{
		double count = 1 << zoom;
		lng = tx / count * 360.0 - 180.0;
		double n = Math.PI - 2.0 * Math.PI * ty / count;
		lat = Math.Atan(Math.Sinh(n)) / Deg2Rad;
	}
}
