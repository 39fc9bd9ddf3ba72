using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This takes packets of data from the RTP receiver and passes them to a NAL unit compiler.
/// When a completed NAL unit has been formed an event is triggered and listeners can then
/// process this unit in whatever way they need. A NAL unit represents one complete H264 frame
/// (it is actually much more than just a frame, but for the drone this is a 
/// considered sufficient definition).
/// </summary>
public class FV_MediaPacketHandler
{
	public enum EMissingPacketsBehaviour
	{
		CarryOnRegardless,
		AvoidSubmittingIncompletePackets,
		WaitForNextSyncFrame
	}
	public EMissingPacketsBehaviour missingPacketsBehaviour;
	
	private enum EState
	{
		BetweenFrames,	// At start or when last packet was end of NAL unit and we're waiting for a start bit
		CompilingFrame,	// Have a start bit and are compiling an NAL unit
		SkippingPacketsAtEndOfIncompleteFrame	// Have missed a packet somewhere in the middle of a NAL unit (indicated by the incomplete start bit), so we should skip these (not submit them)
	}
	private EState state = EState.BetweenFrames;
	
	private bool isWaitingForSyncFrame = false;
	private bool hasHandledPacket = false;
	
	private FV_NalUnit currentNalUnit = null;
	private MemoryStream currentNalUnitMemoryStream = null;

	public FV_MediaPacketHandler()
	{
	}

	/// <summary>
	/// Received a packet of data that is part of some H264 elementary stream
	/// </summary>
	/// <param name="buffer">Data within the packet (only use up to 'size')</param>
	/// <param name="offset">Where the data within the packet actually begins (i.e. not including the header)</param>
	/// <param name="size">How much actual data is in here</param>
	/// <param name="presentTime">When this data should be presented</param>
	/// <param name="hasMissedPackets">true if some packets have been lost between the previous one and this one</param>
	/// <returns>An NAL unit if it has been completed</returns>
	public FV_NalUnit HandleMediaPacket(byte[] buffer, int offset, int size, ushort sequenceNumber, double presentTime, bool hasMissedPackets)
	{
		FV_NalUnit completedUnit = null;
		bool doesStartFrame, doesCompleteFrame;
		
		ProcessH264Header(buffer, ref offset, ref size, out doesStartFrame, out doesCompleteFrame);
		
		// Check for this packet being the first one handled.
		// If it has no 'start' we had missed the first start at the start of reception.
		// We need to set a flag that means we've missed packets at the end of incomplete frames.
		if (hasHandledPacket == false)
		{
			// Take care of the waiting for sync frame concept in here so it happens only once
			if (missingPacketsBehaviour == EMissingPacketsBehaviour.WaitForNextSyncFrame)
				isWaitingForSyncFrame = true;
			
			// If this packet did not have a strart bit we have definitely missed packets
			if (doesStartFrame == false)
				hasMissedPackets = true;
			
			hasHandledPacket = true;
		}
		
		// Handle missed packets according to the specified response
		if (hasMissedPackets && missingPacketsBehaviour != EMissingPacketsBehaviour.CarryOnRegardless)
		{
			state = EState.SkippingPacketsAtEndOfIncompleteFrame;
			
			if (missingPacketsBehaviour == EMissingPacketsBehaviour.WaitForNextSyncFrame)
				isWaitingForSyncFrame = true;
		}
		
		if (size > 0)
		{
			int type = buffer[offset] & 0x1f;
			
			if ((missingPacketsBehaviour == EMissingPacketsBehaviour.CarryOnRegardless && state == EState.BetweenFrames) ||
			    (missingPacketsBehaviour != EMissingPacketsBehaviour.CarryOnRegardless && doesStartFrame))
			{
				state = EState.CompilingFrame;

				byte[] FrameStart = { 0, 0, 0, 1 };
				
				currentNalUnit = new FV_NalUnit();
				currentNalUnit.type = type;
				currentNalUnit.isSyncFrame = (type == 0x5) || (type == 0x7);
				currentNalUnitMemoryStream = new MemoryStream(8192);
				currentNalUnitMemoryStream.Write(FrameStart, 0, FrameStart.Length);
			}
			
			// At this point we should either be starting a new NAL unit (above) or continuing one (this state)
			if (state == EState.CompilingFrame)
			{
				currentNalUnitMemoryStream.Write (buffer, offset, size);
				
				if (doesCompleteFrame)
				{
					currentNalUnit.presentTime = presentTime;

					// If we're waiting for a sync frame, then check to see whether this is a sync frame
					if (currentNalUnit.isSyncFrame)
						isWaitingForSyncFrame = false;

					currentNalUnit.dataArray = currentNalUnitMemoryStream.ToArray();
					currentNalUnit.dataStart = 0;
					currentNalUnit.dataLength = currentNalUnit.dataArray.Length;
					
					if (isWaitingForSyncFrame == false)
						completedUnit = currentNalUnit;
					
					state = EState.BetweenFrames;
					currentNalUnit = null;
					
					currentNalUnitMemoryStream.Close();
					currentNalUnitMemoryStream = null;
				}
			}
		}
		
		return(completedUnit);
	}
	

	/// <summary>
	/// Determines what type of header we have and offsets the start to the useful payload
	/// </summary>
	/// <param name="buffer">Data from the packet</param>
	/// <param name="offset">Where in the buffer we need to start to get the actual payload</param>
	/// <param name="size">How much useful data we have (may be decreased if header included some payload)</param>
	private void ProcessH264Header(byte[] buffer, ref int offset, ref int size, out bool doesStartFrame, out bool doesCompleteFrame)
	{
		int headerSize = 0;
		
		doesCompleteFrame = false;
		doesStartFrame = false;
		
		if (size <= 0)
			return;
		
		switch (buffer[offset] & 0x1f)
		{
		case 24:	// Unsupported: STAP-A
			// Since we're not filtering out SPS we won't really make use of STAP-A packets which are used to package multiple small NAL units into one packet
			headerSize = 1;
			Debug.LogWarning("STAP-A packets not fully supported");
			break;
			
		case 25:	// Unsupported: STAP-B
		case 26:	// Unsupported: MTAP16
		case 27:	// Unsupported: MTAP24
			headerSize = 3;
			Debug.LogWarning("STAP-B, MTAP16 and MTAP24 packets not fully supported");
			break;
			
		case 28:	// FU-A
		case 29:	// FU-B
			if (size < 2)
				return;
			
			int startBit = buffer[offset+1] & 0x80;
			int endBit = buffer[offset+1] & 0x40;
			
			if (startBit != 0)
			{
				doesStartFrame = true;
				
				buffer[offset+1] = (byte)((buffer[offset] & 0xe0) | (buffer[offset+1] & 0x1f));
				
				headerSize = 1;
			}
			else
			{
				headerSize = 2;
			}
			
			doesCompleteFrame = (endBit != 0);
			
			break;
			
		default:	// NAL unit - includes single frame packets like type 5 or 7
			doesStartFrame = true;
			doesCompleteFrame = true;
			headerSize = 0;
			break;
		}
		
		offset += headerSize;
		size -= headerSize;
	}

	public class FV_NalUnit
	{
		public byte[] dataArray;
		public int dataStart;
		public int dataLength;
		
		public int type;
		public double presentTime;
		
		public bool isSyncFrame;
	}
}
