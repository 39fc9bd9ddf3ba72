/*
 * Serializable record of a challenge's name, unlock and completion flags, and reward.
 */
using System;

[Serializable]
public class ChallengeData
{
    public string name;
    public bool unlocked;
    public bool isComplete;
    public int rewardNumber;
}
