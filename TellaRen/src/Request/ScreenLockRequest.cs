/*
 * Locks or unlocks the screen for the logged-in user, depending on Operation. Preconditions accept
 * only the Basic and YubiKey login methods; any other method throws OperationNotSupported. Unlock
 * checks the entered password against the stored resources before lifting the lock, while Lock
 * activates it with no check.
 */
using System;
using System.Threading.Tasks;
using SharedCore;
using SharedCore.Device;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Request;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Settings;
using TellaRen.Response;

namespace TellaRen.Request
{
    public class ScreenLockRequest : AbstractLoggedInRequest<ScreenLockResponse, IModuleSupportedCore>
    {
        private readonly string DEBUG_TAG = "ScreenLockRequest";
        public string Password { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to Lock, the enum's first member, so a request whose operation is never set
        /// locks the screen.
        /// </summary>
        public ScreenLockRequestType Operation { set; get; }

        protected override async Task VerifyPreconditions()
        {
            await base.VerifyPreconditions();
            switch (Core.Settings.GetCoreSetting<LoginMethod>(AssistedLivingSettingTypes.LoginMethodType))
            {
                case LoginMethod.Basic:
                case LoginMethod.YubiKey:
                    {
                        break;
                    }
                default:
                    {
                        throw new SharedCoreException(SharedCoreErrorCode.OperationNotSupported);
                    }
            }
        }

        protected override async Task<ScreenLockResponse> ProcessRequest()
        {

            if (Operation == ScreenLockRequestType.Unlock)
            {
                Logger.Debug("UnlockScreenLockRequest", "Checking password", nameof(ProcessRequest));

                // A current user with no matching resource is reported as invalid credentials
                // rather than as a separate error.
                Resource currentResource = await Core.AssistedLivingManager.Model.GetResourceByObjectId(Core.AssistedLivingManager.Authorization.CurrentUserId);
                if (currentResource == null)
                {
                    throw new SharedCoreException(SharedCoreErrorCode.InvalidCredentials);
                }

                ResourceCollection resources = await Core.AssistedLivingManager.Model.GetAllResources();

                // Matches any resource whose login name equals the current user's when both are
                // upper-cased, so abc matches ABC. The resource's stored hash must also equal
                // Password hashed with that resource's own salt.
                bool success = resources.Exists(res => res.LoginName.ToUpper().Equals(currentResource.LoginName.ToUpper()) && res.PasswordValue.Equals(HashHelper.HashPassword(Password, res.PasswordSalt)));
                if (!success)
                {
                    throw new SharedCoreException(SharedCoreErrorCode.InvalidCredentials);
                }
                // The internal unlock runs only after the password check passes; on failure the
                // exception leaves the lock in place.
                await Core.InactivateScreenLockInternal();
            }
            else
            {
                await Core.ActivateScreenLockInternal();
            }
            return new ScreenLockResponse();
        }

		public enum ScreenLockRequestType
		{
			Lock,
			Unlock
		}
    }
}
