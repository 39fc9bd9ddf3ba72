/// <summary>
/// Settings shared by the live video views.
/// </summary>
public static class VideoViewerSettings
{
	/// <summary>
	/// Index into JSONInstance.StreamingQualitySettings.
	/// </summary>
	public static int selectedQualitySetting = 0;
}
