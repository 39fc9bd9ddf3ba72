using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;

public class SlideShow : MonoBehaviour
{

    public List<Texture2D> beautyShots = new List<Texture2D>();
    public List<string> loadedPhotos = new List<string>();
    public RawImage secondaryImage;
    public List<Texture2D> currentSelection = new List<Texture2D>();
    int currentPhoto;
    public float displayTime = 3f;
    public float fadeSpeed = 2f;

    // Start is called before the first frame update
    void Start()
    {
        ChooseSlideShowPictures();
    }

    void ChooseSlideShowPictures()
    {
        Int32 count = 0;
        List<Texture2D> tempPhotos = new List<Texture2D>();
        tempPhotos.Clear();
        DirectoryInfo dir = new DirectoryInfo(Application.persistentDataPath);
        var info = Directory.GetFiles(Application.persistentDataPath);

        foreach (string file in info)
        {
            // GetFiles already returns full paths, and Path.Combine returns the second argument
            // unchanged when it is rooted.
            string path = Path.Combine(Application.persistentDataPath, file);

            // Only the first six files whose path contains "Photo_" are loaded, in the order
            // GetFiles returns them.
            if(path.Contains("Photo_") && count < 6)
            {
                Texture2D photo = new Texture2D(2, 2);
                photo.LoadImage(File.ReadAllBytes(path));
                tempPhotos.Add(photo);
                count++;
            }
        }

        SetCurrentSelection(tempPhotos);

    }
    void SetCurrentSelection(List<Texture2D> photos)
    {
        currentSelection = photos;

        // When no photos are found, beautyShots must hold at least one texture, since
        // DisplayRandomPhoto indexes into it.
        if (currentSelection.Count < 1)
        {
            currentSelection = beautyShots;
        }

        DisplayRandomPhoto();
    }
    void DisplayRandomPhoto()
    {
        int randIndex = UnityEngine.Random.Range(0, currentSelection.Count);
        GetComponent<RawImage>().texture = currentSelection[randIndex];
        currentPhoto = randIndex;

        // The slideshow starts only when loadedPhotos has entries; otherwise one random picture
        // stays on screen.
        if (loadedPhotos.Count > 0)
            StartCoroutine(DoSlideShow());
    }
    IEnumerator DoSlideShow()
    {

        //image one is visible - after display time, image two fades in over image 1
        //after fade in is complete, pause
        //switch image and reset fade on image two, then pause

        if (currentPhoto < currentSelection.Count - 1)
        {
            currentPhoto++;
        }
        else
        {
            currentPhoto = 0;
        }

        // With 4 photos and currentPhoto 3, secondaryPhoto is 0.
        int secondaryPhoto = (currentPhoto + 1) % currentSelection.Count;

        yield return new WaitForSeconds(displayTime);

        //fade logic - activate image two and currently it is transparent
        //have it fade in until it is fully visible
        secondaryImage.texture = currentSelection[secondaryPhoto];

        //fade in the photo
        float fadeAlphaIn = 0f;

        while (fadeAlphaIn < 1f)
        {
            // One fade lasts about 1 / fadeSpeed seconds, so 0.5 s at the default of 2.
            fadeAlphaIn += 1f * Time.deltaTime * fadeSpeed;
            secondaryImage.color = new Color(1f, 1f, 1f, fadeAlphaIn);
            yield return null;
        }

        //pause
        yield return new WaitForSeconds(displayTime);

        // The base texture changes while the overlay is fully opaque, so the swap is not seen.
        GetComponent<RawImage>().texture = currentSelection[currentPhoto];

        //fade out image two, then start over with new photos
        float fadeAlphaOut = 1f;
        while (fadeAlphaOut > 0f)
        {
            fadeAlphaOut -= 1f * Time.deltaTime * fadeSpeed;
            secondaryImage.color = new Color(1f, 1f, 1f, fadeAlphaOut);
            yield return null;
        }

        StartCoroutine(DoSlideShow());
    }

}
