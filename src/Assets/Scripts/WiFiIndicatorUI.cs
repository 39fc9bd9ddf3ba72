/*
 * Shows signal-strength bars from the JSONInstance singleton's telemetry. Update adds up frame
 * time and, about once a second, runs the link path, or the GPS path when isGPS is set. Both paths
 * map a strength reading onto one entry of indicationGameObjects and hide the rest. The GPS path
 * also colours the bars and satellite count by how many satellites are seen, and writes a GPS Hold
 * label, using Text or TextMeshPro according to UseTextMeshPro.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class WiFiIndicatorUI : MonoBehaviour {
	public bool UseTextMeshPro = false;

	private const float MAX_TIME = 1;

	private float m_Timer;

	public GameObject[] indicationGameObjects;

	public bool isGPS;
	public Color green = new Color(0,1,0);
	public Color orange = new Color(1,.65f,0);
	public Color red = new Color(1,0,0);

	public Text gpsSats;
	public TextMeshProUGUI gpsSatsPro;
	public Text text;
	public TextMeshProUGUI textpro;

	// Use this for initialization
	void Start () {
	}

	void UpdateAtIntervals(){
		if (indicationGameObjects == null)
			return;

		if(JSONInstance.GetInstance()!=null){
			// modular version for both droid and GR
			float strength01 = Mathf.InverseLerp(160,255,JSONInstance.GetInstance().Telemetry_Strength);
			// InverseLerp clamps, so readings of 160 or below give level 1 and 255 gives 4. For
			// example, 207.5 gives 0.5, then 2.5, and RoundToInt rounds that to the even 2. Only
			// indices 1 to 4 are used, so the array needs at least five entries.
			float indicationLevelFloat = Mathf.Lerp(1f, 4f, strength01);
			int indicationLevelInt = Mathf.RoundToInt(indicationLevelFloat);

			foreach(var go in indicationGameObjects){
				go.SetActive(false);
			}
			indicationGameObjects[indicationLevelInt].SetActive(true);
		}
		// Once the Droid is paired, it will no longer auto-connect to the GR's WiFi network
		else if(WiFiManager.WiFiIsConnected()){
			foreach (var go in indicationGameObjects){
				go.SetActive(true);
			}
		}else{
			foreach(var go in indicationGameObjects){
				go.SetActive(false);
			}
		}
	}
    
	void UpdateGPS(){
		JSONInstance jsonInstance = JSONInstance.GetInstance();

        if (jsonInstance != null)
		{
			if(UseTextMeshPro)
			{
				if(gpsSatsPro!=null)
				{
					gpsSatsPro.text = jsonInstance.Telemetry_GPS_NumSats.ToString();
				}	
			}
			else
			{
				if(gpsSats!=null)
				{
					gpsSats.text = jsonInstance.Telemetry_GPS_NumSats.ToString();
				}	
			}

			// modular version for both droid and GR
			float strength01 = Mathf.InverseLerp(15,255,jsonInstance.Telemetry_GPS_Strength);
			float indicationLevelFloat = Mathf.Lerp(1f, 4f, strength01);
			int indicationLevelInt = Mathf.RoundToInt(indicationLevelFloat);

			foreach(var go in indicationGameObjects){
				int numSats = jsonInstance.Telemetry_GPS_NumSats;
				go.SetActive(false);
				Color textColor;
				bool isGPSHoldActive = false;
				// Colour by satellites: StreamingGPS is white, 10 or more green, 5 to 9 orange,
				// below 5 red. Hold is ON only with at least 5 satellites and takeoff state 2.
				if(ConnectedDroneType.type==ConnectedDroneType.EType.StreamingGPS){
					textColor = Color.white;
				}else{
					if(numSats>=5){
						if(numSats>=10){
							textColor = green;
						}else{
							textColor = orange;
						}
                    
						if (jsonInstance.Telemetry_TakeoffState == 2)
						{
							isGPSHoldActive = true;
						}
					}
					else{
						textColor = red;
					}
				}

				if (UseTextMeshPro ? textpro != null : text != null)
				{
					if (isGPSHoldActive)
					{
						if (UseTextMeshPro)
						{
							textpro.text = "GPS Hold: ON";
							textpro.color = green;
						}
						else
						{
							text.text = "GPS Hold: ON";
							text.color = green;
						}
					}
					else
					{
						if (UseTextMeshPro)
						{
							textpro.text = "GPS Hold: OFF";
							textpro.color = red;
						}
						else
						{
							text.text = "GPS Hold: OFF";
							text.color = red;
						}
					}
				}

				// Passing true finds the Image even though go was just deactivated.
				go.transform.GetComponentInChildren<Image>(true).color = textColor;
				if (UseTextMeshPro)
				{
					if(gpsSatsPro!=null)
						gpsSatsPro.color = textColor;
				}
				else
				{
					if(gpsSats!=null)
						gpsSats.color = textColor;
				}
			}
			indicationGameObjects[indicationLevelInt].SetActive(true);
		}
	}
	// Update is called once per frame
	void Update () {
		m_Timer += Time.deltaTime;
		if (m_Timer >= MAX_TIME)
		{
			if (!isGPS)
			{
				UpdateAtIntervals();
			}
			else
			{
				UpdateGPS();
			}
			// The modulo keeps the overshoot, so 1.3 s leaves 0.3 s toward the next tick.
			m_Timer %= MAX_TIME;
		}
	}
}
