/*
 * On start, shows the build number from the native iOS helper as "Build: " text.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuildNumberDisplay : MonoBehaviour 
{
	public Text text;

	void Start () 
	{
		string buildNumberPlist = iOSNativeUtils.HG_GetBuildNumber();
		text.text = "Build: " + buildNumberPlist;
	}
}
