using System;
using UnityEngine;

/// <summary>
/// Collects together all the data being passed from the media packet handler.
/// Can be attached as a NAL unit handler.
/// </summary>
class FV_MoviePlayer : IFV_NalUnitHandler
{
	private FV_AvcDecoder avcDecoder;

	public Action onUpdateVideoTexture;
	public Action onDecoderOutputBufferDequeue;
	public Action onDecoderOutputBufferDraw;
	
	// Adding the 'waiting for sync frame' concept in here so decoder can start on a sync frame rather than just anywhere
	private bool isWaitingForSyncFrame = false;
	private int frameIdx = 0;

	public Texture2D movieTexture
	{
		get
		{
			if (avcDecoder == null)
				return(null);
			else
				return(avcDecoder.movieTexture);
		}
	}

	public void Open(
		byte[] sequenceParameterSet, 
		byte[] pictureParameterSet, 
		int width, 
		int height)
	{
		avcDecoder = new FV_AvcDecoder();
		avcDecoder.PrepareDecoder(
			width, 
			height, 
			sequenceParameterSet, 
			pictureParameterSet);
		
		isWaitingForSyncFrame = true;
	}

	private bool SubmitFrame(FV_MediaPacketHandler.FV_NalUnit nalUnit, double presentTime)
	{
		bool success = false;
		
		if (avcDecoder != null)
			success = avcDecoder.SubmitElementaryStreamData(nalUnit.dataArray, nalUnit.dataStart, nalUnit.dataLength, presentTime);

		return success;
	}
	
	// WARNING
	// presentTime is identical for things that are coming within 1ms of each other. This will
	// cause timed wait on the AVC codec to fail since it thinks the code is not ready to be decoded when
	// two frames have the same timestamp.
	public void HandleFV_NalUnit(FV_MediaPacketHandler.FV_NalUnit nalUnit)
	{
		if (isWaitingForSyncFrame && nalUnit.isSyncFrame)
		{
			Debug.Log("FV_MoviePlayer finished waiting for next sync frame");
			isWaitingForSyncFrame = false;
		}
		
		if (isWaitingForSyncFrame)
		{
			Debug.LogWarning("FV_MoviePlayer not submitting data because waiting for next sync frame");
		}
		else
		{
			// Same test as in the save to file case
			bool doesContainMoreThanJustSPS = nalUnit.type != 0x7 && nalUnit.type != 0x8 && nalUnit.type != 0xc;
			
			if (doesContainMoreThanJustSPS)
			{
				bool success = SubmitFrame(nalUnit, nalUnit.presentTime);
				
				if (!success)
				{
					Debug.LogWarning("FV_MoviePlayer failed to submit data to decoder - now waiting for next sync frame");
					isWaitingForSyncFrame = true;
				}
			}
		}
	}

	public void Update()
	{
		int report = 0;
		
		if (avcDecoder == null)
			return;
		
		// Update() will only return something if a frame is available from the codec.
		report = avcDecoder.UpdateTexture();

		if ((report & FV_AvcDecoder.ReportFlags.unityTextureWasUpdated) != 0 && onUpdateVideoTexture != null)
			onUpdateVideoTexture();
		
		if ((report & FV_AvcDecoder.ReportFlags.decoderOutputBufferWasDequeued) != 0 && onDecoderOutputBufferDequeue != null)
			onDecoderOutputBufferDequeue();
		
		if ((report & FV_AvcDecoder.ReportFlags.decoderOutputBufferWasDrawn) != 0 && onDecoderOutputBufferDraw != null)
			onDecoderOutputBufferDraw();
	}

	public void Close()
	{
		if (avcDecoder != null)
			avcDecoder.ReleaseDecoder();

		avcDecoder = null;
	}
}
