using UnityEngine;
public class Hyperlink : MonoBehaviour {

	//Link that will open up in default browser
	public string link = string.Empty;

	// Opens url in default browser
	public void OpenLink()
    {
		Application.OpenURL (link);
	}
}
