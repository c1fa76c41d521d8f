using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using SharedCore.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;
using DalviDex.AssistedLiving.DigitalKey.Server.Request;
using DalviDex.AssistedLiving.DigitalKey.Server.Response;
using DalviDex.AssistedLiving.Server;

namespace DalviDex.AssistedLiving.DigitalKey.Server
{
    /// <summary>
    /// This class is dedicated to managing a communication to the server
    /// </summary>
    public partial class ServerConnection : AbstractAssistedLivingServerConnector<IDigitalKeyApi>
    {
        /// <summary>
        /// Gets all locks that are disconnected from the server
        /// </summary>
        /// <returns></returns>
        public async Task<JsonLocksResponse> GetDisconnectedLocks()
        {
            // Starts as an empty response so a rejected status or a null deserialization never
            // gives the caller null.
            var jsonLocksResponse = new JsonLocksResponse();

            // ConfigureAwait(false) lets the rest of the method run off the UI context, so callers
            // must return to the main thread before touching Xamarin.Forms views.
            HttpResponseMessage response = await ServerApi.GetLocksDisconnected().ConfigureAwait(false);
            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                string result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                // A body that deserializes to null still yields an empty response, keeping the
                // never-null result.
                jsonLocksResponse = JsonHelper.DeserializeObject<JsonLocksResponse>(result) ?? new JsonLocksResponse();
            }

            return jsonLocksResponse;
        }

        /// <summary>
        /// Gets the locks with the given battery status and sets that status on each of them
        /// </summary>
        /// <param name="organizations"></param>
        /// <param name="batteryStatus"></param>
        /// <returns></returns>
        public async Task<JsonLocksBatteryStatusResponse> GetLocksWithBatteryStatus(List<string> organizations, BatteryStatus batteryStatus)
        {
            // Starts empty so a rejected status returns an object with no entries instead of null.
            var jsonLocksBatteryStatusResponse = new JsonLocksBatteryStatusResponse();

            // The enum is sent as its integer value, and the same integer is written back onto
            // each returned lock below.
            HttpResponseMessage response = await ServerApi.GetLocksWithBatteryStatus(organizations, (int) batteryStatus).ConfigureAwait(false);
            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                string result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                jsonLocksBatteryStatusResponse =
                    JsonHelper.DeserializeObject<JsonLocksBatteryStatusResponse>(result) ?? new JsonLocksBatteryStatusResponse();

                // Each entry's status is overwritten with the requested filter value, so every
                // returned lock reports the status that was asked for, whatever the body held.
                foreach (var jsonIdentifiableBatteryStatus in jsonLocksBatteryStatusResponse.Locks)
                    jsonIdentifiableBatteryStatus.BatteryStatus = (int) batteryStatus;
            }

            return jsonLocksBatteryStatusResponse;
        }

        /// <summary>
        /// Gets all medicine cabinets of the given organizations
        /// </summary>
        /// <returns></returns>
        public async Task<JsonMedicineCabinetsResponse> GetMedicineCabinets(List<string> organizations)
        {
            HttpResponseMessage response = await ServerApi.GetMedicineCabinets(organizations).ConfigureAwait(false);
            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                string result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                // There is no empty-response fallback, so a body that deserializes to null also
                // reaches the caller as null.
                JsonMedicineCabinetsResponse jsonMedicineCabinetsResponse =
                    JsonHelper.DeserializeObject<JsonMedicineCabinetsResponse>(result);

                return jsonMedicineCabinetsResponse;
            }

            // A rejected status gives null rather than an empty response, so callers must check
            // for null.
            return null;
        }

        /// <summary>
        /// Gets the parameter file of the locks
        /// </summary>
        /// <returns></returns>
        public async Task<JsonParameterFileResponse> GetParameterFile()
        {
            // Starts empty so a failed request returns an empty parameter file, never null.
            var jsonParameterFileResponse = new JsonParameterFileResponse();

            HttpResponseMessage response = await ServerApi.GetParameters().ConfigureAwait(false);
            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                string result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                jsonParameterFileResponse =
                    JsonHelper.DeserializeObject<JsonParameterFileResponse>(result) ?? new JsonParameterFileResponse();
            }

            return jsonParameterFileResponse;
        }

        /// <summary>
        /// Sends log messages generated by the lock to the server
        /// </summary>
        /// <param name="lockReportClients"></param>
        /// <param name="report"></param>
        /// <returns></returns>
        public async Task<bool> SendLockReportMessages(LockReportClientCollection lockReportClients,
            LockReport report)
        {
            HttpResponseMessage response = await ServerApi.SendLockReportMessages(lockReportClients, report)
                .ConfigureAwait(false);

            // Only an exact 200 counts as success here, not VerifyHTTPStatusCode, so a 204 or
            // other 2xx reply returns false.
            return response.StatusCode == System.Net.HttpStatusCode.OK;
        }

        /// <summary>
        /// Gets the pass-through code of a lock for the given challenge code
        /// </summary>
        /// <param name="lockId"></param>
        /// <param name="challengeCode"></param>
        /// <returns></returns>
        public async Task<JsonPassThruResponse> GetPassThruCode(string lockId, string challengeCode)
        {
            // Starts empty so a rejected status or an unreadable body returns an empty response,
            // never null.
            var jsonPassThruResponse = new JsonPassThruResponse();

            // The pass-through request carries this device's DeviceId along with the lock and the
            // challenge code.
            HttpResponseMessage response =
                await ServerApi.GetPassthru(lockId, DeviceId, challengeCode).ConfigureAwait(false);
            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                string result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                jsonPassThruResponse =
                    JsonHelper.DeserializeObject<JsonPassThruResponse>(result) ?? new JsonPassThruResponse();
            }

            return jsonPassThruResponse;
        }

        /// <summary>
        /// Gets all locks that are restricted for reactivating
        /// </summary>
        /// <param name="organizations"></param>
        /// <returns></returns>
        public async Task<JsonRestrictedLocksResponse> GetRestrictedLocks(List<string> organizations)
        {
            // Stays null when the status check fails, unlike the methods that return an empty
            // response object.
            JsonRestrictedLocksResponse jsonRestrictedLocksResponse = null;

            HttpResponseMessage response = await ServerApi.GetRestrictedLocks(organizations).ConfigureAwait(false);
            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                string result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                jsonRestrictedLocksResponse = JsonHelper.DeserializeObject<JsonRestrictedLocksResponse>(result);
            }

            return jsonRestrictedLocksResponse;
        }
    }
}
