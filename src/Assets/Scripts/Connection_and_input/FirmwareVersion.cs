/// <summary>
/// Parses a dotted version string into major, minor and revision numbers and answers ordering and
/// feature checks from them; every check except comparing against null gives false unless both
/// versions parsed.
/// </summary>
public class FirmwareVersion
{
    bool isGood;
    int majorNumber;
    int minorNumber;
    int revisionNumber;

    public FirmwareVersion(string name)
    {
        this.name = name;

        isGood = false;
        string[] numbers = name.Split('.');
        if (numbers.Length >= 3)
        {
            isGood = int.TryParse(numbers[0], out majorNumber);
            isGood &= int.TryParse(numbers[1], out minorNumber);
            isGood &= int.TryParse(numbers[2], out revisionNumber);
        }
    }

    public string name { get; private set; }

    public bool IsCompatibleWith(FirmwareVersion other)
    {
        return isGood && other.isGood && minorNumber == other.minorNumber;
    }

    public bool IsLaterThan(FirmwareVersion other)
    {
        bool isLaterVersion = false;
        if (other == null)
        {
            // A null version counts as older than any version.
            isLaterVersion = true;
        }
        else if (isGood && other.isGood)
        {
            if (majorNumber > other.majorNumber)
            {
                isLaterVersion = true;
            }
            else if (majorNumber == other.majorNumber)
            {
                // Equal majors compare revisions only, so 3.1.14 is later than 3.2.13.
                isLaterVersion = revisionNumber > other.revisionNumber;
            }
        }
        return isLaterVersion;
    }

    public bool doesHaveRecoveryPartition
    {
        get { return isGood && minorNumber == 2; }
    }

    public bool doesRebootAfterFirmwareUpdate
    {
        // For example, 4.0.0 and 3.0.14 qualify, while 3.9.13 does not.
        get { return isGood && (majorNumber > 3 || revisionNumber >= 14); }
    }
}
