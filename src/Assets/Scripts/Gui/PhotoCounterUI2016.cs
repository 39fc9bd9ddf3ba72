/*
 * Each frame shows a two-digit photo count from the live view controller type that the serialized
 * Version selects, on Text or TextMeshPro. The controller is found by a scene search on every
 * frame. D2 only pads, so counts of 100 or more print in full.
 */
using UnityEngine;
using UnityEngine.UI;

public class PhotoCounterUI2016 : MonoBehaviour
{
	private enum Version {
		is2016,
		is2017,
		isPost2015
	}
	
	public bool UseTextMeshPro;
	public Text countText;
	public TMPro.TextMeshProUGUI countTextPro;
	/// <summary>
	/// Set in the inspector; each value picks the controller type its switch case reads.
	/// </summary>
	[SerializeField] private Version m_Version;

	
	void Update()
	{
		switch (m_Version) {
			case Version.is2016:
				int count = FindObjectOfType<LiveView2016Controller> ().photoNumber;
				
				if (UseTextMeshPro) {
					countTextPro.text = string.Format ("{0:D2}", count); 
				} else {
					countText.text = string.Format ("{0:D2}", count); 
				}
				break;

			case Version.is2017:
					int count2017 = FindObjectOfType<LiveView2017Controller> ().photoNumber;

					if (UseTextMeshPro) {
						countTextPro.text = string.Format ("{0:D2}", count2017); 
					} else {
						countText.text = string.Format ("{0:D2}", count2017); 
					}
					break;

			case Version.isPost2015:
						int countPost2015 = FindObjectOfType<LiveViewPost2015Controller> ().photoNumber;
            
						if (UseTextMeshPro) {
							countTextPro.text = string.Format ("{0:D2}", countPost2015); 
						}
						else {
							countText.text = string.Format ("{0:D2}", countPost2015); 
						}
						break;
		}
	}
}
