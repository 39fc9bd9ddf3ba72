// Stand-in for the Android plug-in com.pellato.mediaexporter.MediaExporter: the phone's public Pictures, Movies and Documents folders under persistentDataPath/Public; a media scan adds the file to Public/MediaStore.txt.
using System.IO;
using UnityEngine;

namespace com.pellato.mediaexporter
{
	public class MediaExporter
	{
		static string PublicFolder(string name)
		{
			string path = Path.Combine(Path.Combine(Application.persistentDataPath, "Public"), name);
			Directory.CreateDirectory(path);
			return path;
		}

		public static string GetPictureDirectory()
		{
			return PublicFolder("Pictures");
		}

		public static string GetMovieDirectory()
		{
			return PublicFolder("Movies");
		}

		public static string GetDocumentsDirectory()
		{
			return PublicFolder("Documents");
		}

		// Registers an exported file with the gallery, as Android's media scanner does.
		public static bool ScanForNewMedia(string path)
		{
			if (!File.Exists(path))
				return false;
			File.AppendAllText(Path.Combine(PublicFolder(""), "MediaStore.txt"), path + "\n");
			return true;
		}
	}
}
