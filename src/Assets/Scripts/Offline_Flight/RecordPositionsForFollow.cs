/*
 * Records the Control drone's world position every frame between an L key press and a K key press,
 * then binary-serializes the collected points to path.ai under the persistent data path.
 * GhostPoint holds the three coordinates as plain floats in a [System.Serializable] class so that
 * BinaryFormatter can write the list.
 */
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Collections.Generic;

[System.Serializable]
public class GhostPoint
{
    public float x;
    public float y;
    public float z;

}

public class RecordPositionsForFollow : MonoBehaviour
{

    bool capture;
    /// <summary>
    /// Never cleared, so a second L/K capture appends to the first and Save writes both runs.
    /// </summary>
    List<GhostPoint> points = new List<GhostPoint>();


    void Update()
    {
        if (Input.GetKeyDown(KeyCode.L))
        {
            StartPointCapture();
        }

        Control drone = FindObjectOfType<Control>();
        if (capture == true)
        {
            GhostPoint point = new GhostPoint();
            point.x = drone.transform.position.x;
            point.y = drone.transform.position.y;
            point.z = drone.transform.position.z;
            points.Add(point);
        }


        if (Input.GetKeyDown(KeyCode.K))
        {
            StopCapturePoint();
        }
    }

    void StartPointCapture()
    {
        capture = true;
    }

    void StopCapturePoint()
    {
        capture = false;
        Save();
    }

    void Save()
    {
        Debug.Log("Saved: " + Application.persistentDataPath + "/path.ai");
        BinaryFormatter bf = new BinaryFormatter();
        FileStream file = File.Create(Application.persistentDataPath + "/path.ai");
        bf.Serialize(file, points);
        file.Close();
    }
}
