using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// http://en.wikipedia.org/wiki/G.711
/// http://www.jatit.org/distributed-computing/PTSP%20Lecture%20Notes/Lecture2/A%20LAW%20CODING.pdf
/// </summary>
class FV_ALawAudioPlayer : IFV_AudioPacketHandler
{
	
	/// <summary>
	/// Packets are dropped rather than buffered while isPlaying is false, so nothing stale plays
	/// when it is set back to true.
	/// </summary>
	private const int aLawSampleRate = 8000;
	private int audioOutputSampleRate; // Usually 48000
	public bool isPlaying = true;

	private Queue<byte[]> packetQueue = new Queue<byte[]>();

	public FV_ALawAudioPlayer()
	{
		audioOutputSampleRate = AudioSettings.outputSampleRate;
	}

	// Real-time audio since audio and video are serialised for transmission
	// but need to be separated for playback
	public void HandleAudioPacket(byte[] packet, double timestamp)
	{
		if (!isPlaying)
		{
			return;
		}

		lock (packetQueue)
		{
			packetQueue.Enqueue(packet);
		}
	}
	
	private byte[] DequeuePacket()
	{
		byte[] packet = null;

		// Both enqueue and dequeue lock the same queue, so packets may arrive on one thread and be
		// read on another. Returns null when the queue is empty.
		lock (packetQueue)
		{
			if (packetQueue.Count > 0)
			{
				packet = packetQueue.Dequeue();
			}
		}

		return(packet);
	}
	
	// http://archive.fo/sfbIU
	private static Int16 ALawDecode(byte alaw)
	{
		// Current chip firmware inverts alaw bits when encoding
		// (XOR with 1101 0101), so we have to do the same here
		// to decode the signal
		alaw ^= 0xD5;

		var sign = alaw & 0x80;
		var exponent = (alaw & 0x70) >> 4;
		int pcm = alaw & 0xF;
		
		// Worked values after the XOR: exponent 0 with mantissa 0 gives 8; exponent 1 gives 264;
		// exponent 2 gives 528. The largest value, exponent 7 with mantissa 15, gives 504 << 6 =
		// 32256, which fits in Int16.
		pcm <<= 4;
		pcm += 8;
		
		if (exponent != 0) {
			pcm += 256;
		}
		
		if (exponent > 1)
		{
			pcm <<= exponent - 1;
		}
		
		pcm = sign == 0 ? pcm : -pcm;
		return((Int16)pcm);
	}
}
