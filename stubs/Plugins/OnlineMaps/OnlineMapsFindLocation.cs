// Stand-in for OnlineMaps' OnlineMapsFindLocation: GET OnlineMapsFindLocation.searchServer + "/geocode/xml?address=QUERY", answered with Google-geocode-like XML: <GeocodeResponse><status>OK</status><result><geometry><location><lat>51.5</lat><lng>-0.12</lng></location></geometry></result></GeocodeResponse>.
using System;
using System.Globalization;
using System.Xml;
using UnityEngine;

public static class OnlineMapsFindLocation
{
	// Address of the place search server, a setting (the host points it at the web services stand-in).
	public static string searchServer = "http://127.0.0.1:8000";

	public static OnlineMapsGoogleAPIQuery Find(string address)
	{
		return new OnlineMapsGoogleAPIQuery(searchServer + "/geocode/xml?address=" + Uri.EscapeDataString(address));
	}

	// The first result's location as (x = longitude, y = latitude), or Vector2.zero if there is none.
	public static Vector2 GetCoordinatesFromResult(string response)
	{
		try
		{
			var doc = new XmlDocument();
			doc.LoadXml(response);
			XmlNode location = doc.SelectSingleNode("//result/geometry/location");
			if (location == null || location["lat"] == null || location["lng"] == null)
				return Vector2.zero;
			return new Vector2(float.Parse(location["lng"].InnerText, CultureInfo.InvariantCulture),
				float.Parse(location["lat"].InnerText, CultureInfo.InvariantCulture));
		}
		catch (Exception e)
		{
			Debug.LogWarning("Unreadable location result: " + e.Message);
			return Vector2.zero;
		}
	}
}
