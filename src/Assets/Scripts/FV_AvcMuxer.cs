using System;
using UnityEngine;

/// <summary>
/// Writes H264 NAL units and audio packets to a movie file through the Android muxer.
/// onEnded is called with whether the file was finished well.
/// </summary>
public class FV_AvcMuxer
{
	public Action<bool> onEnded;

	private AndroidJavaObject muxerObject;
	private string filename;
	private bool doesAutoExport;

	public FV_AvcMuxer()
	{
		if (Application.platform == RuntimePlatform.Android)
			muxerObject = new AndroidJavaObject("com.pellato.videomuxer.AvcFileMuxer");
	}

	public bool PrepareMuxer(
		string filename, 
		int width, 
		int height, 
		byte[] sequenceParameterSet, 
		byte[] pictureParameterSet, 
		bool doesAutoExport)
	{
		this.filename = filename;
		this.doesAutoExport = doesAutoExport;

		if (muxerObject == null)
			return false;

		// The parameter sets come without start codes; the muxer wants them start coded.
		return muxerObject.Call<bool>("prepareMuxer", filename, width, height, StartCoded(sequenceParameterSet), StartCoded(pictureParameterSet));
	}

	private static byte[] StartCoded(byte[] nalUnit)
	{
		byte[] startCoded = new byte[nalUnit.Length + 4];
		startCoded[3] = 1;
		Array.Copy(nalUnit, 0, startCoded, 4, nalUnit.Length);
		return startCoded;
	}

	public bool SubmitElementaryStreamData(byte[] data, int start, int length, double presentTime, bool isSyncFrame)
	{
		if (muxerObject == null)
			return false;

		long presentTimeMicroseconds = (long)(1000000.0 * presentTime);
		return muxerObject.Call<bool>("submitElementaryStreamData", data, start, length, presentTimeMicroseconds, isSyncFrame);
	}

	public bool SubmitAudioData(byte[] data, double presentTime)
	{
		if (muxerObject == null)
			return false;

		long presentTimeMicroseconds = (long)(1000000.0 * presentTime);
		return muxerObject.Call<bool>("submitAudioData", data, presentTimeMicroseconds);
	}

	public void SignalEnd()
	{
		bool didEndWell = muxerObject != null && muxerObject.Call<bool>("signalEnd");

		if (didEndWell && doesAutoExport)
			MediaExporter.ExportFile(filename, null, MediaExporter.EMedium.Video);

		if (onEnded != null)
			onEnded(didEndWell);
	}
}
