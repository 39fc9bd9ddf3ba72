/*
 * Reads the raw power telemetry every frame, maps it to a percentage and a bar level, and shows
 * the percentage text with exactly one bar object active. The shown percentage can only fall. It
 * goes back to 100 once it reaches 0, or when checking starts five seconds after Start. A
 * low-battery warning fires only after checking has started. Pro mode can warn more than once as
 * the threshold steps down; otherwise it warns once.
 */
using UnityEngine;
using UnityEngine.UI;

public class BatteryIndicatorUI : MonoBehaviour
{
	public bool UseTextMeshPro;
	public GameObject[] indicationGameObjects;
	public Text percent;
	public Text percentIcon;
	public TMPro.TextMeshProUGUI percentPro;
	public TMPro.TextMeshProUGUI percentIconPro;

	public bool isPro = false;

    private int min;
    private int max;
    public int checkPercentage = 20;

	public GameObject batteryWarning;

	public Color green;
	public Color orange;
	public Color red;

	private float m_LastValue = 100;

	public NotificationQueue notificationQueue;
	private bool checkBattery = false;

	// Use this for initialization
	void Start ()
	{
		Invoke ("StartCheckingBattery", 5);
	    if (isPro)
	    {
	        min = 33;
	        max = 41;
	        checkPercentage = 21;
	        // Pro mode looks up each raw step below max in this table: raw 41 gives 100, raw 38
	        // gives 60, and raw 33 or lower is clamped to index 8, which gives 0.
	        percentages = new[] { 100f, 86f, 73f, 60f, 56f, 33f, 20f, 10f, 0f };
	    }
	    else
	    {
	        min = 33;
	        max = 41;
            checkPercentage = 20;
            percentages = null;
        }
	}

    private float[] percentages;
	
	// Update is called once per frame
	void Update () 
	{
	    short rawTelemetryVal = JSONInstance.GetInstance().Telemetry_Power;
	    var perct = Mathf.InverseLerp(min, max, rawTelemetryVal);
	    // The bar index runs from 0 to 3 and reaches 3 only at max, so at least four indication
	    // objects are needed.
	    float indicationLevelFloat = Mathf.Lerp(0.0f, 3.0f, perct);
        float percentage;
	    if (percentages == null)
	    {
	        percentage = Mathf.Lerp(0.0f, 100.0f, perct);
	    }else
	    { 
            percentage = percentages[Mathf.Clamp(max - rawTelemetryVal, 0, percentages.Length - 1)];
        }
	    // Keeps the lowest value seen so far, so a rising reading never raises the display.
	    if (percentage >= m_LastValue)
	    {
	        percentage = m_LastValue;
	    }
	    else
	    {
	        m_LastValue = percentage;
	    }
	    if (m_LastValue <= 0)
	    {
	        m_LastValue = 100;
	    }
        
        
		int indicationLevelInt = (int)indicationLevelFloat;

		if (UseTextMeshPro) {
			percentPro.text = "" + (int)percentage + "%";

			if (isPro) {
				if (percentage >= 50) percentPro.color = green;
				if (percentage < 50) percentPro.color = orange;
				if (percentage < 20) percentPro.color = red;

				percentIconPro.color = percentPro.color;
			}
		} else {
			percent.text = "" + (int)percentage + "%";

			if (isPro) {
				if (percentage >= 50) percent.color = green;
				if (percentage < 50) percent.color = orange;
				if (percentage < 20) percent.color = red;

				percentIcon.color = percent.color;
			}
		}

		foreach (var go in indicationGameObjects) 
		{
			go.SetActive(false);
		}

		indicationGameObjects[indicationLevelInt].SetActive(true);

		// In pro mode the threshold goes 21, 11, 1, -9, giving at most three warnings. Otherwise
		// it becomes 0, which no percentage falls below.
		if (checkBattery && percentage < checkPercentage && batteryWarning != null && JSONInstance.GetInstance ().TelemetryValid) 
		{
			Debug.Log ("Battery warning " + percentage + " < " + checkPercentage);
			if (notificationQueue) {
				notificationQueue.Add (batteryWarning, 10);
			} else {
				batteryWarning.SetActive (true);
			}
            
			if (isPro) {
				checkPercentage -= 10;
			} else {
				checkPercentage = 0;
			}
		}
	}

	public void StartCheckingBattery ()
	{
		checkBattery = true;
		m_LastValue = 100;
	}
}
