/// <summary>
/// Receives each NAL unit completed by an FV_MediaPacketHandler.
/// </summary>
public interface IFV_NalUnitHandler
{
	void HandleFV_NalUnit(FV_MediaPacketHandler.FV_NalUnit nalUnit);
}
