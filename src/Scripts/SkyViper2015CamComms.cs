using UnityEngine;
using System;
using System.Net;
using System.Threading;
using SkyViper2015Utils.Utilities;
using SkyViper2015Utils;
using SimpleJSON;
using System.IO;
using System.Text;

/// <summary>
/// Opens the camera's MJPEG video stream on a worker thread and
/// publishes each JPEG frame through onVideoDataAcquired.
/// </summary>
public static class SkyViper2015CamComms
{
	private static string username = "admin"; // Login username
	private static string password = string.Empty; // Login password
	private static string videostreamUrl = "videostream.cgi?user=[USERNAME]&pwd=[PASSWORD]"; // Video segment
	
	public static string ipAddress = "192.168.1.1"; // Camera IP address
	private static int port = 80; // Camera port
	private static string prefix = "http://"; // http address prefix


	
	// Observers
	
	public static System.Action<byte[]> onVideoDataAcquired;
	
	
	// Initiating video stream
	
	private static Thread videoThread = null;
	private static System.Threading.ManualResetEvent _stopEvent = null;
	
	/// <summary>
	///  Call this to start streaming the video frames.
	/// </summary>
	public static void StartVideo()
	{
		// A live worker whose event is already set is replaced; it keeps its own event and still
		// stops.
		if (videoThread != null && videoThread.IsAlive && !_stopEvent.WaitOne(0, false))
		{
			return;
		}
		
		_stopEvent = new System.Threading.ManualResetEvent(false);
		videoThread = new Thread(StreamVideoWorkerThread);
		videoThread.IsBackground = true;
		videoThread.Start();
	}

	public static void StopVideo()
	{
		if (videoThread != null)
		{
			// Only signals; the worker notices at its next check, after any blocking Read returns.
			_stopEvent.Set();
		}
	}

	public static bool VideoIsPlaying()
	{
		// Stays true after StopVideo until the worker has actually exited.
		return videoThread != null && videoThread.IsAlive;
	}

	// Build the full device url for a media cgi request
	public static string GetAddr(string url)
	{
		string addr = prefix;
		
		// Credentials go into the URL only when a username is set, and the password part only when
		// it is non-empty.
		if (!string.IsNullOrEmpty(username))
		{
			addr += Uri.EscapeDataString(username);
			if (!string.IsNullOrEmpty(password))
			{
				addr += ":" + Uri.EscapeDataString(password);
			}
			addr += "@";
		}

		addr += ipAddress + ":" + port;

		// start of device specific url for device media
		if (url.StartsWith ("/") == false) url = "/" + url;
		
		url = url.Replace ("[USERNAME]", Uri.EscapeDataString(username)).Replace ("[PASSWORD]", Uri.EscapeDataString(password));

		// set dummy width and height 
		url = url.Replace ("[WIDTH]", "320");
		url = url.Replace ("[HEIGHT]", "240");
		
		if (url.IndexOf ("[AUTH]", StringComparison.CurrentCultureIgnoreCase) != -1)
		{
			string combinedLogin = string.Format("{0}:{1}", Uri.EscapeDataString(username), Uri.EscapeDataString(password));
			byte[] combinedLoginAsBytes = System.Text.Encoding.ASCII.GetBytes(combinedLogin);
			url = url.Replace ("[AUTH]", Convert.ToBase64String (combinedLoginAsBytes));
		}

		addr += url;
		
		return addr;
	}

	public static HttpWebResponse SendHTTPRequest (string source, string login, string password, out HttpWebRequest request)
	{

		return ConnectionFactory.GetResponse(source, login, password, "GET", "", out request);
	}
	


