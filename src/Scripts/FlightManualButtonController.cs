/*
 * Turns a button and its level-change component on or off every frame, based on the current Wi-Fi
 * network.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FlightManualButtonController : MonoBehaviour
{
    private Button m_Button;
    private GoToLevel m_GoToLevel;

    private void Awake()
    {
        m_Button = GetComponent<Button>();
        m_GoToLevel = GetComponent<GoToLevel>();
    }

    private void Update()
    {
        Check();
    }

    private void Check()
    {
        if (WiFiManager.WiFiIsConnected())
        {
            if (WiFiManager.GetCurrentNetworkSsid().Contains("SKYVIPER"))
            {
                // A network name with the first marker plus any underscore or the second marker
                // blocks navigation. A connected network without the first marker leaves the
                // previous state unchanged.
                if (WiFiManager.GetCurrentNetworkSsid().Contains("__") || WiFiManager.GetCurrentNetworkSsid().Contains("_") || WiFiManager.GetCurrentNetworkSsid().Contains("SMARP"))
                {
                    m_Button.interactable = false;
                    m_GoToLevel.enabled = false;
                }
                else
                {
                    m_Button.interactable = true;
                    m_GoToLevel.enabled = true;
                }
            }
        }
        else
        {
            m_Button.interactable = true;
            m_GoToLevel.enabled = true;
        }
    }
}
