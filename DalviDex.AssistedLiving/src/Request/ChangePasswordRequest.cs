/*
 * Changes the logged-in user's password. It checks the entered current password against the
 * locally stored salted hash and checks that the new and confirmed values match before asking the
 * server to make the change. It then resynchronizes cached resources, reloads the user's resource
 * and its first organization, and re-authorizes with them. Under Basic login a fresh login
 * supplies the session token; otherwise the existing tokens are kept. Each failing check throws
 * instead of returning a response.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedCore.Request;
using SharedCore.Settings.Model;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Response;
using DalviDex.AssistedLiving.Server.Response;
using DalviDex.AssistedLiving.Settings;

namespace DalviDex.AssistedLiving.Request
{
	public class ChangePasswordRequest : AbstractLoggedInRequest<ChangePasswordResponse>
	{
		private const string DEBUG_TAG = "ChangePasswordRequest";
		public string CurrentPassword { get; set; } = string.Empty;
		public string NewPassword { get; set; } = string.Empty;
		public string ConfirmedNewPassword { get; set; } = string.Empty;

		protected override async Task<ChangePasswordResponse> ProcessRequest()
		{
			var resource = await Core.AssistedLivingManager.Model.GetResourceByObjectId(
				Core.AssistedLivingManager.Authorization.CurrentUserId);

			if (resource == null)
			{
				throw new SharedCoreException(SharedCoreErrorCode.NoUserCredentials);
			}

			// The stored value is a hash, so the entered password is hashed with this resource's
			// own salt and the two hashes are compared.
			if (!resource.PasswordValue.Equals(
				    SharedCore.Helpers.HashHelper.HashPassword(CurrentPassword,
					    resource.PasswordSalt)))
			{
				throw new AssistedLivingException(AssistedLivingErrorCode.WrongPassword);
			}

			// The comparison is ordinal, so any difference in case or culture-specific characters
			// counts as a mismatch.
			if (!NewPassword.Equals(ConfirmedNewPassword, StringComparison.Ordinal))
				throw new AssistedLivingException(AssistedLivingErrorCode.NewPasswordMissmatch);

			var success = await Core.AssistedLivingManager.Server.ChangeUserPassword(
				Core.AssistedLivingManager.Authorization.CurrentUserId, NewPassword,
				ConfirmedNewPassword);

			// The server result is logged; the flow stops if it does not report success.
			Logger.Debug(DEBUG_TAG, $"Server responded with {success} for password change");
			if (!success)
			{
				throw new SharedCoreException(SharedCoreErrorCode.UnknownError);
			}
			// The resource is reloaded only after synchronizing, so authorization uses the record
			// as the server now holds it rather than the one loaded before the change.
			await Core.AssistedLivingManager.Cache.SynchronizeResources();

			var updatedResource = await Core.AssistedLivingManager.Model.GetResourceByObjectId(
				Core.AssistedLivingManager.Authorization.CurrentUserId);

			if (updatedResource == null)
			{
				throw new SharedCoreException(SharedCoreErrorCode.UnknownError);
			}

			var organizations =
				await Core.AssistedLivingManager.Model.GetOrganizationsForResource(updatedResource.ObjectId);

			// Only the first organization returned is used, and an empty list aborts with
			// ResourceHasNoOrganization.
			var resourceCurrentOrganization = organizations.FirstOrDefault();

			if (resourceCurrentOrganization == null)
			{
				throw new AssistedLivingException(AssistedLivingErrorCode.ResourceHasNoOrganization);
			}

			Logger.Debug(DEBUG_TAG, $"Organization selected: {resourceCurrentOrganization.Name}");

			var deviceId = Core.Settings.GetCoreSetting<string>(SharedCore.Settings.SharedSettingTypes.DeviceId);

			if (Core.Settings.GetCoreSetting<LoginMethod>(AssistedLivingSettingTypes.LoginMethodType) ==
			    LoginMethod.Basic)
			{
				// Since the password change already authenticates us, we do another login in
				// order to get the session-token
				var response = await Core.AssistedLivingManager.Server.Login(resource.LoginName, NewPassword);

				if (response == null)
				{
					throw new SharedCoreException(SharedCoreErrorCode.UnknownError);
				}

				await Core.AssistedLivingManager.Authorization.AuthorizeAssistedLivingResource(updatedResource,
					resourceCurrentOrganization,
					deviceId,
					Core.AppVersion,
					response.SessionToken,
					string.Empty);
				// The flag is taken from the server's login response here, while the other branch
				// simply clears it.
				Core.AssistedLivingManager.Authorization.MustChangePassword =
					response.MustChangePassword;
			}
			else
			{
				// No new login happens on this path, so the current session and two-factor tokens
				// are passed back in unchanged.
				await Core.AssistedLivingManager.Authorization.AuthorizeAssistedLivingResource(updatedResource,
					resourceCurrentOrganization,
					deviceId,
					Core.AppVersion,
					Core.AssistedLivingManager.Authorization.SessionToken,
					Core.AssistedLivingManager.Authorization.TwoFactorAuthenticationToken);
				Core.AssistedLivingManager.Authorization.MustChangePassword =
					false;
			}

			return new ChangePasswordResponse();
		}
	}
}
