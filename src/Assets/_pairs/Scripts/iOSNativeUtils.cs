using System.Runtime.InteropServices;
using UnityEngine;

public static class iOSNativeUtils
{
	[DllImport("__Internal")]
	static extern string _HG_GetBuildNumber();

	// The bundle's build number (CFBundleVersion) on iOS; elsewhere the application version.
	public static string HG_GetBuildNumber()
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			return _HG_GetBuildNumber();
		}
		return Application.version;
	}
}
