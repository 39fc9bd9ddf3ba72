/*
 * Submits H.264 NAL units to an OV_AvcDecoder one unit late and reports the decoder's texture
 * events through optional callbacks. Open must run first, because it creates the decoder that
 * HandleNalUnit and Close use. Update polls the decoder once per call. Close releases the decoder
 * and nulls the field, so later Update calls return early.
 */
using System;
using UnityEngine;

class OV_MoviePlayer : INalUnitHandler
{
    public Action<int> onReceiveVideoFrame;

    public Action onUpdateVideoTexture;
    public Action onDecoderOutputBufferDequeue;
    public Action onDecoderOutputBufferDraw;

    public Action<Texture2D> onTextureChange;



    public OV_AvcDecoder decoder;
    /// <summary>
    /// Holds the unit received most recently; it is submitted only when a later unit arrives.
    /// </summary>
    MediaPacketHandler.NalUnit pendingNalUnit = null;

    public void Open(byte[] sequenceParameterSet, byte[] pictureParameterSet, int width, int height)
    {
        decoder = new OV_AvcDecoder();
        decoder.PrepareDecoder(width, height, sequenceParameterSet, pictureParameterSet);
    }

    public void HandleNalUnit(MediaPacketHandler.NalUnit nalUnit)
    {
        // Units of these types are dropped before buffering, so they never reach the decoder or
        // the frame callback.
        if (nalUnit.type == 7 || nalUnit.type == 8 || nalUnit.type == 12)
        {
            return; // We've already dealt with sequene parameter set, picture parameter set and end of sequence packets
        }

        if (pendingNalUnit == null)
        {
            pendingNalUnit = nalUnit;
        }
        else
        {
            // For example, with pending time 100 and a new unit at 100, the pending unit is
            // discarded with a warning rather than submitted, and the new unit replaces it anyway.
            if (nalUnit.presentTime > pendingNalUnit.presentTime)
            {
                byte[] data = pendingNalUnit.memoryStream.ToArray();
                decoder.SubmitElementaryStreamData(data, 0, data.Length, pendingNalUnit.presentTime);

                if (onReceiveVideoFrame != null)
                {
                    onReceiveVideoFrame(data.Length);
                }
            }
            else
            {
                Debug.LogWarning("Duplicated or out-of-order present time " + nalUnit.presentTime);
            }

            pendingNalUnit = nalUnit;
        }
    }

    public void Update()
    {
        if (decoder == null)
        {
            // Player deleted
            return;
        }

        // The result is a bit set, and several callbacks can fire from one call.
        int updateTextureReportFlags = decoder.UpdateTexture();

        if ((updateTextureReportFlags & OV_AvcDecoder.ReportFlags.unityTextureWasUpdated) != 0)
        {
            if (onUpdateVideoTexture != null)
            {
                onUpdateVideoTexture();
            }
        }

        if ((updateTextureReportFlags & OV_AvcDecoder.ReportFlags.decoderOutputBufferWasDequeued) != 0)
        {
            if (onDecoderOutputBufferDequeue != null)
            {
                onDecoderOutputBufferDequeue();
            }
        }

        if ((updateTextureReportFlags & OV_AvcDecoder.ReportFlags.decoderOutputBufferWasDrawn) != 0)
        {
            if (onDecoderOutputBufferDraw != null)
            {
                onDecoderOutputBufferDraw();
            }
        }
    }

    public void Close()
    {
        // This needs a prior Open. Afterwards decoder is null until Open runs again.
        decoder.ReleaseDecoder();
        decoder = null;
    }
}
