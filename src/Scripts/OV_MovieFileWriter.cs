/*
 * Feeds NAL units into an OV_AvcMuxer, holding one unit back until a later unit with a strictly
 * greater present time arrives. Open must run first, because it creates and prepares the muxer.
 * SignalEnd flushes the held unit and ends the muxer, and Close releases it.
 */
using UnityEngine;

class OV_MovieFileWriter : INalUnitHandler
{
    OV_AvcMuxer muxer;
    MediaPacketHandler.NalUnit pendingNalUnit = null;

    public void Open(byte[] sequenceParameterSet, byte[] pictureParameterSet, int width, int height)
    {
        muxer = new OV_AvcMuxer();
        muxer.PrepareMuxer(width, height, sequenceParameterSet, pictureParameterSet);
    }

    public void HandleNalUnit(MediaPacketHandler.NalUnit nalUnit)
    {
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
            // Example with A at 1.0, B at 1.0 and C at 1.033: B is not later, so the warning is
            // logged, A is replaced without ever being submitted, and B is held; when C arrives, B
            // is submitted.
            if (nalUnit.presentTime > pendingNalUnit.presentTime)
            {
                // Type 5 is an IDR slice in H.264, so it is marked as a sync frame.
                bool isFrameSync = pendingNalUnit.type == 5;

                byte[] data = pendingNalUnit.memoryStream.ToArray();

                muxer.SubmitElementaryStreamData(data, pendingNalUnit.presentTime, isFrameSync);
            }
            else
            {
                Debug.LogWarning("Duplicated or out-of-order present time " + nalUnit.presentTime);
            }

            pendingNalUnit = nalUnit;
        }
    }

    public void SignalEnd()
    {
        if (pendingNalUnit != null)
        {
            byte[] data = pendingNalUnit.memoryStream.ToArray();
            muxer.SubmitElementaryStreamData(data, pendingNalUnit.presentTime, pendingNalUnit.type == 5);
            pendingNalUnit = null;
        }

        muxer.SignalEnd();
    }

    public void Close(bool didEndWell)
    {
        muxer.Close(didEndWell);

        muxer.ReleaseMuxer();

        Debug.Log("Closed muxer");
    }
}
