/*
 * Plain data holders describing a Bluetooth LE peripheral to connect to and the characteristics
 * wanted from it. They hold UUIDs, a name prefix, state flags and callback fields for connection,
 * subscription and incoming data.
 */
using System;
using System.Collections.Generic;

public class WantedCharacteristic
{
    public string charUUID;
    public bool subscribe;
    public Action<int> OnSubscribed;
    public Action<int> OnUnSubscribed;
    public Action<string, byte[]> OnData;

    public int idnum;

}

public class WantedPeripheral {
    public string advertisedUUID;
    public string serviceUUID;
    public string device_prefix;
    public List<WantedCharacteristic> subs;

    public Action<int,string> OnConnect;
    public Action<int> OnDisconnect;
    public int idnum;
    public string device_name;
    public bool is_connected;

    
}
