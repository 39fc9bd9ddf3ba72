/*
 * Keeps the most recent telemetry lines of a flight in memory and saves them to a text file under
 * the app's persistent data folder, named from the activity's uid. AppendToLog creates a shared
 * buffer on first use. EndLogFor writes that buffer out and drops it, so the next append starts a
 * fresh log. GetLogPathFor and DoesHaveLogFor report whether a saved file exists.
 */
using System.IO;
using UnityEngine;

public static class FlightTelemetryLogManager {

    private const string filenameFormat = "log_{0}.txt";
    private static LogWriter logWriter;
    private static string pathFormat;

    static FlightTelemetryLogManager()
    {
        pathFormat = Path.Combine(Application.persistentDataPath, filenameFormat);
    }

    public static void AppendToLog(string stringToAppend)
    {
        if(logWriter == null)
        {
            logWriter = new LogWriter();
        }

        logWriter.AppendToLog(stringToAppend);
    }

    static string PathFor(FlightActivity flightActivity)
    {
        return string.Format(pathFormat, flightActivity.uid);
    }

    public static void EndLogFor(FlightActivity flightActivity)
    {
        string path = PathFor(flightActivity);
        Debug.Log(path);
        // If nothing was appended since the last save, no file is created or overwritten.
        if (logWriter != null)
        {
            logWriter.EndLog(path);
            logWriter = null;
        }
    }

    public static string GetLogPathFor(FlightActivity flightActivity)
    {
        string pathSaved = null;

        // A null or empty uid, or no file on disk, yields null.
        if(!string.IsNullOrEmpty(flightActivity.uid))
        {
            string path = string.Format(pathFormat, flightActivity.uid);
            
            if(File.Exists(path))
            {
                pathSaved = path;
            }
        }

        return pathSaved;
    }

    public static bool DoesHaveLogFor(FlightActivity flightActivity)
    {
        return !string.IsNullOrEmpty(GetLogPathFor(flightActivity));
    }

    /// <summary>
    /// Ring buffer of the last 120 entries; older ones are overwritten in place.
    /// </summary>
    private class LogWriter
    {
        private const int maxEntryCount = 120;
        private string[] entries = new string[maxEntryCount];
        private int appendedEntryCount = 0;

        public void AppendToLog(string stringToAppend)
        {
            entries[appendedEntryCount % maxEntryCount] = stringToAppend;
            appendedEntryCount++;
        }

        public void EndLog(string pathToSaveTo)
        {
            StreamWriter writer = null;

            Debug.Log("Saving log file at " + pathToSaveTo);
            try
            {
                writer = new StreamWriter(pathToSaveTo);

                int toWrite;
                int indexOfOldest;

                // Once the buffer has wrapped, the slot after the newest entry holds the oldest.
                // With 125 appends, writing starts at slot 5 and covers 120 entries, wrapping from
                // slot 119 back to 0 and ending at slot 4.
                if(appendedEntryCount > maxEntryCount)
                {
                    indexOfOldest = appendedEntryCount % maxEntryCount;
                    toWrite = maxEntryCount;
                }
                else
                {
                    indexOfOldest = 0;
                    toWrite = appendedEntryCount;
                }

                for (int i = 0; i < toWrite; i++)
                {
                    // Entries are written back to back, with no separator added.
                    writer.Write(entries[(indexOfOldest + i) % maxEntryCount]);
                }
            }
            catch(IOException e)
            {
                Debug.LogError(e);
            }

            // Closing runs even when writing failed, so the file handle is released.
            if (writer != null)
            {
                try
                {
                    writer.Close();
                }
                catch(IOException e)
                {
                    Debug.LogError(e);
                }

                writer.Dispose();
            }
        }
    }
}
