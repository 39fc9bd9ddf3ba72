/*
 * At Start, sets the RectTransform's height to its current width, making it square.
 */
using UnityEngine;

public class MatchHeightWithWidthUI : MonoBehaviour
{
	void Start ()
	{
		var trans = GetComponent<RectTransform>();
		if (trans)
		{
			trans.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, trans.rect.width);
		}
	}
}
