/// <summary>
/// Ten values: None (0), then the controls AutoLaunch through RollLeft (9).
/// </summary>
public enum HighlightButtonType
{
    None,
    AutoLaunch,
    ThrottleUp,
    ThrottleDown,
    YawLeft,
    YawRight,
    PitchForward,
    PitchBack,
    RollRight,
    RollLeft
}
