/// <summary>
/// Holds a reply's type name and numeric status, the shape several responses share.
/// </summary>
public class GenericStatusReply
{
	// {"type":"set_streaming_video_quality_response","status":0}
	// {"type":"take_picture_to_sd_card_response","status": 0}
	// {"type":"toggle_save_video_to_sd_card_response","status":0}
	
	public string type;
	public int status;
}
