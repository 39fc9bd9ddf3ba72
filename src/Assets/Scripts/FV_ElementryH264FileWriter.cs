using System.IO;
using UnityEngine;

/// <summary>
/// Writes raw H264 to a file, for when raw H264 is needed. Can be
/// added to the MediaPacketHandler event handlers to invoke processing.
/// </summary>
class FV_ElementryH264FileWriter : IFV_NalUnitHandler
{
	private FileStream file;
	
	public FV_ElementryH264FileWriter()
	{
	}
	
	public void Open(string persistentDataPath)
	{
		string filename = Path.Combine(persistentDataPath, "unityComposedVideo.264");
		
		file = File.Open(filename, FileMode.Create);
		
		Debug.Log("Saving to "+filename);
	}

	public void HandleFV_NalUnit(FV_MediaPacketHandler.FV_NalUnit nextNalUnit)
	{
		file.Write(nextNalUnit.dataArray, 0, nextNalUnit.dataArray.Length);
	}

	public void Close()
	{
		if (file != null)
		{
			file.Close();
			file = null;
			Debug.Log("Closed file"); 
		}
	}
}
