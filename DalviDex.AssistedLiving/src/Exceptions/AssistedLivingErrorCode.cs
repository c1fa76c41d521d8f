/*
 * Numeric error codes for this module. Every member has an explicit value, so reordering or adding
 * members leaves existing numbers unchanged. The values are not in source order (32 and 40 come
 * after 42, and 31 after them) and leave gaps, with Unknown at 255.
 */
namespace DalviDex.AssistedLiving.Exceptions
{
    public enum AssistedLivingErrorCode : int
    {
        NoValidLicensekey = 4,
        PhoneNotInOrganisation = 25,
        ResourceHasNoOrganization = 27,
        LoginOnlineIsRequiredForSiths = 29,
        LoginOnlineIsRequiredForYubiKey = 30,
        LoginOnlineIsRequiredForSaml = 42,
        MissingExternalAppVardId = 32,
        MissingExternalAppNetId = 40,
        FailedToReadYubiKey = 31,
        MustChangePassword = 36,
        NewPasswordMissmatch = 37,
        WrongPassword = 38,
        GenerateReportFailed = 39,
        MissingExternalAppDocumentation = 41,
        HELPFRIEND_BLUETOOTH_ADDRESS_EMPTY = 70,
        LegacyModeNotActivated = 71,
        MissingClient = 125,
        ValidationFailureException = 152,

        MissingClientMessage = 170,

        EditBreakFailed = 200,
        PersonalAssistanceSigningMethodNotSupported = 201,
        PersonalAssistanceTimesheetSigningCancelled = 202,
        TheShiftDidNotMeetTheMinIntervalCriterion = 203,

        ScreenLockImminent = 245,

        Unknown = 255
    }
}
