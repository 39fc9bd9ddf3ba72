/*
 * Keeps an mm:ss flight timer. With is2015 set, it just counts up every frame. Otherwise it reads
 * the takeoff state from JSONInstance telemetry under its lock, reusing the last state when
 * telemetry is invalid, and decides whether the craft is flying. While flying, it times the flight
 * and logs it through MavlinkFlightComms. Once flying stops and the controller is no longer
 * recording, it creates one flight log, asks the manager to reset the distance travelled, zeroes
 * the timer and clears the per-flight photo and video counts.
 */
using UnityEngine;
using UnityEngine.UI;

public class FlightTimeUI : MonoBehaviour
{
	public bool UseTextMeshPro;
	public Text timeText;
	public TMPro.TextMeshProUGUI timeTextPro;
	public float flightTime = 0;
	public GameObject exitPrompt;
	public LiveViewPost2015Controller controllerpost2015;
	public MavlinkFlightComms mavlinkComms;
	public bool is2015;
	public bool usePost2015;
	
	private JSONInstance manager;
	private int lastState;
	private bool recording;
	private bool logFlight;

	void Awake()
	{
		// is2015 must already be set when Awake runs, because the manager is only fetched here.
		if (!is2015) {
			recording = false;
			lastState = -1;
			manager = JSONInstance.GetInstance();
		}
	}

	public void TryExit()
	{

	}

	void Update()
	{
		if (is2015) {
			flightTime += 1 * Time.deltaTime;
			int flightTimeInt = (int)flightTime;
			string flightTimeText = string.Format("{0:D2}:{1:D2}", flightTimeInt / 60, flightTimeInt % 60);
			 
			if (UseTextMeshPro) {
				timeTextPro.text = flightTimeText;
			} else {
				timeText.text = flightTimeText;
			}

		} else {
			int state = 0;
			bool flying = false;

			lock (manager.TelemetryLock) {
				if (manager.TelemetryValid) {
					state = manager.Telemetry_TakeoffState;
				
				} else {
					state = lastState;
				}
			}

			// StreamingGPS drones count states 1 and 2 as flying; other types count state 2 and
			// above.
			if (ConnectedDroneType.type == ConnectedDroneType.EType.StreamingGPS)
				flying = (state == 1 || state == 2);
			else
				flying = (state >= 2);

			if (flying) {
				
				recording = true;
				logFlight = true;

			} else {
				
				if (controllerpost2015 != null) {
					if (!controllerpost2015.doRecord) {
						recording = false;
						exitPrompt.SetActive (false);
					}

					// logFlight is cleared here, so one flight produces only one log.
					if (logFlight) {
						logFlight = false;

						if (controllerpost2015 != null) {
							controllerpost2015.CreateFlightLog ();
						}

						manager.resetDistanceTravelled = true;
						flightTime = 0;
					}
				}

				if (controllerpost2015 != null) {
					controllerpost2015.videosTakenDuringFlight = 0;
					controllerpost2015.photosTakenDuringFlight = 0;
				}
			}

			if (mavlinkComms) {
				mavlinkComms.SetIsLogging (logFlight);
			}

			if (recording) {
				flightTime += 1 * Time.deltaTime;
			}

			int flightTimeInt = (int)flightTime;
			// For example, 125 seconds shows as "02:05".
			string flightTimeText = string.Format ("{0:D2}:{1:D2}", flightTimeInt / 60, flightTimeInt % 60);

			if (UseTextMeshPro) {
				timeTextPro.text = flightTimeText;
			} else {
				timeText.text = flightTimeText;
			}

			lastState = state;
		}
	}
}
