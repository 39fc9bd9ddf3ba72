/*
 * Pressing T saves the left half of the screen, squashed to half its height, as a PNG named
 * TEST.png under the persistent data path.
 */
using UnityEngine;
using System.Collections;

public class HalfScreenTest : MonoBehaviour
{
	bool m_TestyTestyTest;

	void Start()
	{
		
	}
	
	void Update()
	{
		if(Input.GetKeyDown(KeyCode.T))
		{
			StartCoroutine(TestCoroutine());
		}
	}

	IEnumerator TestCoroutine()
	{
		// Waits until the frame has finished rendering, so ReadPixels copies the completed image.
		yield return new WaitForEndOfFrame();

		m_TestyTestyTest = false;
		float w = Screen.width;
		float h = Screen.height;
		Texture2D tex = new Texture2D((int)(w * 0.5f), (int)h, TextureFormat.RGB24, false);
		tex.ReadPixels(new Rect(0, 0, w * 0.5f, h), 0, 0);
		tex = SquashTexture(tex);
		tex.Apply();

		byte[] bytes = tex.EncodeToPNG(); 
		string fileName = "/TEST.png";
		System.IO.File.WriteAllBytes(Application.persistentDataPath + fileName, bytes);
	}

	Texture2D SquashTexture(Texture2D tex)
	{
		int w = tex.width;
		int h = Mathf.FloorToInt(tex.height * 0.5f);
		Texture2D newTex = new Texture2D(w, h, tex.format, false);
		for (int i = 0; i < w; i++)
		{
			for (int j = 0; j < h; j++)
			{
				// Keeps every other source row: for a 1920x1080 screen, the 960x1080 capture
				// becomes 960x540, with row j taken from row 2j.
				newTex.SetPixel(i, j, tex.GetPixel(i, j * 2));
			}
		}
		newTex.Apply();
		return newTex;
	} 
}
