/*
 * Switches the label to "Loading..." once GoToLevel.hasChangedScene is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class Loading : MonoBehaviour 
{
	public Text text;

	void Update()
	{
		if(GoToLevel.hasChangedScene)
			text.text = "Loading...";
	}

}
