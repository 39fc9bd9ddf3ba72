/// <summary>
/// Two values, No and Yes, numbered 0 and 1 by declaration order.
/// </summary>
public enum ColourChange
{
    No,
    Yes
}
