/*
 * Builds the end-of-challenge results screen. At start it takes recorded videos from RecordTimer
 * or photos from CameraFlashEffect. It aims one display camera per item at that item's saved pose
 * and renders it into a matching render texture, then ranks the items by score and shows the top
 * three. The sum of those three divided by three goes to ResultMessenger, and the challenges
 * listed by ResultMessenger are unlocked and saved. PlayVideo replays a shown video by stepping
 * its camera through the recorded poses one frame at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CameraChallengeResults : MonoBehaviour
{
    public List<RecordedPosition> videos = new List<RecordedPosition>();
    public List<CameraPositions> pictures = new List<CameraPositions>();
    public PhotoVideo challengeType;
    public RawImage[] mediaDisplays;
    public GameObject[] secondAndThirdBestImage;
    public GameObject noMediaFoundText;
    public Image[] stars;
    public Camera[] displayCameras;
    public RenderTexture[] renderTextures;
    public Text[] scoreText;
    public Text finalScore;
    public GameObject targets;
    public ParticleSystem[] particle;
    public int numberOfVideos;

    private RecordTimer recordTimer;

    public List<ChallengeData> challenges = new List<ChallengeData>();

    void Start()
    {
        recordTimer = FindObjectOfType<RecordTimer>();

        if (challengeType == PhotoVideo.Video)
        {
            finalScore.text = "BEST VIDEO SCORE";
            numberOfVideos = recordTimer.videosRecorded;
            // Hides the extra result slots when videosRecorded is 1 or 2, and case 1 also shows
            // the no-media text; any other count leaves the slots as the scene has them.
            switch (numberOfVideos)
            {
                case 1:
                    secondAndThirdBestImage[0].SetActive(false);
                    secondAndThirdBestImage[1].SetActive(false);
                    noMediaFoundText.SetActive(true);
                    break;
                case 2:
                    secondAndThirdBestImage[1].SetActive(false);
                    break;
                default:
                    break;
            }
            VideoSetup();
            targets.SetActive(false);
        }
        if (challengeType == PhotoVideo.Photo)
        {
            finalScore.text = "BEST PHOTO SCORE";
            PhotoSetup();
            targets.SetActive(false);
            if (particle[0] != null)
            {
                particle[0].Pause();
            }
            if (particle[1] != null)
            {
                particle[1].Pause();
            }
        }

        challenges = ChallengeLock.GetLoadedChalleneges();
        int[] data = FindObjectOfType<ResultMessenger>().levelsToUnlock;

        // Each entry of levelsToUnlock is an index into the loaded challenge list, so it must be
        // within that list's range.
        foreach (int item in data)
        {
            challenges[item].unlocked = true;
        }
        ChallengeLock.SaveResults(challenges);
    }

    void VideoSetup()
    {
        List<ScoreData> scoreData = new List<ScoreData>();

        videos = FindObjectOfType<RecordTimer>().recordedPositions;

        // Camera i, render texture i and video i share one index, and Play relies on this pairing
        // when it maps a display's texture back to an index.
        for (int i = 0; i < videos.Count; i++)
        {
            displayCameras[i].transform.position = videos[i].positions[0];
            displayCameras[i].transform.rotation = videos[i].rotations[0];
            SetScores(i, videos[i].score);
            ScoreData data = new ScoreData();
            data.score = videos[i].score;
            data.textIndex = i;
            data.rText = renderTextures[i];
            data.cameraIndex = i;
            scoreData.Add(data);
            displayCameras[i].targetTexture = renderTextures[i];
        }

        // Sorting highest score first puts the top three at ranks 0 to 2, and SetScores then
        // overwrites the recorded-order texts in those slots.
        scoreData.Sort((a, b) => b.score.CompareTo(a.score));

        float finalTotal = 0;
        for (int i = 0; i < scoreData.Count; i++)
        {
            if (i <= 2)
            {
                finalTotal += scoreData[i].score;
                mediaDisplays[i].texture = scoreData[i].rText;
                SetScores(i, scoreData[i].score);
            }
        }

        // Divides by three whatever the count, so scores of 80 and 40 give 40.
        finalTotal /= 3;
        SetTotal(finalTotal);
    }

    void PhotoSetup()
    {
        List<ScoreData> scoreData = new List<ScoreData>();

        pictures = FindObjectOfType<CameraFlashEffect>().cameraPositions;

        for (int i = 0; i < pictures.Count; i++)
        {
            displayCameras[i].transform.position = pictures[i].pos;
            displayCameras[i].transform.rotation = pictures[i].rot;
            SetScores(i, pictures[i].score);
            ScoreData data = new ScoreData();
            data.score = pictures[i].score;
            data.textIndex = i;
            data.rText = renderTextures[i];
            scoreData.Add(data);
            displayCameras[i].targetTexture = renderTextures[i];
        }

        scoreData.Sort((a, b) => b.score.CompareTo(a.score));

        float finalTotal = 0;
        for (int i = 0; i < scoreData.Count; i++)
        {
            if (i <= 2)
            {
                finalTotal += scoreData[i].score;
                mediaDisplays[i].texture = scoreData[i].rText;
                SetScores(i, scoreData[i].score);
            }
        }

        finalTotal /= 3;
        SetTotal(finalTotal);
    }

    public void PlayVideo(int index)
    {
        if (videos.Count > 0)
        {
            // Finds which render texture the clicked display shows, and that index picks the
            // matching video and camera.
            StartCoroutine(Play(System.Array.IndexOf(renderTextures, mediaDisplays[index].texture)));
        }
    }

    IEnumerator Play(int i)
    {
        {
            // Moves the camera one recorded pose per frame, then puts it back on the first pose so
            // the still preview matches the start.
            for (int num = 0; num < videos[i].positions.Count - 1; num++)
            {
                displayCameras[i].transform.position = videos[i].positions[num];
                displayCameras[i].transform.rotation = videos[i].rotations[num];
                yield return new WaitForEndOfFrame();
            }
        }
        displayCameras[i].transform.position = videos[i].positions[0];
        displayCameras[i].transform.rotation = videos[i].rotations[0];
    }


    void SetScores(int index, float f)
    {
        string scoreString = string.Empty;
        // The cast truncates, so 72.9 shows as 72%, while anything below 15 shows FAIL instead.
        scoreString = ((int)f).ToString() + "%";

        if(f < 15)
        {
            scoreString = "FAIL";
        }
        scoreText[index].text = scoreString;
    }

    void SetTotal(float f)
    {
        ResultMessenger messenger = FindObjectOfType<ResultMessenger>();
        // The averaged score is stored in the messenger's totalTime field.
        messenger.totalTime = f;
    }

    public void LoadResults()
    {
        ResultMessenger messenger = FindObjectOfType<ResultMessenger>();
        messenger.LoadResults();
    }
}

public class ScoreData
{
    public float score;
    public int cameraIndex;
    public RenderTexture rText;
    public int textIndex;
}
