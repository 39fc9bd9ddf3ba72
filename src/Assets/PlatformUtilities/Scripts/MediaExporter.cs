/*
 * Copies a file into the device's shared picture, movie or documents folder on a background
 * thread; off Android it only pretends to, for three seconds. ExportFile stores the source and
 * names in static fields that the worker thread reads. Callers then poll isExporting until it is
 * false, check wasSuccessful, and call Finalise so the Java side scans the copied file.
 */
using UnityEngine;
using System.IO;
using System.Threading;

public static class MediaExporter 
{
	public enum EMedium
	{
		Photo,
		Video,
		Document
	}

	static string 					exportPathToFinalise;
	static AndroidJavaClass			javaExporterClass;
	static string					sourcePath;
	static string					destFileName;
	static string					androidExportFolderPath;
	static Thread					androidExportThread;
	static bool						androidDidExport;
	static bool						isPerformingFakeExport;
	static System.DateTime			finishFakeExportAt;

	/// <summary>
	/// Only Android gets the Java class; elsewhere it stays null, which sends ExportFile down the
	/// fake-export path.
	/// </summary>
	static MediaExporter ()
	{
		if( Application.platform == RuntimePlatform.Android )
		{
			javaExporterClass = new AndroidJavaClass( "com.pellato.mediaexporter.MediaExporter" );
		}	
	}
		
	public static bool ExportFile( string sourcePath, string destFolderName, EMedium medium, string destFileName = null )
	{
		bool didBeginExport = false;

		// A call made while a copy or fake export is running returns false and leaves the current
		// export's fields alone.
		if( isExporting )
			return didBeginExport;

Debug.Log("ExportFile "+sourcePath);

		MediaExporter.sourcePath = sourcePath;
		MediaExporter.destFileName = destFileName;
		androidDidExport = false;

		if( javaExporterClass != null )
		{
			string exportFolderPath;
			if( medium == EMedium.Photo )
			{
				exportFolderPath = javaExporterClass.CallStatic<string>( "GetPictureDirectory" );
			}
			else
			if( medium == EMedium.Video )
			{
				exportFolderPath = javaExporterClass.CallStatic<string>( "GetMovieDirectory" );
			}
			else
			{
				exportFolderPath = javaExporterClass.CallStatic<string>( "GetDocumentsDirectory" );
			}
	
			// If the Java side gives an empty folder, no thread starts and the call returns false.
			if( !string.IsNullOrEmpty( exportFolderPath ) )
			{
				if( string.IsNullOrEmpty( destFolderName ) )
				{
					androidExportFolderPath = exportFolderPath;
				}
				else
				{
					androidExportFolderPath = Path.Combine( exportFolderPath, destFolderName );
				}
				androidExportThread = new Thread( AndroidExportMediaWorkerThread ) { IsBackground = true };
				androidExportThread.Start();

				didBeginExport = true;
			}

		}
		else
		{
			Debug.LogWarning( "Performing fake export" );
			didBeginExport = true;
			isPerformingFakeExport = true;
			// The fake export ends only when isExporting is read after this time, and that read
			// also marks it successful.
			finishFakeExportAt = System.DateTime.Now + System.TimeSpan.FromSeconds( 3.0 );
		}

		return didBeginExport;
	}

   	public static bool isExporting
   	{
   		get
   		{
     		bool isExportingResult = false;
			if( isPerformingFakeExport )
			{
				isPerformingFakeExport = System.DateTime.Now < finishFakeExportAt;
				if( !isPerformingFakeExport )
				{
					androidDidExport = true;
				}
				isExportingResult = isPerformingFakeExport;
			}
			else
			{
				isExportingResult = androidExportThreadIsRunning;
			}
			return isExportingResult;
   		}
   	}

   	public static bool wasSuccessful
   	{
   		get
   		{
			return androidDidExport;
   		}
   	}

	public static void Finalise()
	{
		// This runs only if the worker stored a path after a successful copy; clearing the path
		// makes a second call do nothing.
		if( !string.IsNullOrEmpty( exportPathToFinalise ) )
		{
			if( javaExporterClass != null )
			{
				javaExporterClass.CallStatic<bool>( "ScanForNewMedia", exportPathToFinalise );
			}

			exportPathToFinalise = null;
		}
	}
	
		
	static void AndroidExportMediaWorkerThread ()
	{
Debug.Log("AndroidExportMediaWorkerThread");

		try
		{
			if( !Directory.Exists( androidExportFolderPath ) )
			{
				Directory.CreateDirectory( androidExportFolderPath );
			}

			string exportingFileName;
			// Without a given name, the copy gets the first free numbered name with the source's
			// extension, such as 00001.png.
			if( string.IsNullOrEmpty( destFileName ) )
			{
				var sourceFileExtension = Path.GetExtension( sourcePath );
				exportingFileName = FindUnusedFilename( androidExportFolderPath, sourceFileExtension );
			}
			else
			{
				exportingFileName = destFileName;
			}
			
			if( exportingFileName != null )
			{
				string exportPath = Path.Combine( androidExportFolderPath, exportingFileName );
Debug.Log("exportPath "+exportPath);

				// File.Copy does not overwrite, so a caller-given name that already exists throws
				// IOException, which is logged and leaves wasSuccessful false.
				File.Copy( sourcePath, exportPath );
				androidDidExport = true;

				exportPathToFinalise = exportPath;
			}
		 }
		catch (IOException ex)
		{
			Debug.LogError( ex );
		}
		catch (System.UnauthorizedAccessException ex)
		{
			Debug.LogError( ex );
		}
	}

	static string FindUnusedFilename( string folderPath, string extension )
	{
		int maxFilenamesToTest = 100000;
		int i;
		string resultFilename = null; 
		for( i = 1; i < maxFilenamesToTest; i++ )
		{
			resultFilename = string.Format( "{0:00000}{1}", i, extension );
			string filePath = Path.Combine( folderPath, resultFilename );
			if( !File.Exists( filePath ) )
			{
				break;
			}
		}
		// If every name from 00001 to 99999 exists, the loop ends with i at 100000 and returns
		// null, so the worker skips the copy.
		if( i < maxFilenamesToTest )
		{
			return resultFilename;
		}
		else
		{
			return null;
		}
	}

	static bool androidExportThreadIsRunning
	{
		get { return androidExportThread != null && androidExportThread.IsAlive; }
	}

	public static bool AccessError
	{
		get
		{
			return false;
		}
	}

}
