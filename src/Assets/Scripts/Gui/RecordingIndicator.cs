/*
 * Drives a recording indicator from LiveViewPost2015Controller.doRecord. While recording, it adds
 * frame time to an elapsed timer shown as mm:ss. When the flag changes, it either activates the
 * listed objects and runs the animator, or hides them, freezes the animator and resets the timer
 * text to 00:00. Start calls Stop so the indicator begins hidden. Reset fills in the controller,
 * every child object and the animator.
 */
using UnityEngine;
using UnityEngine.UI;

public class RecordingIndicator : MonoBehaviour
{
	[SerializeField] private LiveViewPost2015Controller m_LiveViewPost2015Controller;
	[SerializeField] private GameObject[] m_ActiveOnRecording;
	[SerializeField] private Text m_RecordTimeText;
	[SerializeField] private Animator m_Animator;
    
	private bool m_IsRecording;
	private float m_RecordingTime;

	private void Start()
	{
		Stop();
	}
    
	private void Update()
	{
		bool isRecording = m_LiveViewPost2015Controller.doRecord;
		if (isRecording)
		{
			m_RecordingTime += Time.deltaTime;
			// For example, 125.4 seconds gives min 2 and sec 5, shown as "02:05".
			int sec = Mathf.FloorToInt(m_RecordingTime % 60);
			int min = Mathf.FloorToInt(m_RecordingTime / 60);
			string rtime = min.ToString("d2") + ":" + sec.ToString("d2");
			if (m_RecordTimeText)
			{
				m_RecordTimeText.text = rtime;
			}
		}
        
		// Acting only on a change avoids toggling the objects and the animator every frame.
		if (isRecording != m_IsRecording)
		{
			if (isRecording)
			{
				Play();
			}
			else
			{
				Stop();
			}
		}
        
		m_IsRecording = isRecording;
        
	}

	private void Play()
	{
		for (int i = 0; i < m_ActiveOnRecording.Length; i++)
		{
			m_ActiveOnRecording[i].SetActive(true);
		}
		m_Animator.speed = 1f;
		m_Animator.enabled = true;
        
		m_IsRecording = true;
	}
    
	private void Stop()
	{
		for (int i = 0; i < m_ActiveOnRecording.Length; i++)
		{
			m_ActiveOnRecording[i].SetActive(false);
		}
		m_Animator.speed = 0f;
		m_Animator.enabled = false;

		m_RecordingTime = 0f;
		if (m_RecordTimeText)
		{
			m_RecordTimeText.text = "00:00";
		}
		m_IsRecording = false;
	}

	private void Reset()
	{
		m_LiveViewPost2015Controller = FindObjectOfType<LiveViewPost2015Controller>();
		m_ActiveOnRecording = new GameObject[transform.childCount];
		for (int i = 0; i < m_ActiveOnRecording.Length; i++)
		{
			m_ActiveOnRecording[i] = transform.GetChild(i).gameObject;
		}
		m_Animator = GetComponent<Animator>();
	}
}
