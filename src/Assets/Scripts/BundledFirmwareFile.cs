using UnityEngine;

//Describes a firmware file shipped in Resources: its release date and the TextAsset holding its bytes.

public class BundledFirmwareFile:ScriptableObject
{
    public string dateString; //"yyyy-MM-dd"
    /// <summary>
    /// Resources path of the TextAsset with the firmware bytes.
    /// </summary>
    public string resourcePath;
}
