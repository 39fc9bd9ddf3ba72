using UnityEngine;

/// <summary>
/// Collects together all the data being passed from the media packet handler to 
/// save to file. Can be attached as a NAL unit handler. Also handles any audio
/// packets received passed in - these are sent to the multiplexer as well.
/// </summary>
class FV_MovieFileWriter : IFV_NalUnitHandler, IFV_AudioPacketHandler
{
	public enum EState
	{
		Closed,
		Writing,
		Ending,
	}
	public EState state {get; private set;}

	private FV_AvcMuxer muxer;

	public void Open(
		string filename, 
		byte[] sequenceParameterSet, 
		byte[] pictureParameterSet, 
		int width, 
		int height, 
		bool doesAutoExport)
	{
		if (state == EState.Closed)
		{
			muxer = new FV_AvcMuxer();
			muxer.PrepareMuxer(
				filename, 
				width, 
				height, 
				sequenceParameterSet, 
				pictureParameterSet, 
				doesAutoExport);
			state = EState.Writing;
		}
	}

	// IFV_NalUnitHandler
	public void HandleFV_NalUnit(FV_MediaPacketHandler.FV_NalUnit nalUnit)
	{
		if (state != EState.Writing)
			return;

		// Skip NAL unit types 7, 8 and 12
		if (nalUnit.type != 0x7 && nalUnit.type != 0x8 && nalUnit.type != 0xc)
			muxer.SubmitElementaryStreamData(nalUnit.dataArray, nalUnit.dataStart, nalUnit.dataLength, nalUnit.presentTime, nalUnit.isSyncFrame);
	}
	
	// IFV_AudioPacketHandler
	public void HandleAudioPacket(byte[] packet, double timestamp)
	{
		if (state == EState.Writing)
		{
			muxer.SubmitAudioData(packet, timestamp);
		}
	}
	
	public void SignalEnd()
	{
		if (state == EState.Writing)
		{
			state = EState.Ending;
			muxer.onEnded += HandleMuxerEnded;
			muxer.SignalEnd();
		}
	}
	
	private void HandleMuxerEnded(bool didEndWell)
	{
		if (state == EState.Ending)
		{
			muxer.onEnded -= HandleMuxerEnded;
			muxer = null;
			
			state = EState.Closed;
			
			Debug.Log("HandleMuxerEnded");
		}
	}
}
