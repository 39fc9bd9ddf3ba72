/// <summary>
/// Three values: Photo (0), VideoStatic (1) and VideoFocus (2).
/// </summary>
public enum PhotoType
{
    Photo,
    VideoStatic,
    VideoFocus
}
