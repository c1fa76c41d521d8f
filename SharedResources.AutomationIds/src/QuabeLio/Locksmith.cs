/*
 * Aggregates one instance of each locksmith page id class, created when Locksmith is constructed
 * and kept for its lifetime. HandleFirmwarePage, UpgradeFirmwarePage and FirmwarePage are separate
 * objects, but the first two derive from FirmwarePage, so their inherited ids match FirmwarePage's
 * values.
 */
namespace SharedResources.AutomationIds.QuabeLio
{
    public class Locksmith
    {
        public LockSettingsPage LockSettingsPage { get; } = new LockSettingsPage();
        public LocksmithDetailPage DetailPage { get; } = new LocksmithDetailPage();
        public LocksmithHandleFirmwarePage HandleFirmwarePage { get; } = new LocksmithHandleFirmwarePage();
        public LocksmithStartPage StartPage { get; } = new LocksmithStartPage();
        public LocksmithUpgradeFirmwarePage UpgradeFirmwarePage { get; } = new LocksmithUpgradeFirmwarePage();
        public FirmwarePage FirmwarePage { get; } = new FirmwarePage();
        public LocksmithSelectClientPage SelectClientPage { get; } = new LocksmithSelectClientPage();
        public LocksmithSelectLocationPage SelectLocationPage { get; } = new LocksmithSelectLocationPage();
    }
}
