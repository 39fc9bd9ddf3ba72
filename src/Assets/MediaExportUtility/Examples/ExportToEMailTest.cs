/*
 * Shows an on-screen form for a recipient, a subject and a body, then opens the platform mail
 * client through a mailto URL. Start copies the assigned text asset into a file in persistent
 * storage. OnGUI draws the form and two Yes/No toggles, one for using the text asset as the body
 * and one for attaching that file. Send passes the current state to ComposeAndOpenUrl, which
 * escapes each field and opens the URL.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

public class ExportToEMailTest : MonoBehaviour {

	public TextAsset	textAssetToAttach;

	string	to = string.Empty;
	string	subject = "Message subject";
	string	body = "Message body";

	string	textFileToAttachPath;
	bool	doesUseTextFileAsBody;
	bool	doesHaveAttachment;

	void Start()
	{
		// The attachment file is written once at start, so later changes to the text asset are not
		// reflected until the next Start.
		textFileToAttachPath = Path.Combine (Application.persistentDataPath, "my_attachment.txt");
		File.WriteAllText (textFileToAttachPath, textAssetToAttach.text);
	}

	void OnGUI() {
		Matrix4x4 oldGuiMatrix = GUI.matrix;
		// The layout is scaled to a virtual screen 300 units tall, so a 1080-pixel screen gives a
		// scale of 3.6. The old matrix is restored at the end so other OnGUI code is unaffected.
		float scale = Screen.height / 300f;
		GUI.matrix = Matrix4x4.Scale( new Vector3( scale, scale, 1f) );

		GUILayout.BeginVertical();

		GUILayout.Label ("To");
		to = GUILayout.TextField (to);
		GUILayout.Space (8f);

		GUILayout.Label ("Subject");
		subject = GUILayout.TextField (subject);
		GUILayout.Space (8f);

		GUILayout.BeginHorizontal();
		GUILayout.Label ("Body - use text file ");
		// The current choice is shown as a yellow label and the other choice as a button.
		// contentColor is reset to white so later controls are not tinted.
		if (doesUseTextFileAsBody) {
			if (GUILayout.Button ("No")) {
				doesUseTextFileAsBody = false;
			}
			GUI.contentColor = Color.yellow;
			GUILayout.Label ("Yes");
			GUI.contentColor = Color.white;
		} else {
			GUI.contentColor = Color.yellow;
			GUILayout.Label ("No");
			GUI.contentColor = Color.white;
			if (GUILayout.Button ("Yes")) {
				doesUseTextFileAsBody = true;
			}
		}
		GUILayout.EndHorizontal();
		// The body field is hidden while the text asset supplies the body, but the typed value is
		// kept.
		if (!doesUseTextFileAsBody) {
			body = GUILayout.TextField (body);
		}
		GUILayout.Space (8f);

		GUILayout.BeginHorizontal();
		GUILayout.Label ("With attachment ");
		if (doesHaveAttachment) {
			if (GUILayout.Button ("No")) {
				doesHaveAttachment = false;
			}
			GUI.contentColor = Color.yellow;
			GUILayout.Label ("Yes");
			GUI.contentColor = Color.white;
		} else {
			GUI.contentColor = Color.yellow;
			GUILayout.Label ("No");
			GUI.contentColor = Color.white;
			if (GUILayout.Button ("Yes")) {
				doesHaveAttachment = true;
			}
		}
		GUILayout.EndHorizontal();
		GUILayout.Space (8f);

		if (GUILayout.Button ("Send")) {
			ComposeAndOpenUrl ();
		}

		GUILayout.EndVertical();

		GUI.matrix = oldGuiMatrix;
	}

	void ComposeAndOpenUrl()
	{
		string	bodyToSend = doesUseTextFileAsBody ? textAssetToAttach.text : body;
		// Recipient and subject are escaped directly. The body, which can be the whole text asset,
		// goes through the chunked escaper.
		string	url = string.Format ("mailto:{0}?subject={1}&body={2}", Uri.EscapeDataString (to), Uri.EscapeDataString (subject), EscapeLongDataString(bodyToSend));
		if (doesHaveAttachment) {
			string	path = textFileToAttachPath;

			Debug.Log (textFileToAttachPath);

			// The attachment path is appended in quotes and unescaped.
			url += string.Format ("&attachment=\"{0}\"", path);
		}
		Debug.Log (url.Length);
		Debug.Log (url);

		Application.OpenURL (url);
	}

	/// <summary>
	/// Escapes each chunk separately and concatenates the results.
	/// </summary>
	private static string EscapeLongDataString( string stringToEscape )
	{
		StringBuilder sb = new StringBuilder ();
		// split string into substrings no longer than 32766 characters to comply with the URI data scheme constraints
		foreach( string chunk in ChunksUpto( stringToEscape, 32766 ) )
		{
			sb.Append( Uri.EscapeDataString( chunk ) );
		}  
    
		return sb.ToString();
	}

	private static IEnumerable<string> ChunksUpto( string str, int maxChunkSize )
	{
		// For example, 70000 characters with a size of 32766 yields chunks of 32766, 32766 and
		// 4468. An empty string yields no chunks, so the escaper returns an empty string.
		for ( int i = 0; i < str.Length; i += maxChunkSize ) {
			yield return str.Substring(i, Mathf.Min( maxChunkSize, str.Length - i ) );
		}
	}
}
