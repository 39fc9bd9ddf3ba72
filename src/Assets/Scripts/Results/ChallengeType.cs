/// <summary>
/// Two values: Race is 0 and Camera is 1.
/// </summary>
public enum ChallengeType
{
    Race,
    Camera
}
