/// <summary>
/// Receives each NAL unit completed by a MediaPacketHandler.
/// </summary>
interface INalUnitHandler
{
    void HandleNalUnit(MediaPacketHandler.NalUnit nalUnit);
}
