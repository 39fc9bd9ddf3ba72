/// <summary>
/// Four button states, from Normal (0) to Disabled (3), in declared order.
/// </summary>
public enum ButtonState
{
    Normal,
    Highlighted,
    Pressed,
    Disabled
}
