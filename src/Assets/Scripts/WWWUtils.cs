using UnityEngine;
using System.Text;
using System;

/// <summary>
/// Utils to improve WWW methods
/// </summary>
public static class WWWUtils
{
	public static UnityEngine.WWW UploadForm (string url, WWWForm form)
	{
		var headers = form.headers;
		var data = form.data;

		// strip off quotes in mime boundary value.
		headers ["Content-Type"] = headers ["Content-Type"].Replace("\"", string.Empty);

		// skip a leading \r\n, then remove the Content-Type lines of the MIME part headers
		int len = data.Length;
		int i0 = 0;
		if (len > 2 && data [0] == 13 && data [1] == 10) {
			i0 = 2;
		}

		var data2 = new byte[len];
		int j = 0;

		for (int i = i0; i < len - 1; i++) {
			if (data [i] == 13 && data [i + 1] == 10) {
				string line = Encoding.UTF8.GetString(data, i0, i - i0);
				if (line.StartsWith("Content-Type", StringComparison.OrdinalIgnoreCase)) {
					// remove Content-Type lines in each section - iOS doesn't like them
				} else {
					if (line.Contains("filename=")) {
						// we have reached the file itself
						Buffer.BlockCopy(data, i0, data2, j, len - i0);
						j += len - i0;
						i0 = len;
						break;
					}
					Buffer.BlockCopy(data, i0, data2, j, i + 2 - i0);
					j += i + 2 - i0;
				}
				i0 = i + 2;
				i++;
			}
		}

		// the bytes after the last \r\n, when no file part took the rest
		Buffer.BlockCopy(data, i0, data2, j, len - i0);
		j += len - i0;

		// and now copy over the kept data
		data = new byte[j];
		Buffer.BlockCopy(data2, 0, data, 0, j);

		var headersString = "Form headers[" + headers.Count + "] ";
		foreach (var kv in headers) {
			headersString += kv.Key + "," + kv.Value;
		}
		Debug.Log(headersString);

		var dataString = "Form body[" + data.Length + "]=";
		var dataStringLength = 1000;
		if (dataStringLength > data.Length) {
			dataStringLength = data.Length;
		}
		for (int dataIndex = 0; dataIndex < dataStringLength; ++dataIndex) {
			dataString += ((char)(data[dataIndex]));
		}
		if ((dataStringLength < data.Length)) {
			dataString += "...";
		}
		Debug.Log(dataString);

		return new WWW(url, data, headers);
	}
}
