public class StreamVideoReply
{
	public string type;
	public int live;
	public int status;
	public string rtspname;
	/*
	 type: "start_stream_response"
	 live: 1
	 status: 0
	 rtspname: "PoseidonX.4.0"
	*/
	
} // class StreamVideoReply
