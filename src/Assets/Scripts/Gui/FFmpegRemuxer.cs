/*
 * On Android, starts a remux in the plug-in and reports its outcome through remuxerStatus; on
 * other platforms it copies the file and succeeds at once.
 */
using System.IO;
using UnityEngine;

//* Rewrites a video imported from the drone into an .mp4 file through the FFmpeg Android plug-in
public class FFmpegRemuxer
{
	public enum RemuxerStatus
	{
		NotStarted,
		InProgress,
		Succeeded,
		Failed
	}

	AndroidJavaObject remuxerObject;
	RemuxerStatus status = RemuxerStatus.NotStarted;

	public RemuxerStatus remuxerStatus
	{
		get
		{
			// The status leaves InProgress only when it is read after the plug-in has stopped
			// remuxing; it then becomes Succeeded or Failed once and stays there.
			if (status == RemuxerStatus.InProgress && !remuxerObject.Call<bool>("isRemuxing"))
			{
				status = remuxerObject.Call<bool>("wasSuccessful") ? RemuxerStatus.Succeeded : RemuxerStatus.Failed;
			}
			return status;
		}
	}

	public void BeginRemuxing(string inPath, string outPath)
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			remuxerObject = new AndroidJavaObject("com.pellato.ffmpegremuxer.FFmpegRemuxer");
			status = remuxerObject.Call<bool>("beginRemuxing", inPath, outPath) ? RemuxerStatus.InProgress : RemuxerStatus.Failed;
		}
		else
		{
			File.Copy(inPath, outPath, true);
			status = RemuxerStatus.Succeeded;
		}
	}
}
