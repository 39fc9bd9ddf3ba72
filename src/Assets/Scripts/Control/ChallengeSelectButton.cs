/*
 * Drives one challenge tile in the selection grid: click handling, lock display, a reward-coloured
 * sash and the highlight of three free-flight level icons. A second after Start it looks up its
 * child Icon and Sash images and the three level icons in the scene, then colours and locks itself
 * from the shared ChallengeLock. A click on an unlocked tile raises onClick, and a click on a
 * locked one flashes the sash red. Every click, locked or not, updates the ChallengeLock reward
 * image and the static current challenge index.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class ChallengeSelectButton : MonoBehaviour, IPointerClickHandler
{
    public string challengeNumberText;
    public string title;
    public string levelName;
    public Sprite thumbnail;

    public Image image;
    public Image sash;

    public Color selected;
    public Color unselected;
    public Color inactive;

    public Color lockedIconColour;

    public Sprite selectedImage;
    public Sprite unselectedImage;

    public Sprite iconImage;
    public Sprite lockedSprite;

    public bool locked;

    bool stateSelected;
    public int challengeNumber;

    public bool unlockAll;

    public float bronzeTime = 60;
    public float silverTime = 40;
    public float goldTime = 20;

    bool flashing;

    Image icon;

    public Image plainFFIcon;
    public Image creepyFFIcon;
    public Image cabinFFIcon;

    public Color highlight;

    /// <summary>
    /// Listeners receive the clicked button; raised by unlocked clicks and by SetAsDefault.
    /// </summary>
    internal ChallengeClickedEvent onClick = new ChallengeClickedEvent();

    public class ChallengeClickedEvent : UnityEvent<ChallengeSelectButton> { }

    // Use this for initialization
    void Start()
    {
        // Until this runs, icon is unset and locked keeps its serialized value.
        Invoke("FreeFlightIcons", 1f);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if(!locked)
        {         
            onClick.Invoke(this);
        }
        else
        {
            if(!flashing)
            {
                StartCoroutine(RedFlash());
                // StartCoroutine has already run RedFlash up to its first wait, so setting the
                // flag here still blocks repeat flashes until the coroutine clears it.
                flashing = true;
            }
            
        }

        ChallengeLock challengeLock = GameObject.FindObjectOfType<ChallengeLock>();
        challengeLock.CheckReward(challengeNumber);
        ChallengeLock.currentChallenge = this.challengeNumber;

        if(plainFFIcon != null || creepyFFIcon != null || cabinFFIcon != null)
        {
            // A level name other than these three leaves the icon colours unchanged.
            switch(levelName)
            {
                case "PlainLevel":
                    plainFFIcon.color = highlight;
                    creepyFFIcon.color = Color.white;
                    cabinFFIcon.color = Color.white;
                    break;

                case "CreepyCastle_FF":
                    plainFFIcon.color = Color.white;
                    creepyFFIcon.color = highlight;
                    cabinFFIcon.color = Color.white;
                    break;

                case "CabinInTheWoods":
                    plainFFIcon.color = Color.white;
                    creepyFFIcon.color = Color.white;
                    cabinFFIcon.color = highlight;
                    break;
        }
        }
        
    }

    internal void SetSelected(bool state)
    {
        stateSelected = state;
        DoSpriteCheck();
    }

    /// <summary>
    /// Raises onClick without the lock check or the reward update done on a real click.
    /// </summary>
    public void SetAsDefault()
    {
        onClick.Invoke(this);
    }

    public void SplitText()
    {
        if (!string.IsNullOrEmpty(title))
        {
            string separatingChars = ":";

            char[] sep = separatingChars.ToCharArray();
            string[] words = title.Split(sep);

            if (words.Length > 0)
            {
                try
                {
                    // "3:Hover Race" gives number "3" and title "Hover Race"; a title with no
                    // colon throws on words[1], which is caught, and the title stays as it is.
                    title = words[1];
                    challengeNumberText = words[0];
                }
                catch(Exception)
                {

                }
            }
        }
    }

    IEnumerator RedFlash()
    {
        Color currentColour = sash.color;

        sash.color = Color.red;
        yield return new WaitForSeconds(0.1f);
        sash.color = currentColour;
        yield return new WaitForSeconds(0.1f);
        sash.color = Color.red;
        yield return new WaitForSeconds(0.1f);
        sash.color = currentColour;
        flashing = false;
    }

    void DoSpriteCheck()
    {
        ChallengeLock challengeLock = GameObject.FindObjectOfType<ChallengeLock>();

        // challengeNumber must be a valid index into the ChallengeLock list.
        locked = !(challengeLock.challenges[challengeNumber].unlocked);

        if (locked == true)
        {
            if(sash != null)
            {
                sash.sprite = lockedSprite;
            }

            if(icon != null)
            {
                icon.color = lockedIconColour;
            }

            return;
        }
        else
        {
            // Only the unlocked branch sets the background sprite; the sash sprite set while
            // locked is not restored here.
            image.sprite = stateSelected ? selectedImage : unselectedImage;
        }

    }

	public void ResetIconColour()
    {
        plainFFIcon.color = Color.white;
        creepyFFIcon.color = Color.white;
        cabinFFIcon.color = Color.white;
    }

    void FreeFlightIcons()
    {
        if (transform.Find("Icon") != null)
        {
            icon = transform.Find("Icon").GetComponent<Image>();
        }

        if (transform.Find("Sash") != null)
        {
            // A child named Sash replaces the inspector's sash reference.
            sash = transform.Find("Sash").GetComponent<Image>();
        }
        if (iconImage != null)
        {
            icon.sprite = iconImage;
        }

        // GameObject.Find returns null when no object has this name, so these lines need all three
        // level clones in the scene.
        plainFFIcon = GameObject.Find("PlainLevel(Clone)").transform.Find("Icon").GetComponent<Image>();
        creepyFFIcon = GameObject.Find("CreepyCastle(Clone)").transform.Find("Icon").GetComponent<Image>();
        cabinFFIcon = GameObject.Find("CabinInTheWoods(Clone)").transform.Find("Icon").GetComponent<Image>();

        ChallengeLock challengeLock = GameObject.FindObjectOfType<ChallengeLock>();
        if (sash != null)
        {
            sash.color = challengeLock.RewardColour(challengeNumber);
        }


        SplitText();

        DoSpriteCheck();
    }
}
