/*
 * Each frame, in the editor too, colours every Outline on this object evenly along a gradient,
 * with the first outline at its start and the last at its end.
 */
using UnityEngine;
using UnityEngine.UI;

// helper class to edit outline gradient
[RequireComponent(typeof(Outline))]
[DisallowMultipleComponent]
[ExecuteInEditMode]
public class MultipleOutlineHelper : MonoBehaviour
{
	[SerializeField]
	Gradient m_Gradient;

	Outline[] m_Outlines;

	void Start()
	{
		m_Outlines = GetComponents<Outline>();
	}
	void Update()
	{
		if(m_Outlines == null || m_Outlines.Length == 0)
			m_Outlines = GetComponents<Outline>();

		for(int i = 0; i < m_Outlines.Length; i++)
		{
			// With three outlines, t is 0, 0.5 and 1; a single outline takes the gradient's start.
			float t = m_Outlines.Length > 1 ? (float)i / (float)(m_Outlines.Length - 1) : 0f;
			m_Outlines[i].effectColor = m_Gradient.Evaluate(t);
		}
	}
}
