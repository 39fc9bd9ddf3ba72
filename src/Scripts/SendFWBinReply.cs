/// <summary>
/// Plain reply holder with a type, a status code and a port number.
/// </summary>
public class SendFWBinReply
{
	public string type;
	public int status; // 0 = ok, 1 = error
	public int port;
}
