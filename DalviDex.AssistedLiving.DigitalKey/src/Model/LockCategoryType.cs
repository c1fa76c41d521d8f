/*
 * Lock categories numbered 0–3, with Unknown set to 255.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    public enum LockCategoryType
    {
        ClientLock,
        LocationLock,
        KeySafeLock,
        MedicineCabinetLock,
        Unknown = 255
    }
}
