/*
 * Eight log kinds. Attempt logs 0–3 take the values 0–3, and success logs 0–3 take the values 4–7.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Communication.Communicators.Tyra
{
    internal enum LogType
    {
        AttemptLog0 = 0,
        AttemptLog1 = 1,
        AttemptLog2 = 2,
        AttemptLog3 = 3,
        SuccessLog0 = 4,
        SuccessLog1 = 5,
        SuccessLog2 = 6,
        SuccessLog3 = 7
    }
}
