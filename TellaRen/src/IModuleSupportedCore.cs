/*
 * Merges the shared core and every listed module core contract into one interface, adding app-wide
 * session state. That state covers screen lock status and its last deactivation time, forced
 * logout flags and reason, and login completion. It also covers resource logout and paired
 * subscribe/unsubscribe calls for session invalidation.
 */
using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving;
using DalviDex.AssistedLiving.Communication;
using DalviDex.AssistedLiving.DigitalKey;
using DalviDex.AssistedLiving.TimeAndAttendance;
using DalviDex.AssistedLiving.PersonalAssistance;
using SharedCore;

namespace TellaRen
{
    public interface IModuleSupportedCore : IAssistedLivingSupportedCore, ISharedCore, ITimeAndAttendanceSupportedCore,
        IDigitalKeySupportedCore, IAssistedLivingCommunicationSupportedCore, IPersonalAssistanceSupportedCore
    {
        bool ScreenLockActive { get; set; }
        DateTime LastScreenLockDeactivationTime { get; set; }

        bool ForcedLogoutSignaled { get; set; }
        bool ForceResourceLogout { get; set; }
        String ForceResourceLogoutReson { get; set; }

        bool LoginCompleted { get; set; }
        Task LogoutResource();

        void SubscribeToSessionInvalid();
        void UnsubscribeToSessionInvalid();
    }
}
