/// <summary>
/// Receives each audio packet passed on by an FV_AudioPacketComposer.
/// </summary>
public interface IFV_AudioPacketHandler
{
	void HandleAudioPacket(byte[] packet, double timestamp);
}
