// Numbers match ChallengeData.rewardNumber (see ChallengeLock.GetMedalProgress).
public enum MedalType
{
    None = 0,
    Bronze = 1,
    Silver = 2,
    Gold = 3
}
