/*
 * Shows SD card state from JSONInstance telemetry. Each frame it enables telemetry, requests SD
 * space about once a second, and reads the free percent and total space under the SD lock. A total
 * of -1 shows the no-card icon. Otherwise it shows the percent and, after more than two seconds
 * without a "Connecting" object, sets the static SDFull flag when free space is below 1%.
 */
using UnityEngine;
using UnityEngine.UI;

public class SDInidcatorUI : MonoBehaviour
{
	public bool UseTextMeshPro;
	public Text space;
	public TMPro.TextMeshProUGUI spacePro;
	public GameObject offWhenRemoved;
	public GameObject sdCard;
	public GameObject noSDCard;
	public static bool SDFull = false;

	private float SDTimer = 0;
	/// <summary>
	/// This only accumulates while connected and is never reset, so once it passes 2 s the fullness
	/// check runs every frame.
	/// </summary>
	private float TimeForSpaceCheck = 0;

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		JSONInstance manager = JSONInstance.GetInstance ();
		SDTimer += Time.deltaTime;
		if (SDTimer >= 1.0f)
		{
			SDTimer = 0;
			manager.Call_getSDSpace();
		}
		manager.DoTelemetry = true;

		int tSpace, tTotalSpace;
		lock (manager.SDSpaceLock)
		{
			tSpace = manager.Telemetry_SDSpace_FreeSpacePercent;
			tTotalSpace = manager.Telemetry_SDSpace_TotalSpace;
		}

		if (tTotalSpace == -1)
		{
			sdCard.SetActive(false);
			noSDCard.SetActive(true);
			offWhenRemoved.SetActive(false);
		}
		else
		{
			if (UseTextMeshPro) {
				spacePro.text = tSpace.ToString () + "%";
			} else {
				space.text = tSpace.ToString() + "%";
			}

			noSDCard.SetActive(false);
			sdCard.SetActive(true);
			offWhenRemoved.SetActive(true);
			if (GameObject.Find("Connecting") == null)
			{
				TimeForSpaceCheck += Time.deltaTime;
				if (TimeForSpaceCheck > 2.0f)
				{
					if (tSpace < 1)
					{
						SDFull = true;
					}
					else
					{
						SDFull = false;
					}
				}
			}
		}
	}
}
