// Stand-in for Easy Movie Texture's MediaPlayerCtrl (as modified by the project): a plain player keeping file, state and position; the duration comes from the MP4 movie header (mvhd), else one second per 500 kB of file.
using System;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class MediaPlayerCtrl : MonoBehaviour
{
	public enum MEDIAPLAYER_STATE
	{
		NOT_READY,
		READY,
		END,
		PLAYING,
		PAUSED,
		STOPPED,
		ERROR
	}

	public string m_strFileName = "";
	public bool m_bLoop;

	MEDIAPLAYER_STATE state = MEDIAPLAYER_STATE.NOT_READY;
	float positionMs;
	int durationMs;
	Texture2D currentTexture;

	// A "file://" URL or a plain path.
	public void Load(string fileName)
	{
		UnLoad();
		m_strFileName = fileName;
		string path = fileName.StartsWith("file://") ? fileName.Substring(7) : fileName;
		if (!File.Exists(path))
		{
			Debug.LogWarning("MediaPlayerCtrl: no file " + path);
			state = MEDIAPLAYER_STATE.ERROR;
			return;
		}
		durationMs = ReadDurationMs(path);
		state = MEDIAPLAYER_STATE.READY;
	}

	public void UnLoad()
	{
		state = MEDIAPLAYER_STATE.NOT_READY;
		positionMs = 0;
		durationMs = 0;
	}

	public void Play()
	{
		if (state == MEDIAPLAYER_STATE.NOT_READY || state == MEDIAPLAYER_STATE.ERROR)
			return;
		if (state == MEDIAPLAYER_STATE.END || state == MEDIAPLAYER_STATE.STOPPED)
			positionMs = 0;
		state = MEDIAPLAYER_STATE.PLAYING;
	}

	public void Pause()
	{
		if (state == MEDIAPLAYER_STATE.PLAYING)
			state = MEDIAPLAYER_STATE.PAUSED;
	}

	public void Stop()
	{
		if (state == MEDIAPLAYER_STATE.NOT_READY || state == MEDIAPLAYER_STATE.ERROR)
			return;
		state = MEDIAPLAYER_STATE.STOPPED;
		positionMs = 0;
	}

	public void SeekTo(int ms)
	{
		positionMs = Mathf.Clamp(ms, 0, durationMs);
	}

	public int GetSeekPosition()
	{
		return (int)positionMs;
	}

	public int GetDuration()
	{
		return durationMs;
	}

	public MEDIAPLAYER_STATE GetCurrentState()
	{
		return state;
	}

	// Shows a still (a photo, or a video's thumbnail) on this object's RawImage. The mode is the project's PlayBackMode.
	public void SetTexture(Texture2D texture, Enum playBackMode)
	{
		currentTexture = texture;
		RawImage image = GetComponent<RawImage>();
		if (image != null)
			image.texture = texture;
	}

	public bool IsCurrentTexture(Texture2D texture)
	{
		return texture != null && texture == currentTexture;
	}

	void Update()
	{
		if (state != MEDIAPLAYER_STATE.PLAYING)
			return;
		positionMs += Time.deltaTime * 1000f;
		if (positionMs < durationMs)
			return;
		if (m_bLoop && durationMs > 0)
		{
			positionMs %= durationMs;
			return;
		}
		positionMs = durationMs;
		state = MEDIAPLAYER_STATE.END;
	}

	// Walks the MP4 boxes down to moov/mvhd (timescale and duration); a file without one counts 500 kB a second.
	static int ReadDurationMs(string path)
	{
		using (var reader = new BinaryReader(File.OpenRead(path)))
		{
			Stream s = reader.BaseStream;
			try
			{
				int ms;
				if (FindMvhdDurationMs(reader, out ms))
					return ms;
			}
			catch (EndOfStreamException)
			{
			}
			return (int)(s.Length * 1000 / 500000);
		}
	}

	static bool FindMvhdDurationMs(BinaryReader reader, out int ms)
	{
		ms = 0;
		Stream s = reader.BaseStream;
		long pos = 0;
		long end = s.Length;
		while (pos + 8 <= end)
		{
			s.Position = pos;
			long size = ReadUInt32(reader);
			string type = Encoding.ASCII.GetString(reader.ReadBytes(4));
			int header = 8;
			if (size == 1)
			{
				size = ReadUInt32(reader) << 32 | ReadUInt32(reader);
				header = 16;
			}
			else if (size == 0)
			{
				size = end - pos;
			}
			if (size < header)
				break;
			if (type == "moov")
			{
				end = pos + size;
				pos += header;
				continue;
			}
			if (type == "mvhd")
			{
				int version = reader.ReadByte();
				reader.ReadBytes(3 + (version == 1 ? 16 : 8));
				long timescale = ReadUInt32(reader);
				long duration = version == 1 ? ReadUInt32(reader) << 32 | ReadUInt32(reader) : ReadUInt32(reader);
				ms = timescale > 0 ? (int)(duration * 1000 / timescale) : 0;
				return true;
			}
			pos += size;
		}
		return false;
	}

	static long ReadUInt32(BinaryReader reader)
	{
		byte[] b = reader.ReadBytes(4);
		if (b.Length < 4)
			throw new EndOfStreamException();
		return (long)b[0] << 24 | (long)b[1] << 16 | (long)b[2] << 8 | b[3];
	}
}
