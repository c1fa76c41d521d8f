/*
 * Wraps a personal-assistance server API for timesheets: it turns model objects into JSON requests
 * and JSON responses back into model objects. The API object is resolved through the Xamarin.Forms
 * DependencyService when the connection is constructed, and it is exposed to the methods as
 * ServerApi. The read methods ask VerifyHTTPStatusCode whether the status is acceptable,
 * deserialize the body and convert each item through Mapper. The list methods stamp a status on
 * each timesheet according to which JSON list it came from. The write and signing methods
 * serialize a request with Json.NET and treat 400 Bad Request as a validation failure, which they
 * throw as an AssistedLivingException. Any other rejected status becomes false or null.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Server;
using SharedCore.Settings;
using Xamarin.Forms;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.PersonalAssistance.Authorization;
using DalviDex.AssistedLiving.PersonalAssistance.Model;
using DalviDex.AssistedLiving.PersonalAssistance.Server.Objects;
using DalviDex.AssistedLiving.PersonalAssistance.Server.Request;
using DalviDex.AssistedLiving.PersonalAssistance.Server.Response;
using DalviDex.AssistedLiving.Server;

namespace DalviDex.AssistedLiving.PersonalAssistance.Server
{
    public class ServerConnection : AbstractAssistedLivingServerConnector<IPersonalAssistanceApi>
    {
        /// <summary>
        /// Tag passed to every Logger call in this class, so all log lines from these requests
        /// share one source name.
        /// </summary>
        private readonly string DEBUG_TAG = "ServerConnection";

        /// <summary>
        /// The authorization and settings go unchanged to the base connector, and the API
        /// implementation is looked up once here. Internal, so only code in this assembly can build
        /// a connection.
        /// </summary>
        internal ServerConnection(IPersonalAssistanceAuthorization personalAssistanceAuthorization, ISettingsManager settings)
            : base(personalAssistanceAuthorization, settings, DependencyService.Get<IPersonalAssistanceApi>())
        {
        }

        /// <summary>
        /// Returns an empty collection when the status check fails. Timesheets come out grouped in
        /// a fixed order: Awaiting, then Pending, Rejected and Unsigned. For example, a response
        /// with two awaiting items and one rejected item yields three timesheets, the first two
        /// Awaiting and the third Rejected.
        /// </summary>
        internal async Task<TimesheetCollection> GetTimesheetsTodo(string resourceId)
        {
            var timesheets = new TimesheetCollection();

            var response = await ServerApi.GetTimesheetTodo(resourceId);
            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                var responseText = await response.Content.ReadAsStringAsync();

                // If deserialization yields null, a freshly constructed response is used instead,
                // so the property reads below do not dereference null.
                var timesheetsTodo = JsonHelper.DeserializeObject<JsonTimesheetsTodoResponse>(responseText) ?? new JsonTimesheetsTodoResponse();

                foreach (var item in timesheetsTodo.AwaitingTimesheets)
                {
                    var timesheet = Mapper.MapToModel<JsonBaseTimesheet, Timesheet>(item);
                    // The status comes from the list the item was found in. It is set after
                    // mapping, so it replaces anything the mapper wrote to Status.
                    timesheet.Status = TimesheetStatus.Awaiting;
                    timesheets.Add(timesheet);
                }

                foreach (var item in timesheetsTodo.PendingTimesheets)
                {
                    var timesheet = Mapper.MapToModel<JsonBaseTimesheet, Timesheet>(item);
                    timesheet.Status = TimesheetStatus.Pending;
                    timesheets.Add(timesheet);
                }

                foreach (var item in timesheetsTodo.RejectedTimesheets)
                {
                    var timesheet = Mapper.MapToModel<JsonBaseTimesheet, Timesheet>(item);
                    timesheet.Status = TimesheetStatus.Rejected;
                    timesheets.Add(timesheet);
                }

                foreach (var item in timesheetsTodo.UnsignedTimesheets)
                {
                    var timesheet = Mapper.MapToModel<JsonBaseTimesheet, Timesheet>(item);
                    timesheet.Status = TimesheetStatus.Unsigned;
                    timesheets.Add(timesheet);
                }
            }

            return timesheets;
        }

        /// <summary>
        /// Same pattern as GetTimesheetsTodo with two groups: Signed items first, then Cosigned
        /// items. A failed status check gives an empty collection.
        /// </summary>
        internal async Task<TimesheetCollection> GetTimesheetsDone(string resourceId)
        {
            var timesheets = new TimesheetCollection();

            var response = await ServerApi.GetTimesheetDone(resourceId);
            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                var responseText = await response.Content.ReadAsStringAsync();

                var timesheetsDone = JsonHelper.DeserializeObject<JsonTimesheetsDoneResponse>(responseText) ?? new JsonTimesheetsDoneResponse();

                foreach (var item in timesheetsDone.SignedTimesheets)
                {
                    var timesheet = Mapper.MapToModel<JsonBaseTimesheet, Timesheet>(item);
                    timesheet.Status = TimesheetStatus.Signed;
                    timesheets.Add(timesheet);
                }
                foreach (var item in timesheetsDone.CosignedTimesheets)
                {
                    var timesheet = Mapper.MapToModel<JsonBaseTimesheet, Timesheet>(item);
                    timesheet.Status = TimesheetStatus.Cosigned;
                    timesheets.Add(timesheet);
                }
            }

            return timesheets;
        }

        /// <summary>
        /// Unlike the list methods, this returns null when the status check fails or the body does
        /// not deserialize. Callers must check for null rather than for an empty result.
        /// </summary>
        internal async Task<Timesheet> GetTimesheet(string timesheetId)
        {
            var response = await ServerApi.GetAssistanceTimesheet(timesheetId);
            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                var responseText = await response.Content.ReadAsStringAsync();
                var jsonTimesheet = JsonHelper.DeserializeObject<JsonTimesheet>(responseText);
                if (jsonTimesheet != null)
                {
                    var timesheet = Mapper.MapToModel<JsonTimesheet, Timesheet>(jsonTimesheet);
                    // A new collection is assigned before filling, so the timesheet holds only the
                    // items from this response, whatever the mapper set.
                    timesheet.AssistanceTimes = new AssistanceTimeCollection();
                    foreach (var item in jsonTimesheet.AssistanceTimesheetItems)
                    {
                        timesheet.AssistanceTimes.Add(Mapper.MapToModel<JsonAssistanceTime, AssistanceTime>(item));
                    }
                    return timesheet;
                }
            }

            return null;
        }

        /// <summary>
        /// Success depends only on VerifyHTTPStatusCode. The body is not read, and a 400 Bad
        /// Request is not turned into a validation exception here, just into false.
        /// </summary>
        internal async Task<bool> DeleteTimesheet(string timesheetId)
        {
            var response = await ServerApi.DeleteAssistanceTimesheet(timesheetId);
            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Fetches the assistance times for one resource and client in a given year and month. It
        /// yields an empty collection on a failed status check or a null body.
        /// </summary>
        internal async Task<AssistanceTimeCollection> GetAssistanceTimesheetsItems(string resourceId, string clientId, int year, int month)
        {
            var times = new AssistanceTimeCollection();

            var response = await ServerApi.GetAssistanceTimesheetsItems(resourceId, clientId, year, month);
            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                var responseText = await response.Content.ReadAsStringAsync();
                var jsonTimes = JsonHelper.DeserializeObject<JsonTimesheetsItemsResponse>(responseText) ?? new JsonTimesheetsItemsResponse();
                foreach (var item in jsonTimes.AssistanceTimesheetItems)
                {
                    var assistanceTime = Mapper.MapToModel<JsonAssistanceTime, AssistanceTime>(item);
                    times.Add(assistanceTime);
                }
            }

            return times;
        }

        internal async Task<bool> CreateTimesheet(string resourceId, Model.Timesheet timesheetToSave)
        {
            // The header fields are copied from the model, and the items list starts empty so the
            // loop below can append the mapped assistance times.
            var request = new JsonCreateTimesheetRequest()
            {
                ResourceId = resourceId,
                ClientId = timesheetToSave.ClientId,
                Year = timesheetToSave.Year,
                Month = timesheetToSave.Month,
                AssistanceTimesheetItems = new List<JsonAssistanceTime>()
            };

            foreach (var item in timesheetToSave.AssistanceTimes)
            {
                request.AssistanceTimesheetItems.Add(Mapper.MapFromModel<JsonAssistanceTime>(item));
            }

            var requestText = JsonConvert.SerializeObject(request);

            // The timesheet's ObjectId is passed alongside the body, while the resource id travels
            // inside the serialized request.
            var response = await ServerApi.CreateAssistanceTimesheet(timesheetToSave.ObjectId, requestText);
            // Bad Request is checked before VerifyHTTPStatusCode, so a validation failure throws
            // with the server's message instead of returning false. Callers must catch
            // AssistedLivingException to show it.
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                // we received validation failure in response
                var message = await GetValidationFailureMessage(response);
                Logger.Debug(DEBUG_TAG, $"Server denied Create Timesheet due to: {message}");
                throw new AssistedLivingException(AssistedLivingErrorCode.ValidationFailureException, message);
            }

            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                Logger.Debug(DEBUG_TAG, "Timesheet was Created successfull");
                return true;
            }

            // Reached for any status other than 400 that VerifyHTTPStatusCode rejects. The caller
            // only sees false.
            Logger.Warn(DEBUG_TAG, "Timesheet was Created unsuccessfull");

            return false;
        }

        /// <summary>
        /// The edit request carries only the assistance times. The server identifies the timesheet
        /// by ObjectId, so the client, year and month are not sent again.
        /// </summary>
        internal async Task<bool> EditTimesheet(Model.Timesheet timesheetToSave)
        {
            var request = new JsonEditTimesheetRequest()
            {
                AssistanceTimesheetItems = new List<JsonAssistanceTime>()
            };

            foreach (var item in timesheetToSave.AssistanceTimes)
            {
                request.AssistanceTimesheetItems.Add(Mapper.MapFromModel<JsonAssistanceTime>(item));
            }

            var requestText = JsonConvert.SerializeObject(request);

            var response = await ServerApi.EditAssistanceTimesheet(timesheetToSave.ObjectId, requestText);
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                // we received validation failure in response
                var message = await GetValidationFailureMessage(response);
                Logger.Debug(DEBUG_TAG, $"Server denied Edit Timesheet due to: {message}");
                throw new AssistedLivingException(AssistedLivingErrorCode.ValidationFailureException, message);
            }

            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                Logger.Debug(DEBUG_TAG, "Timesheet was edited successfull");
                return true;
            }

            Logger.Warn(DEBUG_TAG, "Timesheet was edited unsuccessfull");

            return false;
        }

        /// <summary>
        /// Basic signing sends just the resource id for the given timesheet. It throws on 400,
        /// returns true on an accepted status and false otherwise, and never reads the body.
        /// </summary>
        internal async Task<bool> SignTimesheetBasic(string resourceId, string timesheetObjectId)
        {
            var request = new JsonTimesheetSignRequest()
            {
                ResourceId = resourceId
            };

            var requestText = JsonConvert.SerializeObject(request);

            var response = await ServerApi.SignAssistanceTimesheetBasic(timesheetObjectId, requestText);
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                // we received validation failure in response
                var message = await GetValidationFailureMessage(response);
                Logger.Debug(DEBUG_TAG, $"Server denied Signing Timesheet due to: {message}");
                throw new AssistedLivingException(AssistedLivingErrorCode.ValidationFailureException, message);
            }

            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                Logger.Debug(DEBUG_TAG, "Timesheet was signed (Basic) successfull");
                return true;
            }

            Logger.Warn(DEBUG_TAG, "Timesheet was Signed (Basic) unsuccessfull");

            return false;
        }

        /// <summary>
        /// Starts a signing session and returns the server's response, whose SessionId is the value
        /// SignTimesheetStatus takes as signingSessionID. It returns null when the status check
        /// fails or the body does not deserialize.
        /// </summary>
        internal async Task<JsonTimesheetSignResponse> SignTimesheetMobileBankID(string resourceId, string timesheetObjectId)
        {
            var request = new JsonTimesheetSignRequest()
            {
                ResourceId = resourceId
            };

            var requestText = JsonConvert.SerializeObject(request);

            var response = await ServerApi.SignAssistanceTimesheetMobiltBankId(timesheetObjectId, requestText);
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                // we received validation failure in response
                var message = await GetValidationFailureMessage(response);
                Logger.Debug(DEBUG_TAG, $"Server denied Signing Timesheet due to: {message}");
                throw new AssistedLivingException(AssistedLivingErrorCode.ValidationFailureException, message);
            }

            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                var responseText = await response.Content.ReadAsStringAsync();
                var jsonTimesheet = JsonHelper.DeserializeObject<JsonTimesheetSignResponse>(responseText);
                if (jsonTimesheet != null)
                {
                    // The session id is masked with MaskWithStars before it reaches the log.
                    Logger.Debug(DEBUG_TAG, $"Timesheet was signed (MobileBankID SessionID: {jsonTimesheet.SessionId.MaskWithStars()}) successfull.");
                    return jsonTimesheet;
                }
            }

            Logger.Warn(DEBUG_TAG, "Timesheet was Signed (MobileBankID) unsuccessfull");

            return null;
        }

        /// <summary>
        /// Sends both the resource id and the signing session id for one timesheet and returns the
        /// parsed status response. It throws on 400 and returns null on any other failure or an
        /// unparsable body. The timesheet id is included in every log line to tell concurrent
        /// checks apart.
        /// </summary>
        internal async Task<JsonTimesheetSignStatusResponse> SignTimesheetStatus(string resourceId, string timesheetObjectId, string signingSessionID)
        {
            var request = new JsonTimesheetSignStatusRequest()
            {
                ResourceId = resourceId,
                SessionId = signingSessionID
            };

            var requestText = JsonConvert.SerializeObject(request);

            var response = await ServerApi.SignAssistanceTimesheetStatus(timesheetObjectId, requestText);
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                // we received validation failure in response
                var message = await GetValidationFailureMessage(response);
                Logger.Debug(DEBUG_TAG, $"Server denied Signing Status check for Timesheet {timesheetObjectId} due to: {message}");
                throw new AssistedLivingException(AssistedLivingErrorCode.ValidationFailureException, message);
            }

            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                var responseText = await response.Content.ReadAsStringAsync();
                var jsonStatus = JsonHelper.DeserializeObject<JsonTimesheetSignStatusResponse>(responseText);
                if (jsonStatus != null)
                {
                    Logger.Debug(DEBUG_TAG, $"Timesheet {timesheetObjectId} signing status is: {jsonStatus.SigningStatus}.");
                    return jsonStatus;
                }
            }

            Logger.Warn(DEBUG_TAG, $"Failed to get Timesheet Signing status for Timesheet {timesheetObjectId}");

            return null;
        }
    }
}
