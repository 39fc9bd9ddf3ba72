// The transmitter's button byte; only NONE (no button pressed) is known to be 0.
public enum ControllerButtons
{
    NONE,
    AUTO,
    STUNT,
    MODE,
    ALTUP,
    ALTDOWN
}
