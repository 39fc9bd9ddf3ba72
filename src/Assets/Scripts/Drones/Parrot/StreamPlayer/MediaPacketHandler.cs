using System.IO;
using UnityEngine;
 
/// <summary>
/// Handles NAL unit assembly from subsequent RTP packages, removal of
/// headers in if applicable, and prepending of NAL start codes.
/// </summary>
internal class MediaPacketHandler
{
    private NalUnit currentNalUnit;
 
    /// <summary>
    /// Handles a new media packet.
    /// </summary>
    /// <returns>
    /// The completed NAL unit, if a new one is complete with this packet. Null otherwise.
    /// </returns>
    public NalUnit HandleMediaPacket(byte[] buffer, int offset, int size, double presentTime)
    {
        // Return value of a complete NAL unit, if one has been implemented with this media packet:
        NalUnit completedNalUnit = null;
 
        // Tested before ProcessH264Header, which moves offset past the STAP-A byte.
        bool isAggregation = size > 0 && (buffer[offset] & 0x1f) == 24;
        bool doesCompleteNalUnit;
        ProcessH264Header(buffer, ref offset, ref size, out doesCompleteNalUnit);
 
        if(size > 0)
        {
            /// An aggregation packet's own type is that of its first unit, after its 2-byte size:
            var nalUnitType = buffer[isAggregation ? offset + 2 : offset] & 0x1f;
            
            /// Allocate the "current" NAL Unit, if there is none, and start it
            /// with the appropriate header:
            if(currentNalUnit == null)
            {
                Debug.Log("NAL unit type: " + nalUnitType);
 
                byte[] nalUnitHeader = new byte[] { 0, 0, 0, 1 };
 
                currentNalUnit = new NalUnit();
                currentNalUnit.type = nalUnitType;
                currentNalUnit.memoryStream.Write(nalUnitHeader, 0, nalUnitHeader.Length);
            }
 
            /// Write this buffer to the current NAL unit stream (an aggregation packet's units each after a start code, in place of its size):
            for(int at = offset, unitSize; isAggregation && at + 2 < offset + size; at += 2 + unitSize)
            {
                // Sizes are big-endian (0x00 0x0A is 10), clamped to the bytes left so a short
                // last unit stays inside the packet.
                unitSize = System.Math.Min((buffer[at] << 8) | buffer[at + 1], offset + size - at - 2);
                // The first unit follows the start code written on allocation; later ones need
                // their own.
                if(currentNalUnit.memoryStream.Length > 4)
                    currentNalUnit.memoryStream.Write(new byte[] { 0, 0, 0, 1 }, 0, 4);
                currentNalUnit.memoryStream.Write(buffer, at + 2, unitSize);
            }
            if(!isAggregation)
                currentNalUnit.memoryStream.Write(buffer, offset, size);
 
            /// If this packet completes the NAL unit, wrap it up and store it for returning:
            if(doesCompleteNalUnit)
            {
                currentNalUnit.presentTime = presentTime;
                completedNalUnit = currentNalUnit;
                // Cleared so the next packet opens a fresh unit with its own start code.
                currentNalUnit = null;
            }
        }
 
        return completedNalUnit;
    }
 
    /// <summary>
    /// Skips past any H.264 RTP headers and signals to the caller if this packet completes an entire NAL unit:
    /// </summary>
    private void ProcessH264Header(
        byte[] buffer,
        ref int offset,
        ref int size,
        out bool doesCompleteNalUnit)
    {
        int skipBytes = 0;
        doesCompleteNalUnit = false;
 
        /// If there is not enough data for a proper header, don't even try to process it:
        if(size < 1)
        {
            return;
        }
 
        var headerType = buffer[offset] & 0x1f;
        
        switch(headerType)
        {
        // A STAP-A packet carries whole units, so it always completes one.
        case 24:    /// STAP-A.
 
            doesCompleteNalUnit = true;
            skipBytes = 1;
            break;
 
        case 25:    /// STAP-B
        case 26:    /// MTAP-16
        case 27:    /// MTAP-24
 
            skipBytes = 3;
            break;
 
        case 28:    /// FU-A
        case 29:    /// FU-B
            {
                if(size < 2)
                    return;
 
                var startBit = buffer[offset + 1] & 0x80;
                var endBit = buffer[offset + 1] & 0x40;
 
                /// If this is the start of a new NAL unit, we frankenstein the payload header and skip
                /// the FU header, rather than skipping past it.
                if(startBit != 0)
                {
                    // On a start fragment, overwrite the FU header with a rebuilt NAL header (F
                    // and NRI bits from the FU indicator, type from the FU header), then skip only
                    // the indicator, so the unit keeps its header. Example: indicator 0x7C and FU
                    // header 0x85 give 0x65.
                    buffer[offset + 1] = (byte)((buffer[offset] & 0xe0) | (buffer[offset + 1] & 0x1f));
                    skipBytes = 1;
                }
                else
                {
                    // Middle and end fragments drop both bytes and append to the unit their start
                    // fragment opened.
                    skipBytes = 2;
                }
 
                doesCompleteNalUnit = (endBit != 0);
 
                break;
            }
 
        default:    /// Nothing special about the header, don't skip it.
 
            doesCompleteNalUnit = true;
            skipBytes = 0;
            break;
        }
 
        offset += skipBytes;
        size -= skipBytes;
    }
 
    public class NalUnit
    {
        public int type;
        public double presentTime;
        public MemoryStream memoryStream = new MemoryStream(8192) ;
    }
}
