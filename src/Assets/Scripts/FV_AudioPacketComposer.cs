/*
 * Buffers audio packets and passes them to listeners when Update is called. HandleAudioPacket
 * copies each slice into its own array and queues it under a lock. Update takes the whole queue in
 * one lock, then gives each packet to every listener in arrival order. Reset drops anything still
 * waiting.
 */
using System;
using System.Collections;
using System.Collections.Generic;

class FV_AudioPacketComposer
{
	public List<IFV_AudioPacketHandler> audioPacketListeners = new List<IFV_AudioPacketHandler>();
	private Queue<FV_AudioPacket> packetQueue = new Queue<FV_AudioPacket>();

	private class FV_AudioPacket
	{
		public byte[] data;
		public double timestamp;
		
		public FV_AudioPacket(byte[] data, double timestamp)
		{
			this.data = data;
			this.timestamp = timestamp;
		}
	}

	public void HandleAudioPacket(byte[] packetBuffer, int start, int length, double timestamp)
	{
		// Gives the queued packet its own array, so later writes to packetBuffer don't change it.
		byte[] copiedPacket = new byte[length];

		Array.Copy(packetBuffer, start, copiedPacket, 0, length);

		FV_AudioPacket newPacket = new FV_AudioPacket(copiedPacket, timestamp);

		lock (packetQueue)
		{
			packetQueue.Enqueue(newPacket);
		}
	}
	
	public void Update()
	{
		FV_AudioPacket[] packets = null;
		
		lock (packetQueue)
		{
			if (packetQueue.Count > 0)
			{
				// Taking a copy and clearing lets the listeners run outside the lock. Packets
				// added during delivery wait for the next Update.
				packets = packetQueue.ToArray();
				packetQueue.Clear();
			}
		}
		
		if (packets != null)
		{
			foreach (var packet in packets)
			{
				foreach (var listener in audioPacketListeners)
				{
					listener.HandleAudioPacket(packet.data, packet.timestamp);
				}
			}
		}
	}
	
	// Used if audio packets are received without a video context
	public void Reset()
	{
		lock (packetQueue)
		{
			packetQueue.Clear();
		}
	}
}
