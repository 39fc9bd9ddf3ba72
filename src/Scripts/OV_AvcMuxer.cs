/*
 * Hands an H.264 elementary stream to an Android Java muxer object through AndroidJavaObject. On
 * other platforms every call does nothing, and the bool methods return true. Callers run
 * PrepareMuxer with the parameter sets first, then SubmitElementaryStreamData for each frame, then
 * SignalEnd, and finally Close and ReleaseMuxer. On Android, SignalEnd also sends a message to the
 * "Main Camera" object saying that muxing has ended.
 */
using System;
using UnityEngine;

public class OV_AvcMuxer
{
    /// <summary>
    /// Created only on Android and null elsewhere, which is why every call into it sits behind the
    /// same platform check.
    /// </summary>
    AndroidJavaObject muxerObject;
    int width;
    int height;

    public OV_AvcMuxer()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            muxerObject = new AndroidJavaObject("com.pellato.videomuxer.AvcMuxer");
        }
    }

    public bool PrepareMuxer(int width, int height, byte[] sequenceParameterSet, byte[] pictureParameterSet)
    {
        this.width = width;
        this.height = height;

        bool isPrepared;

        // Note: the nal units that are passed here have had the start codes removed. We need to reinsert start codes for the mp4 muxer to be satisfied.
        if (Application.platform == RuntimePlatform.Android)
        {
            // The four-byte Annex B start code is put in front of each parameter set. For example,
            // a 10-byte SPS becomes a 14-byte array with the payload starting at offset 4.
            byte[] startCode = new byte[] { 0, 0, 0, 1 };

            byte[] sequenceParameterSetStartCoded = new byte[sequenceParameterSet.Length + 4];
            byte[] pictureParameterSetStartCoded = new byte[pictureParameterSet.Length + 4];

            Array.Copy(startCode, 0, sequenceParameterSetStartCoded, 0, 4);
            Array.Copy(sequenceParameterSet, 0, sequenceParameterSetStartCoded, 4, sequenceParameterSet.Length);

            Array.Copy(startCode, 0, pictureParameterSetStartCoded, 0, 4);
            Array.Copy(pictureParameterSet, 0, pictureParameterSetStartCoded, 4, pictureParameterSet.Length);

            isPrepared = muxerObject.Call<bool>("prepareMuxer", width, height, sequenceParameterSetStartCoded, pictureParameterSetStartCoded);
        }
        else
        {
            isPrepared = true;
        }

        return isPrepared;
    }

    public void ReleaseMuxer()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            muxerObject.Call("releaseMuxer");
        }
    }

    public bool SubmitElementaryStreamData(byte[] data, double presentTime, bool isSyncFrame)
    {
        bool isSubmitted;
       
        // Converts seconds to whole microseconds, truncating toward zero, so 2.5 s becomes
        // 2500000.
        long presentTimeMicroseconds = (long)(1000000.0 * presentTime);

        Debug.Log("submitElementaryStreamData size " + data.Length + " at " + presentTime + " isSyncFrame " + isSyncFrame);

        if (Application.platform == RuntimePlatform.Android)
        {
            isSubmitted = muxerObject.Call<bool>("submitElementaryStreamData", data, presentTimeMicroseconds, isSyncFrame);
        }
        else
        {
            isSubmitted = true;
        }

        return isSubmitted;
    }

    public void SignalEnd()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            muxerObject.Call("signalEnd");

            GameObject mainCamera = GameObject.Find("Main Camera");
            if (mainCamera)
            {
                // Receivers such as HandleMuxerEnded read the "0" text as a successful end.
                mainCamera.SendMessage("HandleMuxerEnded", "0");
            }
            else
            {
                Debug.LogWarning("No receiver for HandleMuxerEnded message");
            }
        }
    }
    /// <summary>
    /// Only logs here; the Java object is released separately by ReleaseMuxer.
    /// </summary>
    public void Close(bool didEndWell)
    {
        Debug.Log("AvcMuxer Close");
    }

}
