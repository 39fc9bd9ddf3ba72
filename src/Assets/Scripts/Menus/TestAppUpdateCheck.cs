/*
 * Provides an on-screen IMGUI panel for exercising AppUpdateCheck. One button checks cached data
 * at once and reports the result; another starts an asynchronous server check; a third opens the
 * store. While a server check runs, state is Checking, and the completion and failure events,
 * subscribed in Start and removed in OnDestroy, set the message and return state to Idle.
 */
using UnityEngine;
using UnityEngine.Events;

public class TestAppUpdateCheck : MonoBehaviour
{
    public AppUpdateCheck appUpdateCheck;

    enum EState
    {
        Idle,
        Checking,
    }
    EState state;
    string message;
    AppUpdateCheck.EResult result;

    void Start()
    {
        appUpdateCheck.onUpdateAvailableCheckCompleted += HandleUpdateAvailableCheckCompleted;
        appUpdateCheck.onUpdateAvailableCheckFailed += HandleUpdateAvailableCheckFailed;
    }

    void OnDestroy()
    {
        appUpdateCheck.onUpdateAvailableCheckCompleted -= HandleUpdateAvailableCheckCompleted;
        appUpdateCheck.onUpdateAvailableCheckFailed -= HandleUpdateAvailableCheckFailed;
    }

    void OnGUI()
    {
        Matrix4x4 previousMatrix = GUI.matrix;
        // Scales the GUI so the layout is sized for a 300 pixel high screen; a 1080 high screen
        // gives a factor of 3.6.
        float scale = Screen.height / 300f;
        GUI.matrix = Matrix4x4.Scale(new Vector3(scale, scale, 1f));

        GUILayout.BeginVertical();

        if (GUILayout.Button("Check cached response for available update"))
        {
            AppUpdateCheck.EResult cachedResult;
            if (AppUpdateCheck.CheckAgainstCachedData(out cachedResult))
            {
                message = "Cached response check completed - result=" + cachedResult;
            }
            else
            {
                message = "Cached response check failed";
            }
        }

        // While a check is pending, a label replaces the button, so a second server check cannot
        // be started.
        if (state == EState.Checking)
        {
            GUILayout.Label("Checking");
        }
        else if (GUILayout.Button("Check server for available update"))
        {
            state = EState.Checking;
            // If the check does not start, no event will arrive, so the state is returned to Idle
            // here.
            if (!appUpdateCheck.StartUpdateAvailableCheck())
            {
                message = "Did not start check";
                state = EState.Idle;
            }
        }

        if (message != null)
        {
            GUILayout.Label(message);
        }

        if (GUILayout.Button("Go to store"))
        {
            AppUpdateCheck.PerformUpdate();
        }

        GUILayout.EndVertical();

        // Restoring the matrix keeps this scaling from affecting other GUI drawn afterward.
        GUI.matrix = previousMatrix;
    }

    void HandleUpdateAvailableCheckCompleted(AppUpdateCheck.EResult result)
    {
        message = "Server check completed - result=" + result;
        this.result = result;
        state = EState.Idle;
    }

    void HandleUpdateAvailableCheckFailed()
    {
        message = "Server check failed";
        state = EState.Idle;
    }



}
