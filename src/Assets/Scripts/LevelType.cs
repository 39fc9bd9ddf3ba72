/// <summary>
/// Two values: LapCounterOff is 0 and LapCounterOn is 1.
/// </summary>
public enum LevelType
{
    LapCounterOff,
    LapCounterOn
}
