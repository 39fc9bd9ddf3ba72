/*
 * Measures an update rate: CountUpdate adds counts, and each time more than updateInterval real
 * seconds have passed, the rate is recomputed and the count starts over.
 */
using UnityEngine;

public class UpdatesPerSecondCounter
{
	float lastInterval;
	int frames = 0;
	float fps;

	public float updateInterval = 0.5f;

    bool hasStarted = false;

    public UpdatesPerSecondCounter()
    {
        frames = 0;
    }

    public int getFrames()
    {
        return frames;
    }

    public string displayString
    {
        get
        {
            CheckForCompleteInterval();
            return fps.ToString("f2");
        }
    }

    /// <summary>
    /// The interval clock starts on the first call, not at construction, so idle time before
    /// counting begins is not included.
    /// </summary>
    public void CountUpdate(int updateCount=1)
    {
        if (!hasStarted)
        {
            lastInterval = Time.realtimeSinceStartup;
            hasStarted = true;
        }

        frames += updateCount;

        CheckForCompleteInterval();
	}

    void CheckForCompleteInterval()
    {
        float timeNow = Time.realtimeSinceStartup;

        // Example: 30 updates over 0.6 seconds gives 50. displayString keeps the last computed
        // value until the next interval completes.
        if (timeNow > lastInterval + updateInterval)
        {
            fps = (float)frames / (timeNow - lastInterval);
            frames = 0;
            lastInterval = timeNow;
        }
    }
}
