/*
 * Keeps a flight log as a static list of FlightActivity records persisted with BinaryFormatter to
 * one file under persistentDataPath. Start makes sure the file exists and loads it. When the
 * active scene is provideo_flight_activity, it then builds one row per record plus totals across
 * all of them. Static methods let other code add or remove records, and each change is saved
 * immediately. A PlayerPrefs flag, set by every save, marks the stored list as already sorted
 * newest first, so later loads keep its order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Serializable so BinaryFormatter can write the whole list; renaming or retyping fields changes
/// the stored format and can stop existing files from loading.
/// </summary>
[System.Serializable]
public class FlightActivity
{
    /// <summary>
    /// Joined with dayTime and parsed by ConvertDate, so together they must form a string
    /// DateTime.Parse accepts under the invariant culture.
    /// </summary>
    public string dateTime;
    public string dayTime;
    public string uid;
    public float lon;
    public float lat;
    public string location;
    public int picturesTaken;
    public int videoTaken;
    /// <summary>
    /// Treated as whole seconds when displayed: 125.7 shows as 02:05.
    /// </summary>
    public float flightTime;
    public float distance;
    public float maxAlititude;
}

public class FlightActivityController : MonoBehaviour
{
    public GameObject dataObject;
    public GameObject deleteObject;
    public GameObject noData;
    public Transform parentTransform;
    public GameObject totalValues;

    /// <summary>
    /// Shared by all instances and the static methods; Load replaces the reference, so code holding
    /// the old list does not see later loads.
    /// </summary>
    public static List<FlightActivity> flightActivity = new List<FlightActivity>();

    /// <summary>
    /// Appended directly to persistentDataPath, so the leading slash supplies the path separator.
    /// </summary>
    private static string fileName = "/FlightActivity.viper";
    private static string hasPerformedFinalSortPlayerPrefsKey = "FlightActivityController.hasPerformedFinalSort";

    /// <summary>
    /// Running totals filled by DisplayFlightActivity and read by ShowTotals; they start at zero
    /// and are not reset here.
    /// </summary>
    float airtime;
    float distance;
    float altitude;
    float photosTaken;
    float videosTaken;

    float test;

    private void Start()
    {
        // On a fresh start this writes whatever the static list holds, so Load below finds a file.
        if (!File.Exists(Application.persistentDataPath + fileName))
        {
           Save();
        }
        Load();

        if (SceneManager.GetActiveScene() == SceneManager.GetSceneByName("provideo_flight_activity"))
        {
            DisplayFlightActivity();
        }
    }

    public static void Save()
    {
        SaveList(flightActivity);
    }

    /// <summary>
    /// Replaces the in-memory list with the file contents, discarding any unsaved changes.
    /// </summary>
    public static void Load()
    {
        flightActivity = LoadedList();
    }

    public static List<FlightActivity> LoadedList()
    {
        List<FlightActivity> list;

        if (File.Exists(Application.persistentDataPath + fileName))
        {
            Debug.Log("Loading: " + Application.persistentDataPath + fileName);
            BinaryFormatter bf = new BinaryFormatter();
            using (FileStream file = File.Open(Application.persistentDataPath + fileName, FileMode.Open))
            {
                var loadedList = (List<FlightActivity>)bf.Deserialize(file);

                // We want to immediately sort the list after load once.
                bool hasPerformedFinalSort = PlayerPrefs.GetInt(hasPerformedFinalSortPlayerPrefsKey, 0) != 0;
                // Until the first save sets the flag, every load sorts by parsed date, newest
                // first; the sorted order reaches disk only on the next save.
                if (hasPerformedFinalSort)
                {
                    list = loadedList;
                }
                else
                {
                    // ConvertDate throws on an unparseable date, which aborts the whole load.
                    list = loadedList.OrderByDescending(ConvertDate).ToList();
                }
            }
        }
        else
        {
            // A missing file yields an empty list rather than an error.
            list = new List<FlightActivity>();
        }

        return list;
    }

    /// <summary>
    /// File.Create truncates any existing file, so the list written replaces the stored one.
    /// </summary>
    public static void SaveList(List<FlightActivity> listToSave)
    {
        Debug.Log("Saving: " + Application.persistentDataPath + fileName);
        BinaryFormatter bf = new BinaryFormatter();
        FileStream file = File.Create(Application.persistentDataPath + fileName);
        bf.Serialize(file, listToSave);
        file.Close();

        // Set after writing, marking the stored order as final so later loads skip sorting.
        PlayerPrefs.SetInt(hasPerformedFinalSortPlayerPrefsKey, 1);
    }

    /// <summary>
    /// Builds "dateTime dayTime" and parses it with the invariant culture; DateTime.Parse throws
    /// FormatException if the pair does not parse.
    /// </summary>
    static DateTime ConvertDate(FlightActivity activity)
    {
        string tempDate = string.Empty;
        string tempTime = string.Empty;

        // Return the date and time as a combined string
        tempDate = activity.dateTime + " " + activity.dayTime;

        // Parse the date into a DateTime object
        return DateTime.Parse(tempDate, System.Globalization.CultureInfo.InvariantCulture);
    }

    public static void NewFlightActivity(FlightActivity f)
    {
        // Reloads first so the new record is added to what is stored; inserting at index 0 keeps
        // newest-first order.
        Load();
        flightActivity.Insert(0, f);
        Save();
    }

    /// <summary>
    /// Index into the current static list; an out-of-range index throws before anything is saved.
    /// </summary>
    public static void RemoveActivity(int i)
    {
        flightActivity.RemoveAt(i);
        Save();
    }

    void DisplayFlightActivity()
    {
        // If there is no flight data, show the no data object
        if (flightActivity.Count == 0)
        {
            noData.SetActive(true);
        }
        // Else there is flight data
        else
        {
            //Set the correct row (y) and collumn (z) positions for the objects
            RectTransform rect = parentTransform.GetComponent<RectTransform>();
            // Sizes the content area to the row count: 3 records give an offsetMin.y of -70*3+30 =
            // -180.
            rect.offsetMin = new Vector2(rect.offsetMin.x, (-70 * flightActivity.Count) + 30);
            rect.offsetMax = new Vector2(rect.offsetMax.x, rect.offsetMax.y);

            // Rows are 70 units apart starting at -10; the loop runs from the last index down, so
            // with 3 records index 2 sits at -10, index 1 at -80 and index 0 at -150.
            float yPos = -10;

            // Create an object for the each entry in the flight activity list
            for (int i = flightActivity.Count - 1; i >= 0; i--)
            {
                // Each record gets a bar and a data panel at the same position; the bar keeps the
                // record index and a reference to its panel, and x comes from this object's
                // anchoredPosition.
                GameObject bar = Instantiate(deleteObject, parentTransform.position, Quaternion.identity);
                bar.transform.parent = parentTransform;
                bar.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
                bar.GetComponent<RectTransform>().anchoredPosition = new Vector2(GetComponent<RectTransform>().anchoredPosition.x, yPos);

                bar.GetComponent<FlightActivityBar>().index = i;

                GameObject panel = Instantiate(dataObject, parentTransform.position, Quaternion.identity);
                bar.GetComponent<FlightActivityBar>().displayPanel = panel;

                panel.transform.parent = parentTransform;
                panel.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
                panel.GetComponent<RectTransform>().anchoredPosition = new Vector2(GetComponent<RectTransform>().anchoredPosition.x, yPos);

                panel.transform.Find("date_title").GetComponent<Text>().text = flightActivity[i].dateTime;
                panel.transform.Find("location_title").GetComponent<Text>().text = flightActivity[i].location;

                int t = (int)flightActivity[i].flightTime;
                // D2 pads minutes and seconds to two digits, e.g. 65 seconds becomes 01:05.
                panel.transform.Find("flight_time_title").GetComponent<Text>().text = string.Format("{0:D2}:{1:D2}", (t / 60), (t % 60));
                panel.transform.Find("distance_title").GetComponent<Text>().text = flightActivity[i].distance.ToString("N2") + "miles";
                panel.transform.Find("altitude_title").GetComponent<Text>().text = flightActivity[i].maxAlititude.ToString("N1") + "ft.";
                panel.transform.Find("photo_title").GetComponent<Text>().text = flightActivity[i].picturesTaken.ToString();
                panel.transform.Find("video_title").GetComponent<Text>().text = flightActivity[i].videoTaken.ToString();

                yPos -= 70;

                airtime += flightActivity[i].flightTime;
                distance += flightActivity[i].distance;
                // Altitude total is the maximum over all records; the other totals are sums.
                if (flightActivity[i].maxAlititude > altitude)
                {
                    altitude = flightActivity[i].maxAlititude;
                }
                photosTaken += flightActivity[i].picturesTaken;
                videosTaken += flightActivity[i].videoTaken;
            }
        }
        // Runs even with no data, so the totals then show zero counts and placeholder texts.
        ShowTotals();
    }

    public void ShiftUp()
    {
        StartCoroutine(DoShift());
    }

    /// <summary>
    /// Waits for the end of frame, then each frame moves every FlightActivityBar in the scene up by
    /// a growing step t that rises by 10*deltaTime until it reaches 3; at 60 fps that is 18 frames
    /// and a total rise of 28.5 units.
    /// </summary>
    IEnumerator DoShift()
    {
        yield return new WaitForEndOfFrame();
        FlightActivityBar[] activities = FindObjectsOfType<FlightActivityBar>();
        float t = 0;
        while(t < 3)
        {
            t += 10 * Time.deltaTime;
            foreach(FlightActivityBar a in activities)
            {
                a.GetComponent<RectTransform>().localPosition = new Vector2(a.GetComponent<RectTransform>().localPosition.x, a.GetComponent<RectTransform>().localPosition.y + t);
            }
            yield return null;
        }
    }

    void ShowTotals()
    {
        totalValues.transform.Find("flights_title").GetComponent<Text>().text = flightActivity.Count.ToString();
        int t = (int)airtime;
        totalValues.transform.Find("air_time_title").GetComponent<Text>().text = string.Format("{0:D2}:{1:D2}", (t / 60) , (t % 60));
        // A zero sum shows placeholder text instead of a number; zero altitude below is handled
        // the same way.
        if (distance == 0)
        {
            totalValues.transform.Find("distance_title").GetComponent<Text>().text = "Pro only.";
        }
        else
        {
            totalValues.transform.Find("distance_title").GetComponent<Text>().text = distance.ToString("N2");
        }
        if (altitude == 0)
        {
            totalValues.transform.Find("altitude_title").GetComponent<Text>().text = "2016 and Pro\nOnly";
        }
        else
        {
            totalValues.transform.Find("altitude_title").GetComponent<Text>().text = altitude.ToString("N2") + "ft.";
        }
        totalValues.transform.Find("photo_title").GetComponent<Text>().text = photosTaken.ToString();
        totalValues.transform.Find("video_title").GetComponent<Text>().text = videosTaken.ToString();
    }
}
