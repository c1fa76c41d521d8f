/*
 * Authenticates a user by username and password, trying the server first when that is allowed or
 * required and then matching the credentials against locally cached resources. PerformLogin logs
 * in online when connected and applies the returned session token and encryption key, then
 * searches the cached resource collection. If no resource matches, it demands a connection, logs
 * in online if that has not happened yet, refreshes the basic data cache and checks once more. An
 * online login copies the must-change-password flag, while an offline login files a report without
 * awaiting it.
 */
using System.Threading.Tasks;
using SharedCore.Exceptions;
using System;
using SharedCore.Logging;
using System.Diagnostics;
using SharedCore.Server;
using SharedCore.Helpers;
using SharedCore.Request;
using SharedResources.Resources;
using DalviDex.AssistedLiving.Response;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Server;
using DalviDex.AssistedLiving.Server.Response;
using DalviDex.AssistedLiving.Model.Reports;
using System.Linq;
using SharedCore.Time;

namespace DalviDex.AssistedLiving.Request
{
	public class BasicAuthenticateRequest : AbstractAuthenticateRequest
	{
		private readonly string DEBUG_TAG = "BasicAuthenticateRequest";

		public string Username { get; set; } = string.Empty;
		public string Password { get; set; } = string.Empty;

		public bool ShouldAttemptOnlineLogin { get; set; }
		internal bool LoginRequiresPassword { get; set; }
		/// <summary>
		/// Defaults accept cached data and access up to 48 hours old, try the online login and
		/// require a matching password hash.
		/// </summary>
		public BasicAuthenticateRequest()
		{
			RefreshDataCache = false;
			MaxDataCacheAgeHours = 48;
			RefreshAccessCache = false;
			MaxAccessCacheAgeHours = 48;
			ShouldAttemptOnlineLogin = true;
			LoginRequiresPassword = true;
		}

		protected override async Task VerifyPreconditions()
		{
			await base.VerifyPreconditions();

			// Stops before any login work when online login is switched off but the base class
			// reports it as required.
			if(!ShouldAttemptOnlineLogin && OnlineLoginRequired)
			{
				throw new SharedCoreException(SharedCoreErrorCode.ONLINE_LOGIN_REQUIERED, "Online login is requiered due to encrypted database. This is a setting from server. Licenseactivation is requiered to change this.");
			}
		}

