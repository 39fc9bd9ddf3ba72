/*
 * Steps through a list of UI message objects with an on-screen debug button, showing one at a
 * time. Each press either toggles a GPS hold message through its on and off tests, reactivates a
 * hidden copy, or hides the other messages and shows a copy of the current one. The copy lives in
 * m_TestObj and the counters persist between presses, so the order of presses decides what appears
 * next.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DebugMessageController : MonoBehaviour
{
    /// <summary>
    /// Index of the next message to show; it wraps to 0 once it passes the end of MessagesToShow.
    /// </summary>
    private int m_MessageIndex = 0;
    private GameObject m_TestObj;
    private Canvas m_TextCanvas;
    private TranslatedText[] m_TranslList;
    private TranslatedTextMesh[] m_TranslMeshList;
    public GameObject[] MessagesToShow;

    /// <summary>
    /// Two-press sequence for GPS hold messages: the first press sets the on flag, the second sets
    /// the off flag, then both reset.
    /// </summary>
    private bool m_HasShownGPSHoldon = false;
    private bool m_HasShownGPSHoldoff = false;

    private void OnGUI()
    {
        // A 100 by 100 button placed 100 pixels down from the top-right corner of the screen.
        if (GUI.Button(new Rect(Screen.width - 100, 100, 100, 100), "next message"))
        {
            if(m_MessageIndex >= MessagesToShow.Length)
            {
                m_MessageIndex = 0;
                m_HasShownGPSHoldon = false;
                m_HasShownGPSHoldoff = false;
            }

            // A GPS hold entry takes two presses, TestOn then TestOff, and only the second press
            // advances the index, so every press returns here without cloning anything.
            if(MessagesToShow[m_MessageIndex] && MessagesToShow[m_MessageIndex].GetComponent<GPSHoldMessage>())
            {
                if (!m_HasShownGPSHoldon)
                {
                    m_HasShownGPSHoldon = true;
                    MessagesToShow[m_MessageIndex].GetComponent<GPSHoldMessage>().TestOn();
                } else if (!m_HasShownGPSHoldoff)
                {
                    m_HasShownGPSHoldoff = true;
                    MessagesToShow[m_MessageIndex].GetComponent<GPSHoldMessage>().TestOff();
                    m_MessageIndex++;
                    m_HasShownGPSHoldon = false;
                    m_HasShownGPSHoldoff = false;
                }
                return;
            }

            // A copy hidden by a null entry in the loop below is shown again on the next press,
            // and that press does nothing else.
            if(m_TestObj && !m_TestObj.activeSelf)
            {
                m_TestObj.SetActive(true);
                return;
            }

            for (int i = 0; i < MessagesToShow.Length; i++)
            {
                // A null entry hides the current copy and is skipped, but the index still advances
                // past it at the end of the press.
                if (!MessagesToShow[i])
                {
                    if (m_TestObj)
                    {
                        m_TestObj.SetActive(false);
                    }
                    continue;
                }
                if (i == m_MessageIndex)
                {
                    Debug.Log(MessagesToShow[m_MessageIndex].name);
                    if (m_TestObj)
                    {
                        m_TestObj.SetActive(false);
                    }
                    
                    DeactivateSiblings(MessagesToShow[m_MessageIndex]);
                    ActivateObjandCheckParent(MessagesToShow[m_MessageIndex], this.gameObject);
                } else
                {
                    if (MessagesToShow[i].activeSelf)
                    {
                        Debug.Log("deaCTIVATE: "+ MessagesToShow[i].name);
                        MessagesToShow[i].SetActive(false);
                    }
                }
            }

            m_MessageIndex++;
        }
    }

    /// <summary>
    /// Clones the entry whose position equals m_MessageIndex under its own parent; the index
    /// argument is checked only against the array length.
    /// </summary>
    private void ShowObjInArray(GameObject[] objects, int index)
    {
        if(index >= objects.Length)
        {
            return;
        }
        for (int i = 0; i < objects.Length; i++)
        {
            if(objects[i] && i == m_MessageIndex)
            {
                if (m_TestObj)
                {
                    m_TestObj.SetActive(false);
                }
                m_TestObj = Instantiate(objects[i], objects[i].transform.parent);//on a canvas'
                MonoBehaviour[] list = m_TestObj.GetComponents<MonoBehaviour>();
                for (int j = 0; j < list.Length; ++j)
                {
                    // Only Image, TranslatedText and TranslatedTextMesh components stay enabled,
                    // so the clone is displayed without its other scripts running.
                    if (!(list[j] is Image) && !(list[j] is TranslatedText)
                        && !(list[j] is TranslatedTextMesh))
                    {
                        list[j].enabled = false;
                    }
                }
                m_TestObj.SetActive(true);
                if(m_TestObj.GetComponent<CanvasGroup>())
                {
                    m_TestObj.GetComponent<CanvasGroup>().alpha = 1;
                }
            }
        }
    }

    private void ShowObjInArray(MonoBehaviour[] objects, int index)
    {
        if (index >= objects.Length)
        {
            return;
        }
        for (int i = 0; i < objects.Length; i++)
        {
            if (objects[i] && i == m_MessageIndex)
            {
                if (m_TestObj)
                {
                    m_TestObj.SetActive(false);
                }
                m_TestObj = Instantiate(objects[i].gameObject, m_TextCanvas.transform);//on a canvas
                MonoBehaviour[] list = m_TestObj.GetComponents<MonoBehaviour>();
                for (int j = 0; j < list.Length; ++j)
                {
                    // TextMeshProUGUI and TextMeshPro are separate classes, so this keeps
                    // TextMeshProUGUI text enabled and disables TextMeshPro along with the other
                    // scripts.
                    if (!(list[j] is Image) && !(list[j] is TranslatedText)
                        && !(list[j] is TranslatedTextMesh) && (!(list[j] is TextMeshProUGUI) || list[j] is TextMeshPro))
                    {
                        list[j].enabled = false;
                    }
                }
                
                m_TestObj.SetActive(true);
                if (m_TestObj.GetComponent<CanvasGroup>())
                {
                    m_TestObj.GetComponent<CanvasGroup>().alpha = 1;
                }

            }
        }
    }

    /// <summary>
    /// Hides source, shows a script-disabled clone beside it, then repeats for each parent up to
    /// target, so m_TestObj ends as the clone of the top ancestor below target. Source must sit
    /// under target, or the walk reaches the scene root and its null parent.
    /// </summary>
    private void ActivateObjandCheckParent(GameObject source, GameObject target)
    {
        source.SetActive(false);
        m_TestObj = Instantiate(source, source.transform.parent);
        MonoBehaviour[] list = m_TestObj.GetComponents<MonoBehaviour>();
        for (int j = 0; j < list.Length; ++j)
        {
            if (!(list[j] is Image) && !(list[j] is TranslatedText)
                && !(list[j] is TranslatedTextMesh) && (!(list[j] is TextMeshProUGUI) || list[j] is TextMeshPro))
            {
                list[j].enabled = false;
            }
        }
        m_TestObj.SetActive(true);
        

        if (source.transform.parent.gameObject != target)
        {
            ActivateObjandCheckParent(source.transform.parent.gameObject, target);
        }
    }

    private void DeactivateSiblings(GameObject obj)
    {
        // Returns early for a message placed directly under this object, so the debug controller's
        // own children stay active.
        if (obj.transform.parent.gameObject == this.gameObject) return;
        // GetComponentsInChildren also returns the parent and deeper descendants, and by default
        // only active ones; the parent test below keeps just the direct siblings.
        RectTransform[] list = obj.transform.parent.GetComponentsInChildren<RectTransform>();
        for (int i = 0; i < list.Length; ++i)
        {
            if(list[i].gameObject != obj && list[i].transform.parent == obj.transform.parent )
                list[i].gameObject.SetActive(false);
        }
    }
}
