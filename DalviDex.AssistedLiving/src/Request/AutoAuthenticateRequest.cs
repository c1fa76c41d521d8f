/*
 * Logs a resource in offline by matching ResourceId against the resources held by the model. The
 * constructor turns off online login and cache refresh and sets cache age limits of 48 hours for
 * data and 24 hours for access. PerformLogin marks the response as not online, looks the resource
 * up through CheckLogin, and passes it with SessionToken and TwofactorToken to the shared
 * post-login steps.
 */
using System;
using System.Threading.Tasks;

using SharedCore.Logging;
using SharedCore.Request;

using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Response;

namespace DalviDex.AssistedLiving.Request
{
	/// <summary>
	/// Login to the assisted living core
	/// </summary>
	public class AutoAuthenticateRequest : AbstractAuthenticateRequest
	{
		private readonly string DEBUG_TAG = "AutoAuthenticateRequest";

		/// <summary>
		/// The resource id to automatically log in
		/// </summary>
		public string ResourceId
		{
			get;
			set;
		} = string.Empty;

		/// <summary>
		/// Siths will contain a session token
		/// </summary>
		public string SessionToken
		{
			get;
			set;
		} = string.Empty;

		/// <summary>
		/// Two-factor tokens will be sent here
		/// </summary>
		public string TwofactorToken
		{
			get;
			set;
		} = string.Empty;

		public AutoAuthenticateRequest()
		{
			EnableOnlineFunctionallityDuringLogin = false;
			RefreshDataCache = false;
			MaxDataCacheAgeHours = 48;
			RefreshAccessCache = false;
			MaxAccessCacheAgeHours = 24;

			OnlineLoginRequired = false;
		}

		/// <summary>
		/// Performs the login
		/// </summary>
		internal override async Task<Resource> PerformLogin(AuthenticateResponse response)
		{
			Logger.Debug(DEBUG_TAG, "Performing login", nameof(PerformLogin));

			response.IsLoggedInOnline = false;

			Logger.Debug(DEBUG_TAG, "Verifying resource against existing cache...", nameof(PerformLogin));
			UpdateStatus(SharedResources.Resources.SharedResource.CoreStatusAuthenticatingUser);

			Resource loggedInResource = CheckLogin(await Core.AssistedLivingManager.Model.GetAllResources());

			// If no resource matches, the login fails with InvalidPin and the post-login actions
			// never run.
			if (loggedInResource == null)
			{
				throw new SharedCore.Exceptions.SharedCoreException(SharedCore.Exceptions.SharedCoreErrorCode.InvalidPin);
			}

			await PerformCommonPostLoginActions(loggedInResource, SessionToken, TwofactorToken);

			return loggedInResource;
		}

		/// <summary>
		/// Linear scan that returns the first resource whose ObjectId equals ResourceId, or null if
		/// none does; later duplicates are ignored. With the default empty ResourceId, only a
		/// resource with an empty ObjectId would match.
		/// </summary>
		private Resource CheckLogin(ResourceCollection collection)
		{
			Resource login = null;

			foreach(Resource r in collection)
			{
				if (r.ObjectId.Equals(ResourceId))
				{
					Logger.Debug(DEBUG_TAG, "Login successful", nameof(CheckLogin));

					login = r;
					break;
				}
			}

			return login;
		}
	}
}
