/*
 * Lists app error codes with explicit, non-contiguous numbers, so each member keeps its fixed
 * value.
 */
namespace TellaRen.Exceptions
{
    public enum TellaRenErrorCode
    {
        ForcedSoftwareUpgrade = 6,
        ServerTimeDiffToLarge = 22,
        LoginFailed = 35,
        GeoCodingLocationFailed = 246,
        LocationNotFound = 247,
        LinkIsBroken = 248,
        Cancelled = 249,
        UnsupportedOSVersion = 250,
        FunctionNotSupported = 254,
        Unknown = 255,
    }
}
