/*
 * Wraps an Android Java decoder object that is fed H.264 NAL units, together with a Unity texture.
 * PrepareDecoder creates movieTexture as RGB24 at the given size and passes the decoder the two
 * parameter sets with start codes added. Data then goes in through SubmitElementaryStreamData,
 * UpdateTexture is polled for ReportFlags bits, and ReleaseDecoder ends it. Off Android no Java
 * object exists, so these calls return false or 0, or do nothing.
 */
using System;
using UnityEngine;

public class OV_AvcDecoder
{
    // Bits of the value returned by UpdateTexture()
    public static class ReportFlags
    {
        public const int unityTextureWasUpdated = 1;
        public const int decoderOutputBufferWasDequeued = 2;
        public const int decoderOutputBufferWasDrawn = 4;
    }

    AndroidJavaObject decoderObject;

    public Texture2D movieTexture { get; private set; }

    public OV_AvcDecoder()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            decoderObject = new AndroidJavaObject("com.pellato.videodecoder.AvcDecoder");
        }
    }

    public bool PrepareDecoder(int width, int height, byte[] sequenceParameterSet, byte[] pictureParameterSet)
    {
        movieTexture = new Texture2D(width, height, TextureFormat.RGB24, false);

        if (decoderObject == null)
        {
            return false;
        }

        // The parameter sets come without start codes; the decoder wants them start coded.
        return decoderObject.Call<bool>("prepareDecoder", width, height, StartCoded(sequenceParameterSet), StartCoded(pictureParameterSet));
    }

    static byte[] StartCoded(byte[] nalUnit)
    {
        // The new array starts zero-filled, so setting only byte 3 to 1 gives the 00 00 00 01
        // start code; a 10-byte SPS becomes 14 bytes.
        byte[] startCoded = new byte[nalUnit.Length + 4];
        startCoded[3] = 1;
        Array.Copy(nalUnit, 0, startCoded, 4, nalUnit.Length);
        return startCoded;
    }

    // data holds start coded NAL units
    public bool SubmitElementaryStreamData(byte[] data, int offset, int length, double presentTime)
    {
        if (decoderObject == null)
        {
            return false;
        }

        // Seconds become whole microseconds, truncated: 0.0333334 s gives 33333.
        long presentTimeMicroseconds = (long)(1000000.0 * presentTime);
        return decoderObject.Call<bool>("submitElementaryStreamData", data, offset, length, presentTimeMicroseconds);
    }

    // Returns ReportFlags bits
    public int UpdateTexture()
    {
        if (decoderObject == null)
        {
            return 0;
        }

        return decoderObject.Call<int>("updateTexture");
    }

    public void ReleaseDecoder()
    {
        if (decoderObject != null)
        {
            decoderObject.Call("releaseDecoder");
        }
    }
}