	/// <summary>
	/// Runs in a worker thread, and fires events to do with the
	/// format of jpeg data.
	/// </summary>
	private static void StreamVideoWorkerThread()
	{
		System.Threading.ManualResetEvent stopEvent = _stopEvent; // this worker's own, so a worker started after it is not stopped
		byte[] dataBuffer = new byte[1024 * 256];
        byte[] frameStartBytes = new byte[] { 0xff, 0xD8, 0xff };
        // frameEndBytes is optional and not needed by SV2015.

		ASCIIEncoding e = new ASCIIEncoding();
		
		string addr = GetAddr(videostreamUrl);
		
		while (stopEvent.WaitOne(0, false) == false)
		{
			HttpWebRequest request = null;
			WebResponse response = null;
			Stream stream = null;
			
			try
			{
                Debug.Log("SkyViper2015CamComms SendHTTPRequest " + addr);
				response = SendHTTPRequest(addr, username, password, out request);
				
				if (response == null)
				{
                    Debug.LogWarning("SkyViper2015CamComms response == null");
					throw new Exception("Stream could not connect");
				}

				string contentType = response.ContentType;
				string[] typeParts = contentType.Split('/');
				int boundaryBytesLen = 0;
				byte[] boundaryBytes = null;
				
				if (typeParts[0] == "application" && typeParts[1] == "octet-stream")
				{
					boundaryBytesLen = 0;
					boundaryBytes = new byte[0];
				}
				else if (typeParts[0] == "multipart" && contentType.Contains("mixed"))
				{
					int index = contentType.IndexOf("boundary", 0, StringComparison.CurrentCultureIgnoreCase);

					if (index != -1)
					{
						// Skip the 8 characters of "boundary" and look for the '=' that follows.
						index = contentType.IndexOf("=", index + 8, StringComparison.CurrentCultureIgnoreCase);
					}

					if (index == -1)
					{
						boundaryBytesLen = 0;
						boundaryBytes = new byte[0];
					}
					else
					{
						string boundary = contentType.Substring(index + 1);
						// Boundary values may be quoted or padded; both are stripped before
						// matching.
						boundary = boundary.Trim(new char[] { ' ', '"' });
						boundaryBytes = e.GetBytes(boundary);
						boundaryBytesLen = boundaryBytes.Length;
					}
				}
				else
				{
					throw new System.Exception("Invalid content type.");
				}
				
				try
				{
					stream = response.GetResponseStream();
				}
				catch (NullReferenceException)
				{
					throw new Exception("Connection failed");
				}
				
				// A read that times out throws, and unless that is an ApplicationException the
				// worker exits.
				stream.ReadTimeout = 5000;
				 
				// network data will be added to data byte buffer
				// the byte buffer will contain our jpeg enconded frames
				int totalbytesread = 0;
				int bytesread = 0;
				
				int frameStartIndex = 0;
				int frameEndIndex = 0;
				int seekmode = 1;
				
				while (stopEvent.WaitOne(0, false) == false)
				{
					// make sure our buffer is NOT full before we read the network stream
					// (stream could be outputting more bytes than we are processing)
					// (this will make sure we do not have a buffer overflow condition)
					if (totalbytesread > dataBuffer.Length - 1024)
					{
						// our buffer is full so reset it before reading network stream (a frame not yet complete is dropped)
						bytesread = 0;
						frameEndIndex = 0;
						totalbytesread = 0;
						seekmode = 1;
					}

					int read = stream.Read(dataBuffer, totalbytesread, 1024);
					
					// A zero-byte read means the stream ended; ApplicationException makes the
					// outer loop wait 250 ms and reconnect, while any other exception ends the
					// worker.
					if (read == 0)
					{
                        Debug.LogWarning("SkyViper2015CamComms no bytes read from stream");
						throw new ApplicationException();
					}
					
					totalbytesread += read;
					bytesread += read;
					
					if (seekmode == 1 && (bytesread >= frameStartBytes.Length))
					{
						frameStartIndex = ByteArrayUtils.Find (dataBuffer, frameStartBytes, frameEndIndex, totalbytesread - frameEndIndex);
						
						if (frameStartIndex == -1)
						{
							// Keep the last two bytes unsearched so a start marker split across
							// two reads is still found on the next pass.
							bytesread = frameStartBytes.Length - 1;
							frameEndIndex = totalbytesread - bytesread;
						}
						else
						{
							frameEndIndex = frameStartIndex + frameStartBytes.Length;
							bytesread = totalbytesread - frameEndIndex;
							seekmode = 2;
						}
					}

					// Only search when enough unscanned bytes exist to hold a whole boundary.
					while ((seekmode == 2) && (bytesread > 0) && (bytesread >= boundaryBytesLen))
					{
						// With no boundary, the next frame's start marker ends the current frame;
						// boundaryBytesLen is 0 then, so that marker stays in the buffer as the
						// next frame's start.
						int pos = ByteArrayUtils.Find(dataBuffer, (boundaryBytesLen == 0) ? frameStartBytes : boundaryBytes, frameEndIndex, bytesread);
						
						if (pos != -1)
						{
							// Checked again so no frame is published after StopVideo has
							// signalled.
							if (onVideoDataAcquired != null && !stopEvent.WaitOne(0, false))
							{
								// The frame runs from its start marker up to the match, e.g. start
								// 10 and match 5010 give 5000 bytes.
								int length = pos - frameStartIndex;
								byte[] imgOut = new byte[length];
								
								Array.Copy(dataBuffer, frameStartIndex, imgOut, 0, length);
								
								onVideoDataAcquired (imgOut);
							}
							
							frameEndIndex = pos + boundaryBytesLen;
							bytesread = totalbytesread - frameEndIndex;
							// Shift the unconsumed tail to the front so the next frame starts at
							// index 0; totalbytesread and frameEndIndex are then relative to that
							// new start.
							Array.Copy (dataBuffer, frameEndIndex, dataBuffer, 0, bytesread);
							totalbytesread = bytesread;
							frameEndIndex = 0;
							seekmode = 1;
						}
						else
						{
							if (boundaryBytesLen == 0)
							{
								bytesread = 0; 
								frameEndIndex = totalbytesread;
							}
							else
							{
								// Keep boundaryBytesLen - 1 bytes unsearched so a boundary split
								// across reads is still matched.
								bytesread = boundaryBytesLen - 1;
								frameEndIndex = totalbytesread - bytesread;
							}
						}
					}
				} // while not exiting video thread
			} // try
			catch (ApplicationException)
			{
                UnityEngine.Debug.LogWarning("SkyViper2015CamComms caught ApplicationException");
				Thread.Sleep (250);
			}
			catch (ThreadAbortException)
			{
                UnityEngine.Debug.LogWarning("SkyViper2015CamComms caught ThreadAbortException");
				break;
			}
			catch (Exception er)
			{
                UnityEngine.Debug.LogWarning("SkyViper2015CamComms caught Exception " + er + " - exiting loop");
				break;
			}
			finally
			{
                UnityEngine.Debug.LogWarning("SkyViper2015CamComms finally");
				// close our network connection to the camera because we are exiting this 
				// thread and we CANNOT have a lingering connection!
				if (request != null)
				{
					request.Abort();
				}
				
				if (stream != null)
				{
					stream.Flush();
					stream.Close();
				}
				
				if (response != null)
				{
					response.Close();
				}
			}
		} // while
		
	} // StreamVideoWorkerThread
	
	/// <summary>
	/// Call this when your app closes down.
	/// It does what needs to be done to release the network
	/// connections etc.
	/// </summary>
	public static void End()
	{
		if (videoThread != null)
		{
			// The worker catches ThreadAbortException and leaves its loop, running its finally
			// block first.
			videoThread.Abort();
			videoThread = null;
		}
	}
	
} // SkyViper2015CamComms
