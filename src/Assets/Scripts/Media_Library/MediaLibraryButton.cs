/*
 * Handles clicks on the photo, video and all filter buttons of the media library. A click picks a
 * new filter on the scene's PopulateLibrary, then calls ClearOnClose and Refresh on it, in that
 * order. The button group is then recoloured so that only the entry whose position equals the
 * filter's integer value looks pressed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class MediaLibraryButton : MonoBehaviour, IPointerClickHandler
{
    [Header("Media Type")]
    public bool photo;
    public bool video;
    public bool all;

    /// <summary>
    /// Element i of this array is drawn pressed when (int)lib.filter equals i, so the order of the
    /// group must follow the numeric values of FilterState.
    /// </summary>
    public MediaLibraryButton[] buttons;

    [Header("UI")]
    public Image background;
    public Image icon;
    public Text text;

    [Header("UI Colours")]
    public Color green;
    public Color white;

    public void OnPointerClick(PointerEventData data)
    {
        PopulateLibrary lib = FindObjectOfType<PopulateLibrary>();

        // Pressing the photo button while Photos is already active switches back to All; any other
        // state selects Photos. The video branch below works the same way for Videos.
        if (photo)
        {
            if (lib.filter == FilterState.Photos)
            {
                lib.filter = FilterState.All;
                lib.ClearOnClose();
                lib.Refresh();

                int index = (int)lib.filter;
                SetIndex(index);
            }
            else
            {
                lib.filter = FilterState.Photos;
                lib.ClearOnClose();
                lib.Refresh();

                int index = (int)lib.filter;
                SetIndex(index);
            }
        }


        if (video)
        {
            if (lib.filter == FilterState.Videos)
            {
                lib.filter = FilterState.All;
                lib.ClearOnClose();
                lib.Refresh();

                int index = (int)lib.filter;
                SetIndex(index);
            }
            else
            {
                lib.filter = FilterState.Videos;
                lib.ClearOnClose();
                lib.Refresh();

                int index = (int)lib.filter;
                SetIndex(index);
            }
        }


        // The all button acts only while Photos or Videos is active; when the filter is already
        // All, nothing changes, colours included.
        if (all)
        {
            if (lib.filter == FilterState.Photos)
            {
                lib.filter = FilterState.All;
                lib.ClearOnClose();
                lib.Refresh();

                int index = (int)lib.filter;
                SetIndex(index);
            }
            else if (lib.filter == FilterState.Videos)
            {
                lib.filter = FilterState.All;
                lib.ClearOnClose();
                lib.Refresh();

                int index = (int)lib.filter;
                SetIndex(index);
            }
        }
    }

    /// <summary>
    /// Every button in the group is recoloured, so an index outside 0 to Length-1 leaves all of
    /// them unpressed.
    /// </summary>
    private void SetIndex(int index)
    {
        for (int i = 0; i < buttons.Length; i++)
        {
            if (index == i)
            {
                buttons[i].ColourSwap(true);
            }
            else
            {
                buttons[i].ColourSwap(false);
            }
        }
    }

    /// <summary>
    /// Pressed shows a white background with green icon and text; unpressed shows the reverse.
    /// </summary>
    private void ColourSwap(bool isPressed)
    {
        if (isPressed)
        {
            background.color = white;
            icon.color = green;
            text.color = green;
        }
        else
        {
            background.color = green;
            icon.color = white;
            text.color = white;
        }
    }

}
