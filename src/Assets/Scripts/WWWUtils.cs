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
		int lineStart = 0;
		// 13 and 10 are CR and LF.
		if (len > 2 && data [0] == 13 && data [1] == 10) {
			lineStart = 2;
		}

		// The result is never longer than the input, so len bytes are enough.
		var keptData = new byte[len];
		int keptLength = 0;

		// The loop stops one byte short so that data[i + 1] stays in range.
		for (int i = lineStart; i < len - 1; i++) {
			if (data [i] == 13 && data [i + 1] == 10) {
				string line = Encoding.UTF8.GetString(data, lineStart, i - lineStart);
				if (line.StartsWith("Content-Type", StringComparison.OrdinalIgnoreCase)) {
					// remove Content-Type lines in each section - iOS doesn't like them
				} else {
					// From the first part header naming a file, the rest is copied unchanged.
					// Content-Type lines are removed only before that point.
					if (line.Contains("filename=")) {
						// we have reached the file itself
						Buffer.BlockCopy(data, lineStart, keptData, keptLength, len - lineStart);
						keptLength += len - lineStart;
						lineStart = len;
						break;
					}
					Buffer.BlockCopy(data, lineStart, keptData, keptLength, i + 2 - lineStart);
					keptLength += i + 2 - lineStart;
				}
				lineStart = i + 2;
				// This skips the LF of the pair just handled.
				i++;
			}
		}

		// the bytes after the last \r\n, when no file part took the rest
		Buffer.BlockCopy(data, lineStart, keptData, keptLength, len - lineStart);
		keptLength += len - lineStart;

		// and now copy over the kept data
		data = new byte[keptLength];
		Buffer.BlockCopy(keptData, 0, data, 0, keptLength);

		var headersString = "Form headers[" + headers.Count + "] ";
		foreach (var kv in headers) {
			headersString += kv.Key + "," + kv.Value;
		}
		Debug.Log(headersString);

		var dataString = "Form body[" + data.Length + "]=";
		// The log shows at most the first 1000 bytes, each byte cast to a char.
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
