using UnityEngine;

/// <summary>
/// Encodes texture frames to an H264 movie file through the Android encoder.
/// </summary>
public class AvcEncoder
{
	AndroidJavaObject encoderObject;

	// Frames accepted by the encoder since PrepareEncoder
	public int frameCount { get; private set; }

	public AvcEncoder()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			encoderObject = new AndroidJavaObject("com.pellato.videoencoder.AvcEncoder");
		}
	}

	public bool PrepareEncoder(int width, int height, string outputPath)
	{
		frameCount = 0;

		if (encoderObject == null)
		{
			return false;
		}

		return encoderObject.Call<bool>("prepareEncoder", width, height, outputPath);
	}

	public void SubmitFrame(Texture2D frameTexture, float presentTime)
	{
		if (encoderObject == null)
		{
			return;
		}

		// The encoder takes RGB frames of the prepared size
		Color32[] pixels = frameTexture.GetPixels32();
		byte[] rgb = new byte[pixels.Length * 3];
		for (int i = 0; i < pixels.Length; i++)
		{
			rgb[i * 3] = pixels[i].r;
			rgb[i * 3 + 1] = pixels[i].g;
			rgb[i * 3 + 2] = pixels[i].b;
		}

		long presentTimeMicroseconds = (long)(1000000.0 * presentTime);
		if (encoderObject.Call<bool>("submitFrame", rgb, presentTimeMicroseconds))
		{
			frameCount++;
		}
	}

	public void SignalEnd()
	{
		if (encoderObject != null)
		{
			encoderObject.Call("signalEnd");
		}
	}

	public void ReleaseEncoder()
	{
		if (encoderObject != null)
		{
			encoderObject.Call("releaseEncoder");
		}
	}
}
