/*
 * Classifies the connected drone model from its Wi-Fi SSID and stores the result in the static
 * type field as well as returning it. A null SSID, or a pending mandatory app update, yields None.
 */
using System;
using UnityEngine;

public class ConnectedDroneType
{
    public enum EType
    {
        None = 0,
        Invalid = 1,
        Streaming2015 = 2, //"Streaming1.0"
        Streaming2016 = 3,
        ProSeries = 4,
        Streaming2017 = 5,
        StreamingGPS = 6
    }

    public static EType type = EType.None;

    public static EType DetectFromSsid (string ssid)
    {
        EType ret = EType.None;
        if (ssid != null && !AppUpdateCheck.mandatoryUpdateIsRequired)
        {
            // The checks are case-sensitive, and their order matters: the PRO and GPS names and
            // "__" are tested before the generic names. For example, "SKYVIPER17_A" gives
            // Streaming2017 and "SKYVIPER_A" gives Streaming2016. An SSID matching only "SMARP" or
            // "Skyviper" passes the outer test but stays None.
            if (ssid.Contains ("SKYVIPER") || ssid.Contains ("SMARP") || ssid.Contains ("Skyviper"))
            {
                if (ssid.Contains ("SKYVIPERPRO"))
                {
                    ret = EType.ProSeries;
                }
                else if (ssid.Contains ("SKYVIPERGPS"))
                {
                    ret = EType.StreamingGPS;
                }
                else if (ssid.Contains ("__")) //"Streaming1.0"
                {
                    ret = EType.Streaming2015;
                }
                else if (ssid.Contains ("SKYVIPER17"))
                {
                    ret = EType.Streaming2017;
                }
                else if (ssid.Contains ("SKYVIPER17H"))
                {
                    ret = EType.Streaming2017;
                }
                else if (ssid.Contains ("SKYVIPER"))
                {
                    ret = EType.Streaming2016;
                }
            }
            else
            {
                ret = EType.None;
            }
        }
        type = ret;
        return ret;
    }
}
