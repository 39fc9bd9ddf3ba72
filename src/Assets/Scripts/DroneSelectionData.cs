using System;
using UnityEngine;

// Stats panel data for one drone in the selection menu; the *Guards values apply with guards off.
[Serializable]
public class DroneSelectionData
{
    public string name;
    public string selectionName;
    public string speed;
    public string thrust;
    public string weight;
    public string speedGuards;
    public string thrustGuards;
    public string weightGuards;
    public string range;
    public string engine;
    public string battery;
    [Multiline]
    public string description;
    public Sprite callsign;
    public Sprite dronePlan;
    public Color callSignBarColour;
    public bool permGuardsOff;
}
