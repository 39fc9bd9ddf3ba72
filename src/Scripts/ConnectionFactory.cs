using System.IO;
using System.Net;
using System.Text;
using UnityEngine;

namespace SkyViper2015Utils.Utilities
{
	public static class ConnectionFactory
	{
		/// <summary>
		/// Sends an HTTP request (with basic credentials if a login is given).
		/// </summary>
		/// <returns>The response, or null if the request failed.</returns>
		public static HttpWebResponse GetResponse(string url, string login, string password, string method, string data, out HttpWebRequest request)
		{
			request = (HttpWebRequest)WebRequest.Create(url);
			request.Method = method;
			if (!string.IsNullOrEmpty(login))
				request.Credentials = new NetworkCredential(login, password);

			try
			{
				if (!string.IsNullOrEmpty(data))
				{
					byte[] body = Encoding.ASCII.GetBytes(data);
					request.ContentType = "application/x-www-form-urlencoded";
					request.ContentLength = body.Length;
					using (Stream stream = request.GetRequestStream())
						stream.Write(body, 0, body.Length);
				}
				return (HttpWebResponse)request.GetResponse();
			}
			catch (WebException e)
			{
				Debug.LogWarning("ConnectionFactory " + url + ": " + e.Message);
				return null;
			}
		}
	}
}
