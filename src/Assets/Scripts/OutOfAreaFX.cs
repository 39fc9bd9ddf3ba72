/*
 * Draws an interference overlay whose UV offset jumps to a random point every frame. It fades in
 * while the Control object is in RadioController's warning zone and fades out in the safe zone.
 * Out of range, it shows resetString, plays one error sound and sets Reset.failSafe. The sound
 * re-arms only after a return to the safe zone.
 */
using UnityEngine;
using UnityEngine.UI;

public class OutOfAreaFX : MonoBehaviour 
{
	private RawImage rawImage;
	private CanvasGroup canvas;
	private Vector2 uv;
	private RadioController radioController;
	public Text text;
	[Multiline]
	public string resetString;
	private string defaultText;
	private Reset reset;
	private bool playSFX = true;
	public bool isVideoChallenge;
	public GameObject fixedCam;

	void Start () 
	{
		// The starting text is kept so that the safe zone can restore it after resetString
		// replaces it.
		defaultText = text.text;
		rawImage = GetComponent<RawImage>();
		canvas = GetComponent<CanvasGroup>();
		radioController = FindObjectOfType<RadioController>();
		reset = FindObjectOfType<Reset>();
	}
	
	void Update () 
	{
		uv = new Vector2(Random.value, Random.value);
		rawImage.uvRect = new Rect(uv, new Vector2(1f, 1f));

		if (radioController != null) 
		{
			Control control = FindObjectOfType<Control> ();

			if (control != null) 
			{
				// The three zone checks are separate ifs, so overlapping zones can all act in one
				// frame.
				if (radioController.WarningZone (control.transform.position)) 
				{
					if (canvas.alpha < 1f) 
					{
						// At one unit per second, alpha goes from 0 to 1 in about a second.
						canvas.alpha += 1f * Time.deltaTime;
					}
				}

				if (radioController.SafeZone (control.transform.position)) 
				{
					text.text = defaultText;
					playSFX = true;

					if (canvas.alpha > 0f) 
					{
						canvas.alpha -= 1f * Time.deltaTime;
					}
				}

				if (radioController.OutOfRange (control.transform.position)) 
				{
					text.text = resetString;

					if (playSFX) 
					{
						if (FindObjectOfType<TXAudioController> ()) 
						{
							FindObjectOfType<TXAudioController> ().gSfxErrFailSafe ();
						}
						playSFX = false;

						if (reset != null) 
						{
							reset.failSafe = true;
						}
					}
				}
			}
		}
	}
}
