// Stand-in for the Android plug-in com.pellato.videodecoder.AvcDecoder (H.264 through MediaCodec to a texture): takes access units and hands out one output frame per picture; the picture itself is not drawn.
using System.Collections.Generic;

namespace com.pellato.videodecoder
{
	public class AvcDecoder
	{
		const int textureWasUpdated = 1, outputBufferWasDequeued = 2, outputBufferWasDrawn = 4;

		bool isPrepared;
		readonly Queue<long> outputFrames = new Queue<long>();

		public bool prepareDecoder(int width, int height, byte[] sequenceParameterSet, byte[] pictureParameterSet)
		{
			isPrepared = width > 0 && height > 0 && sequenceParameterSet.Length > 4 && pictureParameterSet.Length > 4;
			return isPrepared;
		}

		public bool submitElementaryStreamData(byte[] data, int offset, int length, long presentTimeUs)
		{
			if (!isPrepared || length <= 4 || offset + length > data.Length)
				return false;
			// A picture is a coded slice (NAL types 1..5) after the 4-byte start code.
			int type = data[offset + 4] & 0x1f;
			if (type >= 1 && type <= 5)
			{
				lock (outputFrames)
					outputFrames.Enqueue(presentTimeUs);
			}
			return true;
		}

		public int updateTexture()
		{
			lock (outputFrames)
			{
				if (outputFrames.Count == 0)
					return 0;
				outputFrames.Dequeue();
			}
			return textureWasUpdated | outputBufferWasDequeued | outputBufferWasDrawn;
		}

		public void releaseDecoder()
		{
			isPrepared = false;
			lock (outputFrames)
				outputFrames.Clear();
		}
	}
}
