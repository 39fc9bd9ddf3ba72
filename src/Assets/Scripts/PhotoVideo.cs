/// <summary>
/// Two values: Photo is 0 and Video is 1.
/// </summary>
public enum PhotoVideo
{
    Photo,
    Video
}
