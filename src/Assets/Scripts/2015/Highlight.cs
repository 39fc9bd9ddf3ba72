/// <summary>
/// Two values: No is 0 and Yes is 1.
/// </summary>
public enum Highlight
{
    No,
    Yes
}
