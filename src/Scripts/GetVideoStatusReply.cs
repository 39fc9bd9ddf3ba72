public class GetVideoStatusReply
{
	public string type;
	public int wdr;
	public int mirror;
	public int flip;
	public int fps; // 8-15 fps (10 = better quality, worse framerate, 15 = worse quality, better framerate)
	public int bitrate; // 20480 - 1040384 (240p 1mbps, 720p 2Mbps, 1080p 5-10Mbps)
	public int resolution; // 0 = 240p, 1 = 720p, 2 = 1080p 

	public int capability;
	public int usbdclassmode; // webcam or automatic mode (was an experimental feature never implemented, default is 0 meaning automatic)
	public int gop; // frame rate multiplier (default 30)
	public int pre_ext_pframe_num; // (was an experimental feature never implemented, default is 1 on 720p, 0 on 1080p)
	public int pre_ext_qp_range; // (was an experimental feature never implemented, default is 0)
	public int pre_ext_qp_max; // (was an experimental feature never implemented, default is 0)
	public int pre_ext_upper_pframe; // (was an experimental feature never implemented. Read if usbdclassmode = 0, then 120p = 43, 720 p = 125, 1080p = 182 ) 
	public int pre_ext_upper_pframe_dup1; // (was an experimental feature never implemented, always the same as pre_ext_upper_frame)
	public int pre_qp_max; // (video quality, list says should be in range 0 to 51, and varies with resolution. Seen values = 0, 30, 35, 36) 
	public int pre_qp_min; // (video quality, list says should be lower bound from 0-51, maybe above pre_qp_max)
	public int resume; // (was an experimental feature never implemented, default is 0)
	public int suspend; // (was an experimental feature never implemented, default is 0)

	/*
	Example Response  
	type : "video_get_status_response"
	wdr : 0
	mirror : 0
	flip : 0
	fps : 15
	bitrate : 5132775
	resolution : 2
	pre_ext_pframe_num : 1
	pre_ext_qp_range : 0
	pre_ext_qp_max : 0
	pre_ext_upper_pframe : 0
	pre_ext_upper_pframe_dup1 : 0
	pre_qp_max : 0
	pre_qp_min : 0
	resume : 0
	suspend : 0
	usbdclassmode : 0
	gop : 30
	capability : 8
	*/
}
