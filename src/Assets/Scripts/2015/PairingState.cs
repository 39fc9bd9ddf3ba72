/// <summary>
/// Seven pairing stages, from None (0) to PairingFailed (6), in declared order.
/// </summary>
public enum PairingState
{
    None,
    Searching,
    Found,
    SearchFailed,
    Pairing,
    Paired,
    PairingFailed
}
