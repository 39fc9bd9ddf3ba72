public class DownloadFileReply
{
	public string type;
	public int status; // 0 = ok, 1 = error
	public int port;
	public int filesize;
	public int tag; // tag is the communication channel session and seed for videos on SVPoseidonX
}
