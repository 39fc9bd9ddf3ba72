/// <summary>
/// What the capture button of LiveRecordingController does.
/// </summary>
public enum CaptureMode
{
	Video,
	Photo
}
