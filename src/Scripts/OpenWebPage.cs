/*
 * Opens a fixed web page in the system browser.
 */
using UnityEngine;

public class OpenWebPage : MonoBehaviour
{
    public void OpenPage()
    {
        Application.OpenURL("http://www.toycompany.example/sites/product/index.html");
    }
}
