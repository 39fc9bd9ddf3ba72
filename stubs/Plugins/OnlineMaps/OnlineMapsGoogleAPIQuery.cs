// Stand-in for OnlineMaps' OnlineMapsGoogleAPIQuery: one HTTP GET through WWW, run as a coroutine of OnlineMaps.instance; OnComplete gets the response text.
using System;
using System.Collections;
using UnityEngine;

public class OnlineMapsGoogleAPIQuery
{
	public Action<string> OnComplete;
	public string response;

	public OnlineMapsGoogleAPIQuery(string url)
	{
		OnlineMaps.instance.StartCoroutine(Request(url));
	}

	IEnumerator Request(string url)
	{
		using (WWW www = new WWW(url))
		{
			yield return www;
			if (!string.IsNullOrEmpty(www.error))
			{
				Debug.LogWarning("Google API query failed: " + www.error);
				yield break;
			}
			response = www.text;
			if (OnComplete != null)
				OnComplete(response);
		}
	}
}
