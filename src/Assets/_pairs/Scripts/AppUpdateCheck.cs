/*
 * Asks a version service whether a newer app build exists and reports the answer as none, optional
 * or mandatory. StartUpdateAvailableCheck runs a coroutine that downloads the response within two
 * seconds and parses it into the shared static version fields. On success it caches the response
 * in PlayerPrefs, then calls GetResult and the completed callback; on any failure it calls the
 * failed callback instead. CheckAgainstCachedData reuses the last cached response through the same
 * parse-then-GetResult path, and PerformUpdate opens the store page. GetResult also sets
 * mandatoryUpdateIsRequired.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

public class AppUpdateCheck : MonoBehaviour 
{
	public enum EResult
	{
		NoUpdateAvailable,
		OptionalUpdateAvailable,
		MandatoryUpdateAvailable
	}


	public static string versionManagerUrl = "http://203.0.113.10/v1.1/version_check.php?app_id=3&platform_id=2";
	private static string storeUrl = "market://details?id=com.example.droneapp";
	private static string cachedResponsePlayerPrefsKey = "AppUpdateCheck.cachedResponse";

	private static string				minimumVersion;
	private static string				currentVersion;
	private static string				mandatoryUpdate;

	/// <summary>
	/// Non-null only while a check is in flight; StartUpdateAvailableCheck relies on this to refuse
	/// a second concurrent check.
	/// </summary>
	private WWW							updateAvailableCheckWww;

	public System.Action				onUpdateAvailableCheckFailed;
	public System.Action<EResult>		onUpdateAvailableCheckCompleted;


	/// <summary>
	/// Disposes an in-flight request so it does not outlive the component.
	/// </summary>
	void OnDisable()
	{
		if( updateAvailableCheckWww != null )
		{
			updateAvailableCheckWww.Dispose ();
			updateAvailableCheckWww = null;
		}
	}

	/// <summary>
	/// Returns false, without starting anything, while a previous check is still running.
	/// </summary>
	public bool StartUpdateAvailableCheck()
	{
		bool didBegin = false;
		if( updateAvailableCheckWww == null )
		{
			StartCoroutine( UpdateAvailableCheck() );
			didBegin = true;
		}
		return didBegin;
	}

	private IEnumerator UpdateAvailableCheck()
	{
		bool 	wasSuccessful = false;


		bool didTimeout = false;
		updateAvailableCheckWww = new WWW( versionManagerUrl );
		// The request is polled every 0.1 s and abandoned after two seconds, which counts as a
		// failure.
		float downloadTimeoutAt = Time.time + 2f;
		while( !updateAvailableCheckWww.isDone )
		{
			if( Time.time > downloadTimeoutAt )
			{
				didTimeout = true;
				break;
			}
			yield return new WaitForSeconds( 0.1f );
		}

		if( !didTimeout )
		{
			var response = updateAvailableCheckWww.text;

			if( !string.IsNullOrEmpty( response ) )
			{
				wasSuccessful = ParseResponse( response );
				if( wasSuccessful )
				{
					// Only a response that parsed fully is cached, so CheckAgainstCachedData only
					// ever reads replies that passed ParseResponse.
					CacheResponse( response );
				}
			}
		}
		updateAvailableCheckWww.Dispose ();
		updateAvailableCheckWww = null;

		if( wasSuccessful )
		{
			var result = GetResult ();
			if( onUpdateAvailableCheckCompleted != null )
			{
				onUpdateAvailableCheckCompleted( result );
			}
		}
		else
		{
			if( onUpdateAvailableCheckFailed != null )
			{
				onUpdateAvailableCheckFailed();
			}
		}
	}


	private static void CacheResponse( string response )
	{
		PlayerPrefs.SetString( cachedResponsePlayerPrefsKey, response );
	}

	/// <summary>
	/// Expects a JSON array of exactly three strings: the minimum version, the current version, and
	/// a mandatory flag of "0" or "1". Non-string entries read as null and fail validation. The
	/// static fields are overwritten whenever the array has three items, even if validation then
	/// fails.
	/// </summary>
	private static bool ParseResponse( string response )
	{
		bool parsedCorrectly = false;
		List<object> 	resultObj = null;

		Debug.Log( response );

		resultObj = Json.Deserialize( response ) as List<object>;
		if( resultObj != null && resultObj.Count == 3 )
		{
			minimumVersion = resultObj[0] as string;
			currentVersion = resultObj[1] as string;
			mandatoryUpdate = resultObj[2] as string;

			parsedCorrectly = !string.IsNullOrEmpty(minimumVersion) && !string.IsNullOrEmpty(currentVersion) && !string.IsNullOrEmpty(mandatoryUpdate);
			parsedCorrectly &= mandatoryUpdate == "0" || mandatoryUpdate == "1";
		}

		Debug.LogFormat( "minimumVersion={0} currentVersion={1} mandatoryUpdate={2}", minimumVersion, currentVersion, mandatoryUpdate );

		return parsedCorrectly;
	}

	private static EResult GetResult()
	{
		var gameVersion = Application.version;
		// A result of zero or less means the compared version is not newer than the game. For
		// example, game 1.3 against current 1.2.9 gives 2 - 3 = -1.
		bool gameVersionIsNewer = CompareFirmwareVersions( gameVersion, currentVersion ) <= 0;
		bool gameVersionIsNewEnough = CompareFirmwareVersions( gameVersion, minimumVersion ) <= 0;
		bool updateIsMandatory = mandatoryUpdate == "1";

		Debug.Log( gameVersion );

		EResult result;
		// The mandatory flag only matters when the game is behind the current version. A game
		// older than the minimum version is always treated as mandatory.
		if( gameVersionIsNewer )
		{
			// Game is running latest version.
			result = EResult.NoUpdateAvailable;
		}
		else
		if( gameVersionIsNewEnough && !updateIsMandatory )
		{
			// Game is running new-enough version, but an update is available.
			result = EResult.OptionalUpdateAvailable;
		}
		else
		{
			// Game is running an old version that needs upgrading.
			result = EResult.MandatoryUpdateAvailable;
		}

		mandatoryUpdateIsRequired = (result == EResult.MandatoryUpdateAvailable);

		return result;
	}


	public static bool mandatoryUpdateIsRequired { get; private set; }
	
	public static void PerformUpdate()
	{
		Debug.Log( storeUrl );
		Application.OpenURL( storeUrl );
	}

	/// <summary>
	/// Returns false, with result NoUpdateAvailable, when nothing is cached or the cached text
	/// fails to parse.
	/// </summary>
	public static bool CheckAgainstCachedData( out EResult result )
	{
		bool didObtainResult = false;
		var	response = PlayerPrefs.GetString( cachedResponsePlayerPrefsKey, string.Empty );
		result = EResult.NoUpdateAvailable;
		if( !string.IsNullOrEmpty( response ) )
		{
			didObtainResult = ParseResponse( response );
			if( didObtainResult )
			{
				result = GetResult();
			}
		}
		return didObtainResult;
	}

	/// <summary>
	/// Returns a positive value when version2 is newer, a negative value when version1 is newer,
	/// and zero when they are equal. Dot-separated parts are compared in order: numerically when
	/// both parse as integers, otherwise as strings.
	/// </summary>
	private static int CompareFirmwareVersions (string version1, string version2)
	{
		var separator = new char[] { '.' };
		string[] thisComponents = version1.Split (separator);
		string[] that = version2.Split (separator);
		for (int i = 0; i < Mathf.Min (thisComponents.Length, that.Length); i++) 
		{
			string thisComponent = thisComponents[i];
			string thatComponent = that[i];

			int thisComponentAsInt;
			int thatComponentAsInt;
			bool thisComponentIsNumeric = int.TryParse( thisComponent, out thisComponentAsInt );
			bool thatComponentIsNumeric = int.TryParse( thatComponent, out thatComponentAsInt );

			int deltaSign;
			if( thisComponentIsNumeric && thatComponentIsNumeric )
			{
				deltaSign = thatComponentAsInt - thisComponentAsInt;
			}
			else
			{
				deltaSign = thatComponent.CompareTo( thisComponent );
			}

			if( deltaSign != 0 ) 
			{
				return deltaSign;
			}
		}
		// When every shared part matches, the version with more parts counts as newer. For
		// example, 1.2 against 1.2.1 gives 3 - 2 = 1.
		return that.Length - thisComponents.Length;
	}
}
