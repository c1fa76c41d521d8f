/*
 * Aggregates one instance of each personal assistance page id class, created with the
 * PersonalAssistance object. AbstractPAPage is exposed as its own instance as well, and
 * ActiveWorkShiftPage and PALocksPage each carry their own inherited copy of its timesheets id.
 * Property names drop the PA prefix, except PALocksPage and AbstractPAPage.
 */
namespace SharedResources.AutomationIds.QuabeLio
{
    public class PersonalAssistance
    {
        public AbstractPAPage AbstractPAPage { get; } = new AbstractPAPage();
        public PAActiveWorkShiftPage ActiveWorkShiftPage { get; } = new PAActiveWorkShiftPage();
        public PALocksPage PALocksPage { get; } = new PALocksPage();
        public PAMainPage MainPage { get; } = new PAMainPage();
        public PATimesheetDetailsPage TimesheetDetailsPage { get; } = new PATimesheetDetailsPage();
        public PATimesheetHelpPage TimesheetHelpPage { get; } = new PATimesheetHelpPage();
        public PATimesheetSigningDonePage TimesheetSigningDonePage { get; } = new PATimesheetSigningDonePage();
        public PATimeSheetMainPage TimeSheetMainPage { get; } = new PATimeSheetMainPage();
        public PAWaitForMobileBankIdPage WaitForMobileBankIdPage { get; } = new PAWaitForMobileBankIdPage();
        public PAVerifyWorkshiftPage VerifyWorkshiftPage { get; } = new PAVerifyWorkshiftPage();
    }
}
