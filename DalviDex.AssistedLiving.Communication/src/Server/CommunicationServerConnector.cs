/*
 * Fetches online devices, online resource status mappings and administration messages for a list
 * of organizations from the communication server API, and sends administration message read-by
 * reports back to it. Each fetch calls the API, checks the status with the base class's
 * VerifyHTTPStatusCode, deserializes the JSON body and maps each JSON item to a model with Mapper.
 * A fetch returns an empty collection when the status check fails or the body deserializes to
 * null. SubmitReport chooses the request by report type and turns a BadRequest reply into a
 * validation exception that carries the server's failure message.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Server;
using SharedCore.Settings;
using Xamarin.Forms;
using DalviDex.AssistedLiving.Communication.Authorization;
using DalviDex.AssistedLiving.Communication.Model;
using DalviDex.AssistedLiving.Communication.Model.Reports;
using DalviDex.AssistedLiving.Communication.Server.Objects;
using DalviDex.AssistedLiving.Communication.Server.Request;
using DalviDex.AssistedLiving.Communication.Server.Response;
using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.Model.Reports;
using DalviDex.AssistedLiving.Server;

namespace DalviDex.AssistedLiving.Communication.Server
{
    public class CommunicationServerConnector : AbstractAssistedLivingServerConnector<ICommunicationApi>
    {
        private const string DEBUG_TAG = nameof(CommunicationServerConnector);
        
        /// <summary>
        /// The API implementation is resolved from the Xamarin.Forms DependencyService when the
        /// connector is built, so a registered ICommunicationApi must exist by then. Note that the
        /// base constructor takes authorization before settings, the reverse of this constructor's
        /// parameter order.
        /// </summary>
        internal CommunicationServerConnector
            (ISettingsManager settings, ICommunicationAuthorization authorization) : base(authorization, settings, DependencyService.Get<ICommunicationApi>())
        {
        }

        #region Get Online Devices
        
        internal async Task<OnlineDeviceCollection> GetOnlineDevices(List<string> organizations)
        {
            OnlineDeviceCollection onlineDevices = new OnlineDeviceCollection();
            
            var httpResponse = await ServerApi.GetOnlineDevices(organizations);

            // On a failed status check the method skips parsing, so the caller gets an empty
            // collection rather than an exception.
            if (VerifyHTTPStatusCode(httpResponse.StatusCode))
            {
                string json = await httpResponse.Content.ReadAsStringAsync();
                var response = JsonHelper.DeserializeObject<JsonOnlineDevicesResponse>(json);

                if(response != null)
                {
                    foreach (JsonOnlineDevice onlineDevice in response.OnlineDevices)
                    {
                        onlineDevices.Add(Mapper.MapToModel<JsonOnlineDevice, OnlineDevice>(onlineDevice, null));
                    }
                }
            }

            // Drops this device's own entry, matched on authorization.DeviceId, so only other
            // devices are returned. This runs on every path, including on an empty collection
            // after a failed request.
            onlineDevices.RemoveAll(x => x.ObjectId == authorization.DeviceId);
            return onlineDevices;
        }

        #endregion
        #region Get Online Resources

        internal async Task<ResourceOnlineStatusMappingsCollection> GetOnlineResources(List<string> organizations)
        {
            var onlineResources = new ResourceOnlineStatusMappingsCollection();

            var httpResponse = await ServerApi.GetOnlineResources(organizations);

            if (VerifyHTTPStatusCode(httpResponse.StatusCode))
            {
                string json = await httpResponse.Content.ReadAsStringAsync();
                var response = JsonHelper.DeserializeObject<JsonOnlineResourcesResponse>(json);

                if (response != null)
                {
                    foreach (JsonOnlineResource onlineResource in response.OnlineResources)
                    {
                        onlineResources.Add(Mapper.MapToModel<JsonOnlineResource, ResourceOnlineStatusMappings>(onlineResource, null));
                    }
                }
            }

            return onlineResources;
        }

        #endregion
        #region Get Administration Messages

        internal async Task<AdministrationMessageCollection> GetAdministrationMessages(List<string> organizations, DateTime lastRefresh)
        {
            var administrationMessages = new AdministrationMessageCollection();
            
            var httpResponse = await ServerApi.GetAdministrationMessages(organizations, lastRefresh);

            if (VerifyHTTPStatusCode(httpResponse.StatusCode))
            {
                string json = await httpResponse.Content.ReadAsStringAsync();
                var response = JsonHelper.DeserializeObject<JsonAdministrationMessageResponse>(json);

                if (response != null)
                {
                    foreach (JsonAdministrationMessage jsonAdministrationMessage in response.Messages)
                    {
                        // The second MapToModel call passes the existing administrationMessage as
                        // its target, so signature fields are written onto the same instance
                        // instead of creating a new model.
                        AdministrationMessage administrationMessage = Mapper.MapToModel<JsonAdministrationMessage, AdministrationMessage>(jsonAdministrationMessage, null);
                        Mapper.MapToModel(jsonAdministrationMessage.Signature, administrationMessage);

                        //Sub collections
                        foreach (JsonAdministrationMessageReceiver jsonReceiver in jsonAdministrationMessage.Receivers)
                        {
                            var receiver = Mapper.MapToModel<JsonAdministrationMessageReceiver, AdministrationMessageReceiverMapping>(jsonReceiver, null);
                            // Each receiver is linked to its parent through the parent's ObjectId,
                            // so the parent message must be mapped before its sub collections; the
                            // same holds for the read-by entries below.
                            receiver.MessageId = administrationMessage.ObjectId;

                            administrationMessage.Receivers.Add(receiver);
                        }

                        foreach (JsonAdministrationMessageReadBy jsonReadBy in jsonAdministrationMessage.ReadBy)
                        {
                            var readBy = Mapper.MapToModel<JsonAdministrationMessageReadBy, AdministrationMessageReadByMapping>(jsonReadBy, null);
                            readBy.MessageId = administrationMessage.ObjectId;

                            administrationMessage.ReadBy.Add(readBy);
                        }

                        administrationMessages.Add(administrationMessage);
                    }
                }
            }

            return administrationMessages;
        }

        /// <summary>
        /// Returns the raw response without checking its status; SubmitReport is the caller that
        /// interprets it. The message id goes to the API as a separate argument, and the body is
        /// the serialized request.
        /// </summary>
        internal Task<HttpResponseMessage> PutAdministrationMessageReadBy(AdministrationMessageReadByReport report)
        {
            var jsonRequest = Mapper.MapFromModel<JsonAdministrationMessageReadByRequest>(report);
            string json = JsonConvert.SerializeObject(jsonRequest);

            return ServerApi.PutAdministrationMessageReadBy(report.MessageId, json);
        }

        #endregion
        #region Submit Report

        internal async Task<bool> SubmitReport(Report report)
        {
            HttpResponseMessage httpResponse;

            // AdministrationMessageReadByReport is the only report type handled; any other type
            // throws here before a request is sent.
            if (report is AdministrationMessageReadByReport readByReport)
            {
                httpResponse = await PutAdministrationMessageReadBy(readByReport);
            }
            else
            {
                throw new SharedCoreException(SharedCoreErrorCode.GENERIC_ERROR, $"Failed submitting report. Type not supported: {report.GetType().FullName}");
            }

            // BadRequest is tested before the general status check, so a validation rejection
            // surfaces as an AssistedLivingException with the server's reason instead of a plain
            // false.
            if (httpResponse.StatusCode == HttpStatusCode.BadRequest)
            {
                string failureMessage = await GetValidationFailureMessage(httpResponse);
                Logger.Warn(DEBUG_TAG, $"Server denied report due to: {failureMessage}");
                throw new AssistedLivingException(AssistedLivingErrorCode.ValidationFailureException, failureMessage);
            }

            // Any other status that fails the check falls through to the warning below and returns
            // false, so callers must handle both a false result and the exceptions above.
            if (VerifyHTTPStatusCode(httpResponse.StatusCode))
            {
                Logger.Debug(DEBUG_TAG, $"{report.GetType().FullName} was reported successfully");
                return true;
            }

            Logger.Warn(DEBUG_TAG, $"{report.GetType().FullName} was reported unsuccessfully");
            return false;
        }

        #endregion
    }
}
