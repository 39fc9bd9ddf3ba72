// Stand-in for the Android plug-in com.pellato.videomuxer.AvcMuxer: writes the H.264 stream it is given (SPS, PPS, then each frame, with Annex-B start codes) to persistentDataPath/Public/Movies/VID_<time>.h264.
using System;
using System.IO;
using UnityEngine;

namespace com.pellato.videomuxer
{
	public class AvcMuxer
	{
		static readonly byte[] StartCode = { 0, 0, 0, 1 };

		FileStream file;

		public bool prepareMuxer(int width, int height, byte[] sequenceParameterSet, byte[] pictureParameterSet)
		{
			releaseMuxer();
			string folder = Path.Combine(Path.Combine(Application.persistentDataPath, "Public"), "Movies");
			Directory.CreateDirectory(folder);
			string path = Path.Combine(folder, "VID_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".h264");
			Debug.Log("AvcMuxer " + width + "x" + height + " to " + path);
			file = File.Create(path);
			Write(sequenceParameterSet);
			Write(pictureParameterSet);
			return true;
		}

		public bool submitElementaryStreamData(byte[] data, long presentTimeMicroseconds, bool isSyncFrame)
		{
			if (file == null)
				return false;
			Write(data);
			return true;
		}

		public void signalEnd()
		{
			if (file != null)
				file.Flush();
		}

		public void releaseMuxer()
		{
			if (file != null)
			{
				file.Close();
				file = null;
			}
		}

		void Write(byte[] nalUnit)
		{
			bool hasStartCode = nalUnit.Length >= 4 && nalUnit[0] == 0 && nalUnit[1] == 0 && (nalUnit[2] == 1 || nalUnit[2] == 0 && nalUnit[3] == 1);
			if (!hasStartCode)
				file.Write(StartCode, 0, StartCode.Length);
			file.Write(nalUnit, 0, nalUnit.Length);
		}
	}
}
