/*
 * Takes a photo on demand. DoFlash records the player camera's pose and scores it against the
 * nearest PercentOfTarget. It stores the result in cameraPositions for the results screen and
 * hands the target and score to PhotoController for a preview. A white Image fades in and out as
 * the flash, and doingFlash makes overlapping shots share one fade.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CameraFlashEffect : MonoBehaviour
{
    public List<CameraPositions> cameraPositions = new List<CameraPositions>();
    Image image;
    bool doingFlash;

    void Start()
    {
        image = GetComponent<Image>(); 
    }

    public void DoFlash()
    {
        Control control = FindObjectOfType<Control>();
        CameraPositions pos = new CameraPositions();
        pos.pos = control.transform.position;
        pos.rot = control.transform.rotation;

        PercentOfTarget finalTarget = null;
        float magSqr = Mathf.Infinity;
        Vector3 camPos = FindObjectOfType<Control>().transform.position;

        // Compares squared distances, which avoids square roots; at least one PercentOfTarget must
        // exist, or finalTarget stays null.
        PercentOfTarget[] targets = FindObjectsOfType<PercentOfTarget>();
        //Find the target nearest to the camera.
        foreach (PercentOfTarget target in targets)
        {
            Vector3 diff = target.transform.position - camPos;
            float curDistance = diff.sqrMagnitude;

            if (curDistance < magSqr)
            {
                magSqr = curDistance;
                finalTarget = target;
            }
        }


        pos.score = finalTarget.GetPercent(true);
        cameraPositions.Add(pos);

        if (!doingFlash)
            StartCoroutine(FlashFX()); 

        PhotoController pC = FindObjectOfType<PhotoController>();
        pC.currentPhotoTarget = finalTarget.photoTarget;
        pC.ShowPhotoPreview(pos.score);
    }

    IEnumerator FlashFX()
    {
        doingFlash = true;
        // At 20 alpha per second the fade in takes about 0.05 seconds, and the fade out at 10 per
        // second takes about 0.1 seconds.
        float alpha = 0; 
        while (image.color.a < 1)
        {
            alpha += (10 * 2f) * Time.deltaTime;
            image.color = new Color(1, 1, 1, alpha);
            yield return null;
        }

        while (image.color.a > 0)
        {
            alpha -= 10 * Time.deltaTime;
            image.color = new Color(1, 1, 1, alpha);
            yield return null;
        }

        // Sets alpha to exactly zero, since the last step of the fade out can leave it below zero.
        image.color = new Color(1, 1, 1, 0);
        doingFlash = false;
    }

}

public class CameraPositions
{
    public Vector3 pos;
    public Quaternion rot;
    public float score;
}
