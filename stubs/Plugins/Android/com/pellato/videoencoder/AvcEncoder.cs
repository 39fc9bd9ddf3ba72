// Stand-in for the Android plug-in com.pellato.videoencoder.AvcEncoder (MediaCodec H.264 encoder to an .mp4 file): writes each RGB frame it is given, unencoded, to the output file.
using System.IO;

namespace com.pellato.videoencoder
{
	public class AvcEncoder
	{
		FileStream file;
		int frameSize;

		public bool prepareEncoder(int width, int height, string outputPath)
		{
			if (file != null || width <= 0 || height <= 0)
				return false;
			frameSize = width * height * 3;
			file = new FileStream(outputPath, FileMode.Create, FileAccess.Write);
			return true;
		}

		public bool submitFrame(byte[] rgb, long presentTimeUs)
		{
			if (file == null || rgb.Length != frameSize)
				return false;
			file.Write(rgb, 0, rgb.Length);
			return true;
		}

		public void signalEnd()
		{
			if (file != null)
				file.Flush();
		}

		public void releaseEncoder()
		{
			if (file != null)
				file.Close();
			file = null;
		}
	}
}
