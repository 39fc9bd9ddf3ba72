/*
 * Serializable containers that group a media library's photos, video thumbnails and videos into
 * lists, letting Unity serialize their public fields.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Media
{
	public string mediaLibraryName;

	/// <summary>
	/// The lists start empty rather than null when built in code.
	/// </summary>
	public List<PhotoData> photo = new List<PhotoData>();
	public List<PhotoData> videoThumbnail = new List<PhotoData>();
	public List<VideoData> videos = new List<VideoData>();
}

[System.Serializable]
public class PhotoData
{
	public Texture2D photo;
	public string filePath;
	public string lowResFilePath;
	public string libraryID;
	public int photoIndex;
	/// <summary>
	/// Unity does not serialize Coroutine fields.
	/// </summary>
	public Coroutine currentLoad;
	public int sdIndex = 0;
}

[System.Serializable]
public class VideoData
{
	public string video;
	public string filePath;
	public string libraryID;
	public int sdIndex = 0;
}
