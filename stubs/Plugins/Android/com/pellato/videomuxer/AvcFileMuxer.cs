// Stand-in for the Android plug-in com.pellato.videomuxer.AvcFileMuxer (MediaMuxer to an .mp4 file): writes the H.264 stream it is given (parameter sets, then each start coded NAL unit) to the file; audio packets are accepted, not written.
using System.IO;

namespace com.pellato.videomuxer
{
	public class AvcFileMuxer
	{
		FileStream file;

		public bool prepareMuxer(string path, int width, int height, byte[] sequenceParameterSet, byte[] pictureParameterSet)
		{
			if (file != null || width <= 0 || height <= 0)
				return false;
			file = new FileStream(path, FileMode.Create, FileAccess.Write);
			file.Write(sequenceParameterSet, 0, sequenceParameterSet.Length);
			file.Write(pictureParameterSet, 0, pictureParameterSet.Length);
			return true;
		}

		public bool submitElementaryStreamData(byte[] data, int start, int length, long presentTimeUs, bool isSyncFrame)
		{
			if (file == null || start < 0 || length <= 0 || start + length > data.Length)
				return false;
			file.Write(data, start, length);
			return true;
		}

		public bool submitAudioData(byte[] data, long presentTimeUs)
		{
			return file != null;
		}

		public bool signalEnd()
		{
			if (file == null)
				return false;
			file.Close();
			file = null;
			return true;
		}
	}
}
