public class DownloadFileFinishReply
{
	public string type;
	public int status; // 0 = ok, 1 = error
	public int port;
	public string filename;
	public int tag; // tag is the communication channel session and seed for videos on SVPoseidonX
}
