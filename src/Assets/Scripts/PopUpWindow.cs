using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PopUpWindow : MonoBehaviour, IPointerClickHandler
{
    SpecialConditionsLock sCL;
    ChallengeSelectButton cSB;

    public bool locked;

    Image image;

    // Use this for initialization
    void Start()
    {
        sCL = FindObjectOfType<SpecialConditionsLock>();
        cSB = gameObject.GetComponent<ChallengeSelectButton>();
        image = gameObject.GetComponent<Image>();

        image.color = cSB.unselected;
    }

    /// <summary>
    /// If the challenge is locked, it opens up the pop up
    /// </summary>
    /// <param name="eventData"></param>
    /// 
    public void OnPointerClick(PointerEventData eventData)
    {
        if(locked)
        {
            sCL.PopUp();
        }
    }
}
