/*
 * Writes each NAL unit it is handed, in arrival order, into one file named unityComposedVideo.264
 * under a given directory. Open must run before HandleNalUnit, and Close does nothing when no file
 * is open.
 */
using UnityEngine;
using System.IO;

internal class ElementryH264FileWriter : INalUnitHandler
{
	private FileStream file;
	
	public ElementryH264FileWriter() 
	{
	}
	
	public void Open(string persistentDataPath) {
		string fullPath = Path.Combine(persistentDataPath, "unityComposedVideo.264");
		// FileMode.Create overwrites any file left by an earlier session.
		file = File.Open(fullPath, FileMode.Create);    
		Debug.Log("Saving to " + fullPath); 
	}
	
	public void HandleNalUnit(MediaPacketHandler.NalUnit nextNalUnit) {
		nextNalUnit.memoryStream.WriteTo(file);         
	}       
	
	public void Close() {
		if (file != null)
		{
			file.Close();
			file = null;
			Debug.Log("Closed file");
		}
	}
}
