namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU
{
    /// <summary>
    /// Codes 1–8 are generic, and PER_USER at 256 marks where group codes start. A cast value such
    /// as 9 or 300 has no name.
    /// </summary>
    public enum McuMgrErrorCode
    {
        /** No error. */
        OK = 0,

        /** Unknown error. */
        UNKNOWN = 1,

        /** Insufficient memory. */
        NO_MEMORY = 2,

        /** Invalid parameter. */
        IN_VALUE = 3,

        /** Operation timed out. */
        TIMEOUT = 4,

        /** Entry was not found. */
        NO_ENTRY = 5,

        /** Operation is not valid in the current state. */
        BAD_STATE = 6,

        /** Response too large. */
        TOO_LARGE = 7,

        /** Operation not supported. */
        NOT_SUPPORTED = 8,

        /** Other error codes can be group specific. */
        PER_USER = 256
    }
}