		internal override async Task<Model.Resource> PerformLogin(AuthenticateResponse response)
		{
			Logger.Debug(DEBUG_TAG, "Performing login");

			JsonLoginResponse serverLoginResponse = null;

			UpdateStatus(SharedResource.CoreStatusAuthenticatingUser);

			// The server is asked only if online login is required or requested; when it is
			// unreachable, only a required online login fails, and otherwise login falls back to
			// the cache.
			if(OnlineLoginRequired || ShouldAttemptOnlineLogin)
			{
				var status = await Core.ConnectionStatus.GetConnectionStatus<ServerConnection>();

				if (status == ServerConnectionState.Connected)
				{
					serverLoginResponse = await Core.AssistedLivingManager.Server.Login(Username, Password);
					// A null server response is treated as wrong credentials, not as a connection
					// problem.
					if(serverLoginResponse == null)
					{
						throw new SharedCoreException(SharedCoreErrorCode.INVALID_USER_CREDENTIALS);
					}
				}else{
					if(OnlineLoginRequired)
					{
						throw new SharedCoreException(SharedCoreErrorCode.COULD_NOT_CONNECT_TO_SERVER);
					}else{
						Logger.Info(DEBUG_TAG, "No OnlineLogin done, since it is not required and server wasn't available");
					}
				}
			}else{
				Logger.Debug(DEBUG_TAG, "--> Skipping online login");
			}

			// Runs only after a successful online login and before the resource collection is
			// read.
			if(serverLoginResponse != null)
			{
				await PerformCommonPostOnlineLoginActions(
					serverLoginResponse.SessionToken,
					serverLoginResponse.DataEncryptionKey);
			}

			var collection = await Core.AssistedLivingManager.Model.GetAllResources();

			Model.Resource loggedInResource = CheckLogin(collection);

	        // No cached match may mean the cache lacks this user, so it is refreshed from the
	        // server and matched again; this path fails without a connection.
	        if (loggedInResource == null)
	        {
	        	Logger.Debug(DEBUG_TAG, "Login against cache failed, checking server connection...");
				// Match Resource against Server
				var status = await Core.ConnectionStatus.GetConnectionStatus<ServerConnection>();

				if (status != ServerConnectionState.Connected)
				{
					throw new SharedCoreException(SharedCoreErrorCode.INTERNET_CONNECTION_REQUIERED);
				}

				// Skipped when the online login above already succeeded, so the server login runs
				// at most once per call.
				if(ShouldAttemptOnlineLogin && serverLoginResponse == null)
				{
					serverLoginResponse = await Core.AssistedLivingManager.Server.Login(Username, Password);
					if (serverLoginResponse == null)
					{
						throw new SharedCoreException(SharedCoreErrorCode.INVALID_USER_CREDENTIALS);
					}
					// else fill cache and check again
				}

				Logger.Debug(DEBUG_TAG, "Syncing BasicData before second login attempt...");
				bool result = await RefreshBasicDataCache();

				// A failed cache refresh is reported as invalid credentials.
				if(!result)
				{
					throw new SharedCoreException(SharedCoreErrorCode.INVALID_USER_CREDENTIALS);
				}

				Logger.Debug(DEBUG_TAG, "Verifying user against new cache...");
				UpdateStatus(SharedResource.CoreStatusAuthenticatingUser);
				collection = await Core.AssistedLivingManager.Model.GetAllResources();
				loggedInResource = CheckLogin(collection);

	        	if(loggedInResource == null)
	        	{
					throw new SharedCoreException(SharedCoreErrorCode.INVALID_USER_CREDENTIALS);
	        	}
			}


			// Online logins pass the server session token; offline logins pass empty strings and
			// queue a report with the resource id and current UTC time.
			if(serverLoginResponse != null)
			{
				loggedInResource.MustChangePassword = serverLoginResponse.MustChangePassword;
				await PerformCommonPostLoginActions(loggedInResource, serverLoginResponse.SessionToken, String.Empty);
			}else{
				await PerformCommonPostLoginActions(loggedInResource, string.Empty, string.Empty);
				var createReportRequest = new CreateReportRequest(new ResourceLoggedInOfflineReport()
				{
					ResourceId = loggedInResource.ObjectId,
					LoggedInAt = TimeManager.GetTimeUTC()
				})
				{ Token = Token };
				createReportRequest.SetExecutingCore(Core);
				createReportRequest.Process().ForgetOrThrow();
			}

			response.IsLoggedInOnline = serverLoginResponse != null;

			return loggedInResource;
 		}

		/// <summary>
		/// Returns the first resource whose login name matches Username ignoring case (both
		/// upper-cased) and, when LoginRequiresPassword is set, whose PasswordValue equals Password
		/// hashed with that resource's salt. A wrong password does not end the loop, so later
		/// resources with the same name are still tried; no match, including an empty collection,
		/// returns null.
		/// </summary>
		private Model.Resource CheckLogin(Model.ResourceCollection collection)
		{
			Model.Resource loggedInResource = null;
			foreach (Model.Resource resource in collection)
	        {
	            if (resource.LoginName.ToUpper().Equals(Username.ToUpper()))
	            {
	            	Logger.Debug(DEBUG_TAG, "Found correct Resource: {0} Moving on to check password");
	                if(!LoginRequiresPassword || resource.PasswordValue.Equals(HashHelper.HashPassword(Password, resource.PasswordSalt)))
	                {
	                	Logger.Debug(DEBUG_TAG, "Login successful");
	                    loggedInResource = resource;
	                    break;
	                }
	            }
	        }

	        return loggedInResource;
		}
	}
}
