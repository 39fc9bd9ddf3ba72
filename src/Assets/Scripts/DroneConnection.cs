/*
 * Sends commands to a drone as plain HTTP GET requests and returns the response body as text. The
 * Establish methods set the address and connection type, and httpPrefix builds every request URL
 * from that address.
 */
using UnityEngine;
using System.IO;
using System.Net;
using System.Text;
using System;

public static class DroneConnection
{
    public enum EType
    {
        None,
        Direct,
        LocalNetwork,
    }

    /// <summary>
    /// Starts in Direct mode. EstablishDirect restores this same default address.
    /// </summary>
    public static string ipAddress = "192.168.99.1";
    public static EType type = EType.Direct;


    public static void EstablishDirect()
    {
        ipAddress = "192.168.99.1";
        type = EType.Direct;
    }

    /// <summary>
    /// The address is stored as given, with no validation, so later requests go to whatever host it
    /// names.
    /// </summary>
    public static void EstablishLocalNetwork(string dronesIpAddress)
    {
        ipAddress = dronesIpAddress;
        type = EType.LocalNetwork;
    }

    /// <summary>
    /// Built fresh on each read, so a new address set by either Establish method applies to the
    /// next request.
    /// </summary>
    public static string httpPrefix
    {
        get
        {
            return "http://" + ipAddress + "/";
        }
    }

    /// <summary>
    /// Blocks the calling thread until the response is read, so calling it from the main thread
    /// stalls frames. The command is appended to the prefix as-is, with no encoding. Any failure is
    /// logged and the method returns null, so a null result means no response was read.
    /// </summary>
    public static string PerformCommandSend(string commandToSend)
    {
        string resultString = null;

        ASCIIEncoding ascii = new ASCIIEncoding();
        string httpRequest = httpPrefix + commandToSend;
        Debug.Log(httpRequest);

        WebRequest webRequest = null;
        HttpWebResponse httpResponse = null;
        Stream responseStream = null;
        StreamReader streamReader = null;

        try
        {
            webRequest = WebRequest.Create(httpRequest);
            httpResponse = (HttpWebResponse)webRequest.GetResponse();
            if (httpResponse == null)
                throw new System.Exception("Stream could not connect");
            responseStream = httpResponse.GetResponseStream();
            // Limits each read from the response to five seconds; it does not limit connecting or
            // GetResponse.
            responseStream.ReadTimeout = 5000;
            streamReader = new StreamReader(responseStream, ascii);
            resultString = streamReader.ReadToEnd();
            Debug.Log(resultString);
        }
        catch (System.Threading.ThreadAbortException)
        {
            // Ignore this, Unity raises this exception when scene changes and should be ignored.
        }
        catch (System.Exception e)
        {
            Debug.Log(e.ToString());
        }
        finally
        {
            // The finally block runs on success and on failure. It releases the request, reader,
            // stream and response, skipping any step that was never reached.
            if (webRequest != null)
                webRequest.Abort();
            if (streamReader != null)
                streamReader.Close();
            if (responseStream != null)
            {
                responseStream.Flush();
                responseStream.Close();
            }
            if (httpResponse != null)
                httpResponse.Close();
        }

        return resultString;
    }
}
