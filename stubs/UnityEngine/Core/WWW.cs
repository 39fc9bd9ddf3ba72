// Stand-in for Unity's UnityEngine.WWW and WWWForm: real HTTP and file:// reads on a worker thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		volatile bool finished;
		byte[] body = new byte[0];
		string failure;
		public string url { get; private set; }
		public Dictionary<string, string> responseHeaders { get; private set; } = new Dictionary<string, string>();
		public float uploadProgress { get { return finished ? 1f : 0f; } }

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
		public WWW(string url, byte[] postData) : this(url, postData, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			new Thread(() => Fetch(postData, headers)) { IsBackground = true }.Start();
		}

		void Fetch(byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				if (url.StartsWith("file://")) { body = File.ReadAllBytes(new Uri(url).LocalPath); return; }
				var request = (HttpWebRequest)WebRequest.Create(url);
				request.Timeout = 30000;
				if (headers != null)
					foreach (var h in headers)
						if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) request.ContentType = h.Value;
						else request.Headers[h.Key] = h.Value;
				if (postData != null)
				{
					request.Method = "POST";
					if (request.ContentType == null) request.ContentType = "application/x-www-form-urlencoded";
					request.ContentLength = postData.Length;
					using (Stream s = request.GetRequestStream()) s.Write(postData, 0, postData.Length);
				}
				HttpWebResponse response;
				try { response = (HttpWebResponse)request.GetResponse(); }
				catch (WebException e) when (e.Response != null)
				{
					response = (HttpWebResponse)e.Response;
					failure = (int)response.StatusCode + " " + response.StatusDescription;
				}
				using (response)
				using (var ms = new MemoryStream())
				{
					foreach (string k in response.Headers.AllKeys) responseHeaders[k.ToUpperInvariant()] = response.Headers[k];
					response.GetResponseStream().CopyTo(ms);
					body = ms.ToArray();
				}
			}
			catch (Exception e) { failure = e.Message; }
			finally { finished = true; }
		}

		public override bool keepWaiting { get { return !finished; } }
		public bool isDone { get { return finished; } }
		/// <summary>
		/// This is fixed at 0.5 until the fetch ends, and uploadProgress at 0, while Unity reports
		/// real progress.
		/// </summary>
		public float progress { get { return finished ? 1f : 0.5f; } }
		public string error { get { return finished ? failure : null; } }
		public byte[] bytes { get { return finished ? body : new byte[0]; } }
		public string text { get { return finished ? Encoding.UTF8.GetString(body) : ""; } }
		public Texture2D texture { get { var t = new Texture2D(2, 2); t.LoadImage(bytes); return t; } }
		/// <summary>
		/// Dispose does nothing here and the worker thread keeps running, while Unity aborts the
		/// request.
		/// </summary>
		public void Dispose() { }
		public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }
	}

	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		readonly List<Tuple<string, byte[], string, string>> files = new List<Tuple<string, byte[], string, string>>();
		/// <summary>
		/// The boundary is the same for every form here, while Unity makes a new one for each form.
		/// </summary>
		const string boundary = "----UnityFormBoundary7MA4YWxkTrZu0gW";

		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
		public void AddBinaryData(string fieldName, byte[] contents) { AddBinaryData(fieldName, contents, "file.dat", "application/octet-stream"); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName) { AddBinaryData(fieldName, contents, fileName, "application/octet-stream"); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
		{
			files.Add(Tuple.Create(fieldName, contents, fileName ?? "file.dat", mimeType ?? "application/octet-stream"));
		}
		public Dictionary<string, string> headers
		{
			get
			{
				return new Dictionary<string, string> { { "Content-Type", files.Count > 0 ? "multipart/form-data; boundary=" + boundary : "application/x-www-form-urlencoded" } };
			}
		}
		public byte[] data
		{
			get
			{
				if (files.Count == 0)
					return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => WWW.EscapeURL(f.Key) + "=" + WWW.EscapeURL(f.Value)).ToArray()));
				var ms = new MemoryStream();
				Action<string> write = s => { byte[] b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); };
				foreach (var f in fields)
					write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"\r\n\r\n" + f.Value + "\r\n");
				foreach (var f in files)
				{
					write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Item1 + "\"; filename=\"" + f.Item3 + "\"\r\nContent-Type: " + f.Item4 + "\r\n\r\n");
					ms.Write(f.Item2, 0, f.Item2.Length);
					write("\r\n");
				}
				write("--" + boundary + "--\r\n");
				return ms.ToArray();
			}
		}
	}
}
