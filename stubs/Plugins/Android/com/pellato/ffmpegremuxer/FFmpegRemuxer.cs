// Stand-in for the Android plug-in com.pellato.ffmpegremuxer.FFmpegRemuxer (FFmpeg remux to .mp4): writes the video's bytes to the .mp4 path on a worker thread.
using System;
using System.IO;
using System.Threading;

namespace com.pellato.ffmpegremuxer
{
	public class FFmpegRemuxer
	{
		Thread thread;
		volatile bool succeeded;

		public bool beginRemuxing(string inPath, string outPath)
		{
			if (thread != null || !File.Exists(inPath))
				return false;
			thread = new Thread(() =>
			{
				try
				{
					File.Copy(inPath, outPath, true);
					succeeded = true;
				}
				catch (Exception e)
				{
					Console.WriteLine("FFmpegRemuxer: " + e.Message);
				}
			}) { IsBackground = true };
			thread.Start();
			return true;
		}

		public bool isRemuxing()
		{
			return thread != null && thread.IsAlive;
		}

		public bool wasSuccessful()
		{
			return succeeded;
		}
	}
}
