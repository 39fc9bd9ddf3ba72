public class GetWifiStrengthReply
{
	public string type;
	public int strength;
   /*
	{
		"type":"get_wifi_strength_response",
		"strength":0
	}
*/
} // class GetWifiStrengthReply
