// Stand-in for Unity's UnityEngine.Ping: an ICMP echo on a worker thread; isDone once a reply came or the echo failed (time -1).
using System.Threading;

namespace UnityEngine
{
	public sealed class Ping
	{
		volatile bool done;
		volatile int ms = -1;
		public string ip { get; private set; }
		public bool isDone { get { return done; } }
		public int time { get { return ms; } }

		public Ping(string address)
		{
			ip = address;
			new Thread(() =>
			{
				try
				{
					// Host names resolve here; Unity's Ping takes an IP address.
					var reply = new System.Net.NetworkInformation.Ping().Send(address, 2000);
					if (reply.Status == System.Net.NetworkInformation.IPStatus.Success) ms = (int)reply.RoundtripTime;
				}
				catch (System.Exception) { }
				done = true;
			}) { IsBackground = true }.Start();
		}
	}
}
