/// <summary>
/// Media library filter; the value indexes the filter tab buttons.
/// </summary>
public enum FilterState
{
    All,
    Photos,
    Videos
}
