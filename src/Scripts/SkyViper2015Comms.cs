using UnityEngine;

//
// Call Begin(videoTexture) first, then StartVideo() to begin the session.
//
public static class SkyViper2015Comms
{
    private static Texture2D texture = null;
	
	private static byte[] imageData;
	private static bool imageDataIsDirty = false;
	
	
	/// <summary>
	/// Call this before performing any reads or writes
	/// </summary>
	public static void Begin(Texture2D videoTexture)
	{
        // NOTE: Screenshots with U3D can only be performed from the main thread.
        // See http://forum.unity3d.com/threads/181542-Screenshot-works-on-PC-but-not-iOS-HELP!

        SkyViper2015CamComms.onVideoDataAcquired += HandleImageDataAcquired;
        texture = videoTexture;

    }

    /// <summary>
    /// Called when image data is acquired from the SkyViper2015CamComms class.
    /// This will run from a different thread context than the main Unity program,
    /// so we copy the image data to a class variable which we can then coopt from
    /// within the main Unity thread context via HandleUpdate(...) and publish.
    /// </summary>
    /// <param name="imageData">Image data.</param>
    private static void HandleImageDataAcquired(byte[] imageData)
	{
        if (imageDataIsDirty) {
			++missedFrameCount;
		}

		if (_videoIsRecording) {
            ++recordingFrameCount;
		}
		++recentlyReceivedFrameCount;

		SkyViper2015Comms.imageData = imageData;
		imageDataIsDirty = true;
	}

    /// <summary>
    /// This must be called once per frame from Unity.Update(...)
    /// </summary>
    public static void HandleUpdate()
	{
		// Handle any Texture2D.LoadImage duties
		if (imageData != null && imageDataIsDirty) {
			texture.LoadImage(imageData);
            if (_videoIsRecording) {
                RecordFrame(texture, UnityEngine.Time.time - startRecordTime);
            }
			imageDataIsDirty = false;
		}

		if (_videoIsPlaying && !SkyViper2015CamComms.VideoIsPlaying()) {
			_videoIsPlaying = false;

			if (_videoIsRecording) {
				StopRecording();
				_videoIsRecording = false;
			}
		}
	}

	public static void HandleDestroy()
	{
	}

	/// <summary>
	/// Our media connection is open.  It will remain open until the
	/// video is stopped.
	/// </summary>
	public static void StartVideo()
	{
        // Critical!  This will manage and put out the HTTP request that gets the camera serving video.
        SkyViper2015CamComms.StartVideo();
		
		missedFrameCount = 0;
		_videoIsPlaying = true;
	}
	
	//
	// Video playing and recording status
	//
	
	private static bool _videoIsPlaying = false;
    public static bool videoIsPlaying {
		get {
			return _videoIsPlaying;
		}
	}
	
	private static bool _videoIsRecording = false;
    public static bool videoIsRecording {
		get {
			return _videoIsRecording;
		}
	}
	
	public static void HandleApplicationPause(bool pauseStatus)
	{
		if (pauseStatus) {
			// Went into the background, so stop video and recording
			if (_videoIsPlaying) {
				SkyViper2015CamComms.StopVideo();
				_videoIsPlaying = false;
				
				if (_videoIsRecording) {
					StopRecording();
					_videoIsRecording = false;
				}
			}
		}
    }

    public static void HandleApplicationQuit() {
        SkyViper2015CamComms.End();
    }

    static int missedFrameCount = 0;
    static int recordingFrameCount = 0;

	static int recentlyReceivedFrameCount;
	
	//
	// Recording to file
	//

	private static float startRecordTime;
	private static AvcEncoder encoder = null;

	public static void StartRecording(string outputPath)
	{
		Texture2D formatTexture = texture;
		encoder = new AvcEncoder();
		encoder.PrepareEncoder(formatTexture.width, formatTexture.height, outputPath);
		
		recordingFrameCount = -1;

		startRecordTime = UnityEngine.Time.time;
		_videoIsRecording = true;
	}

	private static void RecordFrame(Texture2D frameTexture, float presentTime)
	{
		encoder.SubmitFrame(frameTexture, presentTime);
	}

	public static int GetRecordingFrameCount()
	{
		return encoder.frameCount;
	}

	public static void StopRecording()
	{
		encoder.SignalEnd();
		encoder.ReleaseEncoder();
		encoder = null;

		_videoIsRecording = false;
	}

    public static float recordingTime {
		get {
			return UnityEngine.Time.time - startRecordTime;
        }
	}

}
