/// <summary>
/// The H264 decoder used by FV_MoviePlayer: the same Android decoder wrapper as OV_AvcDecoder
/// (ReportFlags included).
/// </summary>
public class FV_AvcDecoder : OV_AvcDecoder
{
}
