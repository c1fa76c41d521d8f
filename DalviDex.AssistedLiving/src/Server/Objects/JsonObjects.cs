/*
 * Defines the JSON shapes exchanged with the server and the two-way mapping between those shapes
 * and model objects, with Newtonsoft JsonProperty attributes fixing each key name. MapFromModel
 * copies model values into the JSON object, and MapToModel copies them back. The
 * JsonIdentifiableObject subclasses first let their base map the shared Id, then cast the model
 * with `as` and return false when it has the wrong type. JsonSettings, JsonPassword, the
 * restricted-resource entries and the role pairs have no mapping methods of their own. JsonLog and
 * JsonPermission map directly through IMappedModelObject.
 */
using SharedCore.Model;
using SharedCore.Response;
using SharedCore.ResourcePermissions.Model;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Model.Reports;


namespace DalviDex.AssistedLiving.Server.Objects
{
    /// <summary>
    /// Base for server objects that carry an identifier: the JSON key "Id" is paired with the
    /// model's IdentifiableObject.ObjectId in both directions.
    /// </summary>
    public class JsonIdentifiableObject : SharedCore.Server.Json.Objects.JsonBaseObject
    {
        [Newtonsoft.Json.JsonProperty("Id")]
        public string Id { get; set; } = String.Empty;

        /// <summary>
        /// Copies ObjectId into Id, and returns true only when the base mapping succeeds and the
        /// model is an IdentifiableObject.
        /// </summary>
        public override bool MapFromModel(object modelObject)
        {
            // The base mapping runs first and a failure there short-circuits, so a chain of
            // overrides stops at the first level that rejects the model.
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            // `as` yields null instead of throwing when the model is not an IdentifiableObject,
            // which turns a wrong model type into a false result.
            SharedCore.Model.IdentifiableObject identifiableObject = modelObject as SharedCore.Model.IdentifiableObject;

            if (identifiableObject != null)
            {
                Id = identifiableObject.ObjectId;

                return true;
            }

            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject))
            {
                return false;
            }

            SharedCore.Model.IdentifiableObject identifiableObject = modelObject as SharedCore.Model.IdentifiableObject;

            if (identifiableObject != null)
            {
                // Overwrites ObjectId with whatever the payload held, including the empty-string
                // default when the "Id" key was absent.
                identifiableObject.ObjectId = Id;

                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Settings container filled by Newtonsoft key by key, with no mapping logic. A key missing
    /// from the payload keeps its initializer value; for example, RequireAutomaticTimeAndTimeZone
    /// stays true and BitByBitFirmwareDistributionPackageSizeBytes stays 200. Properties without an
    /// initializer fall back to 0 or false.
    /// </summary>
    public class JsonSettings
    {
        [Newtonsoft.Json.JsonProperty("DefaultTab")]
        public int DefaultTab { get; set; }

        [Newtonsoft.Json.JsonProperty("LoginMethod")]
        public int LoginMethod { get; set; }

        [Newtonsoft.Json.JsonProperty("LoginNameCharacters")]
        public int LoginNameCharacters { get; set; }

        [Newtonsoft.Json.JsonProperty("PasswordCharacters")]
        public int PasswordCharacters { get; set; }

        [Newtonsoft.Json.JsonProperty("ClearCacheAfterEndedWorkShift")]
        public bool ClearCacheAfterEndedWorkShift { get; set; }

        [Newtonsoft.Json.JsonProperty("CacheDuration")]
        public int CacheDuration { get; set; }

        [Newtonsoft.Json.JsonProperty("LockScreenDelay")]
        public int LockScreenDelay { get; set; }

        [Newtonsoft.Json.JsonProperty("AutoLogoutDelay")]
        public int AutoLogoutDelay { get; set; }

        [Newtonsoft.Json.JsonProperty("LogLevel")]
        public int LogLevel { get; set; }

        [Newtonsoft.Json.JsonProperty("EnableCrashLog")]
        public int EnableCrashLog { get; set; }

        [Newtonsoft.Json.JsonProperty("RefreshDataFromHour")]
        public int RefreshDataFromHour { get; set; }

        [Newtonsoft.Json.JsonProperty("RefreshDataRandomDelay")]
        public int RefreshDataRandomDelay { get; set; }

        [Newtonsoft.Json.JsonProperty("DisplayConfirmLockingWasSuccessfulPopup")]
        public bool DisplayConfirmLockingWasSuccessfulPopup { get; set; }

        [Newtonsoft.Json.JsonProperty("DisplayWarningOfNotConfirmedLockingPopup")]
        public bool DisplayWarningOfNotConfirmedLockingPopup { get; set; }

        [Newtonsoft.Json.JsonProperty("CriticalBatteryDenyLockCommunication")]
        public bool CriticalBatteryDenyLockCommunication { get; set; }

        [Newtonsoft.Json.JsonProperty("DisplayPlannedTravelTime")]
        public bool DisplayPlannedTravelTime { get; set; }

        [Newtonsoft.Json.JsonProperty("UrlToLighthouseDrive")]
        public string UrlToLighthouseDrive { get; set; } = String.Empty;

        /// <summary>
        /// Starts as an empty list, so an absent key leaves zero labels rather than null.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("LighthouseDriveLabels")]
        public List<string> LighthouseDriveLabels { get; set; } = new List<string>();

        [Newtonsoft.Json.JsonProperty("UrlToLogServer")]
        public string UrlToLogServer { get; set; } = String.Empty;


        [Newtonsoft.Json.JsonProperty("NationalIdNumberDisplayMode")]
        public string NationalIdNumberDisplayMode { get; set; } = String.Empty;

        [Newtonsoft.Json.JsonProperty("ServicesDisplayMode")]
        public string ServicesDisplayMode { get; set; } = String.Empty;

        /// <summary>
        /// Whether it is required to have an automatic date/time and time zone setting.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("RequireAutomaticTimeAndTimeZone")]
        public bool RequireAutomaticTimeAndTimeZone { get; set; } = true;

        /// <summary>
        /// Determines whether the battery status of the lock is displayed.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("DisplayLockBatteryStatus")]
        public bool DisplayLockBatteryStatus { get; set; } = true;

        /// <summary>
        /// This property defines the Identity Provider (IDP) URL that kicks off the IDP initiated SAML SSO login.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("InitiateSamlSsoUrl")]
        public string InitiateSamlSsoUrl { get; set; } = String.Empty;

        /// <summary>
        /// Determines whether battery depassivation should be performed.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("EnableBatteryDepassivation")]
        public bool EnableBatteryDepassivation { get; set; } = true;

        /// <summary>
        /// Determines whether the bit-by-bit firmware distribution is enabled or disabled.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("BitByBitFirmwareDistributionEnabled")]
        public bool BitByBitFirmwareDistributionEnabled { get; set; } = true;

        /// <summary>
        /// The duration of the bluetooth scan during an bit-by-bit firmware restore communication for the lock operations of the type [lock].
        /// </summary>
        [Newtonsoft.Json.JsonProperty("BitByBitFirmwareDistributionLockTransferDuration")]
        public int BitByBitFirmwareDistributionLockTransferDuration { get; set; } = 5;

        /// <summary>
        /// The duration of the bluetooth scan during an bit-by-bit firmware restore communication for the lock operations of the type [unlock].
        /// </summary>
        [Newtonsoft.Json.JsonProperty("BitByBitFirmwareDistributionUnlockTransferDuration")]
        public int BitByBitFirmwareDistributionUnlockTransferDuration { get; set; } = 5;

        /// <summary>
        /// The duration of the bluetooth scan during an bit-by-bit firmware restore communication for the lock operations of the type [arrival].
        /// </summary>
        [Newtonsoft.Json.JsonProperty("BitByBitFirmwareDistributionArrivalTransferDuration")]
        public int BitByBitFirmwareDistributionArrivalTransferDuration { get; set; } = 5;

        /// <summary>
        /// The duration of the bluetooth scan during an bit-by-bit firmware restore communication for the lock operations of the type [departure].
        /// </summary>
        [Newtonsoft.Json.JsonProperty("BitByBitFirmwareDistributionDepartureTransferDuration")]
        public int BitByBitFirmwareDistributionDepartureTransferDuration { get; set; } = 5;

        /// <summary>
        /// The time after a fail try of an lock operation that the try is repeated.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("BitByBitFirmwareDistributionBackoffDuration")]
        public int BitByBitFirmwareDistributionBackoffDuration { get; set; } = 10;

        /// <summary>
        /// The duration of the bluetooth scan during an bit-by-bit firmware distribution (aka "restore") for each package transfer sequence.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("BitByBitFirmwareDistributionSequenceTransferDuration")]
        public int BitByBitFirmwareDistributionSequenceTransferDuration { get; set; } = 15;

        /// <summary>
        /// The number of tries for each bit-by-bit firmware distribution (aka "restore") package transfer sequence.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("BitByBitFirmwareDistributionSequenceReconnections")]
        public int BitByBitFirmwareDistributionSequenceReconnections { get; set; } = 3;

        /// <summary>
        /// The max size of data of one bit-by-bit firmware distribution (aka "restore") package transfer sequence.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("BitByBitFirmwareDistributionPackageSizeBytes")]
        public int BitByBitFirmwareDistributionPackageSizeBytes { get; set; } = 200;

        [Newtonsoft.Json.JsonProperty("MaxDaysLockOperationAllowedWhileCritical")]
        public int MaxDaysLockOperationAllowedWhileCritical { get; set; } = 14;

        /// <summary>
        /// Newtonsoft reads and writes TimeSpan in its constant string format, so this 60-day
        /// default appears on the wire as "60.00:00:00".
        /// </summary>
        [Newtonsoft.Json.JsonProperty("CriticalBatteryDenyLockCommunicationDelay")]
        public TimeSpan CriticalBatteryDenyLockCommunicationDelay { get; set; } = new TimeSpan (days: 60, hours: 0, minutes: 0, seconds: 0);

        /// <summary>
        /// The 7-day default is written as "7.00:00:00"; if the server sends neither key, both
        /// delays keep their defaults.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("CriticalBatteryDenyLockCommunicationWarningDelay")]
        public TimeSpan CriticalBatteryDenyLockCommunicationWarningDelay { get; set; } = new TimeSpan(days: 7, hours: 0, minutes: 0, seconds: 0);

        /// <summary>
        /// Duration of the Bluetooth classic scan.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("BluetoothClassicDiscoveryDuration")]
        public TimeSpan BluetoothClassicDiscoveryDuration { get; set; } = new TimeSpan(hours: 0, minutes: 0, seconds: 30);

        /// <summary>
        /// Duration of the Bluetooth low energy (BLE) scan during the discovery phase of the connection.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("BluetoothLowEnergyDiscoveryDuration")]
        public TimeSpan BluetoothLowEnergyDiscoveryDuration { get; set; } = new TimeSpan(hours: 0, minutes: 0, seconds: 10);

        /// <summary>
        /// The identifier of the time zone that the server is using.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("ServerTimeZoneInfoId")]
        public string ServerTimeZoneInfoId { get; set; } = TimeZoneInfo.Local.Id;
    }

    /// <summary>
    /// The property is internal, yet Newtonsoft still serializes and populates it because
    /// JsonProperty is applied, so the JSON contract works while the member stays hidden from other
    /// assemblies.
    /// </summary>
    internal class JsonMobilePhone
    {
        [Newtonsoft.Json.JsonProperty("BluetoothAddress")]
        internal string BluetoothAddress { get; set; } = String.Empty;
    }

    internal class JsonUnregisteredSettings
    {
        [Newtonsoft.Json.JsonProperty("UsedLockProtocols")]
        internal int UsedLockProtocols { get; set; }

        /// <summary>
        /// There is no initializer, so MobilePhone is null when the payload omits the key, and it
        /// has to be checked before BluetoothAddress is read.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("MobilePhone")]
        internal JsonMobilePhone MobilePhone { get; set; }
    }

    /// <summary>
    /// Adds the organization Name to the inherited Id mapping, in both directions.
    /// </summary>
    internal class JsonOrganization : JsonIdentifiableObject
    {
        [Newtonsoft.Json.JsonProperty("Name")]
        internal string Name { get; set; } = String.Empty;

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            // If the model is an IdentifiableObject but not an Organization, the base has already
            // copied Id at this point, so false comes back after a partial mapping.
            DalviDex.AssistedLiving.Model.Organization organization = modelObject as DalviDex.AssistedLiving.Model.Organization;

            if (organization != null)
            {
                Name = organization.Name;

                return true;
            }

            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject))
            {
                return false;
            }

            DalviDex.AssistedLiving.Model.Organization organization = modelObject as DalviDex.AssistedLiving.Model.Organization;
                    
            if (organization != null)
            {
                organization.Name = Name;

                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Server shape of a Resource model: names, national id number, login name, signing method,
    /// password and organization role pairs.
    /// </summary>
    public class JsonResource : JsonIdentifiableObject
    {
        [Newtonsoft.Json.JsonProperty("FirstName")]
        public string FirstName { get; set; } = string.Empty;

        [Newtonsoft.Json.JsonProperty("LastName")]
        public string LastName { get; set; } = string.Empty;

        [Newtonsoft.Json.JsonProperty("NationalIdNumber")]
        public string NationalIdNumber { get; set; } = string.Empty;

        [Newtonsoft.Json.JsonProperty("LoginName")]
        public string LoginName { get; set; } = string.Empty;

        /// <summary>
        /// Null by default, so when the "Password" key is missing, MapToModel leaves the model's
        /// stored password fields unchanged.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("Password")]
        public JsonPassword Password { get; set; } = null;

        [Newtonsoft.Json.JsonProperty("AssistanceSigningMethod")]
        public SigningMethod AssistanceSigningMethod { get; set; }

        /// <summary>
        /// Filled only by deserialization; neither mapping method below reads or writes these
        /// pairs.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("OrganizationRoles")]
        public List<JsonClientOrganizationRolesKeyValuePair> OrganizationRoles { get; set; } = new List<JsonClientOrganizationRolesKeyValuePair>();

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            DalviDex.AssistedLiving.Model.Resource resource = modelObject as DalviDex.AssistedLiving.Model.Resource;

            if (resource != null)
            {
                FirstName = resource.Firstname;
                LastName = resource.Lastname;
                NationalIdNumber = resource.NationalIdNumber;
                LoginName = resource.LoginName;
                AssistanceSigningMethod = resource.AssistanceSigningMethod;

                // Builds a new JsonPassword from the model's mode, salt and value on every call,
                // so a mapped resource is always serialized with a Password object, even when
                // those fields are empty.
                Password = new JsonPassword()
                {
                    Mode = resource.PasswordMode,
                    Salt = resource.PasswordSalt,
                    Value = resource.PasswordValue,
                };

                return true;
            }

            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject))
            {
                return false;
            }

            DalviDex.AssistedLiving.Model.Resource resource = modelObject as DalviDex.AssistedLiving.Model.Resource;

            if (resource != null)
            {
                resource.Firstname = FirstName;
                resource.Lastname = LastName;
                resource.NationalIdNumber = NationalIdNumber;
                resource.LoginName = LoginName;
                resource.AssistanceSigningMethod = AssistanceSigningMethod;

                // Guards the null default. A payload with "Password": {} instead passes this check
                // and overwrites Value and Salt with empty strings and Mode with 0.
                if (Password != null)
                {
                    resource.PasswordMode = Password.Mode;
                    resource.PasswordSalt = Password.Salt;
                    resource.PasswordValue = Password.Value;
                }

                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Role type with a name and a permission list; only Name is mapped to and from RoleType.
    /// </summary>
    public class JsonRoleType : JsonIdentifiableObject
    {
        /// <summary>
        /// Internal like JsonOrganization.Name; JsonProperty still makes Newtonsoft read and write
        /// it.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("Name")]
        internal string Name { get; set; } = string.Empty;

        /// <summary>
        /// Filled from the payload only, and the mapping methods leave it as it is; each entry can
        /// be turned into a permission model through JsonPermission.MapToModel.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("Permissions")]
        public List<JsonPermission> Permissions { get; set; } = new List<JsonPermission>();

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            SharedCore.ResourcePermissions.Model.RoleType roleType = modelObject as SharedCore.ResourcePermissions.Model.RoleType;

            if (roleType != null)
            {
                Name = roleType.Name;

                return true;
            }

            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject))
            {
                return false;
            }

            SharedCore.ResourcePermissions.Model.RoleType roleType = modelObject as SharedCore.ResourcePermissions.Model.RoleType;

            if (roleType != null)
            {
                roleType.Name = Name;

                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Holds one organization's list of resources, each with its own client list, which MapToModel
    /// flattens into model objects. It derives from JsonBaseObject directly rather than
    /// JsonIdentifiableObject, so its "Id" key is bound to OrganizationId instead.
    /// </summary>
    public class JsonOrganizationsRestrictedResource : SharedCore.Server.Json.Objects.JsonBaseObject
    {
        [Newtonsoft.Json.JsonProperty("Id")]
        public string OrganizationId { get; set; } = String.Empty;

        [Newtonsoft.Json.JsonProperty("Resources")]
        public List<JsonRestrictedResource> Resources { get; set; } = new List<JsonRestrictedResource>();


        /// <summary>
        /// Does not call the base mapping; it accepts only a RestrictedResourceCollection and
        /// appends to it without clearing it. Example: OrganizationId "O" with resources R1
        /// (clients C1, C2) and R2 (no clients) adds two RestrictedResource items. R1 gets
        /// RestrictedClient rows (O, R1, C1) and (O, R1, C2), and R2 gets no clients added.
        /// </summary>
        public override bool MapToModel(object modelObject)
        {
            RestrictedResourceCollection restrictedResourceCollection = modelObject as RestrictedResourceCollection;

            if (restrictedResourceCollection != null)
            {
                foreach (JsonRestrictedResource jsonRestrictedResource in this.Resources)
                {
                    RestrictedResource restrictedResource = new RestrictedResource()
                    {
                        OrganizationId = this.OrganizationId,
                        ResourceId = jsonRestrictedResource.ResourceId
                    };

                    // Only the Id of each client entry is used, and every RestrictedClient repeats
                    // the organization and resource ids, so each row holds all three ids by
                    // itself.
                    foreach (JsonIdentifiableObject identifiableObject in jsonRestrictedResource.Clients)
                    {
                        restrictedResource.Clients.Add(new RestrictedClient()
                        {
                            OrganizationId = this.OrganizationId,
                            ResourceId = jsonRestrictedResource.ResourceId,
                            ClientId = identifiableObject.Id
                        });
                    }

                    // Each resource is added after its clients are filled, and items already in
                    // the collection are kept.
                    restrictedResourceCollection.Add(restrictedResource);
                }

                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Payload entry for one resource: "Id" is the resource id, and Clients reuses
    /// JsonIdentifiableObject only for its Id field.
    /// </summary>
    public class JsonRestrictedResource
    {
        [Newtonsoft.Json.JsonProperty("Id")]
        public string ResourceId { get; set; } = String.Empty;

        [Newtonsoft.Json.JsonProperty("Clients")]
        public List<JsonIdentifiableObject> Clients { get; set; } = new List<JsonIdentifiableObject>();
    }

    /// <summary>
    /// Password fields as carried on the wire; JsonResource copies Mode, Value and Salt unchanged
    /// to and from the Resource model, and nothing here hashes or checks them.
    /// </summary>
    public class JsonPassword
    {
        [Newtonsoft.Json.JsonProperty("Mode")]
        public int Mode { get; set; }

        [Newtonsoft.Json.JsonProperty("Value")]
        public string Value { get; set; } = string.Empty;

        [Newtonsoft.Json.JsonProperty("Salt")]
        public string Salt { get; set; } = string.Empty;
    }

    /// <summary>
    /// Access-log entry mapped from a ClientInformaionViewedReport; it implements
    /// IMappedModelObject directly, so no base mapping or inherited Id takes part.
    /// </summary>
    internal class JsonLog : SharedCore.Model.Mapper.IMappedModelObject
    {
        [Newtonsoft.Json.JsonProperty("DeviceId")]
        public string DeviceId { get; set; } = String.Empty;

        [Newtonsoft.Json.JsonProperty("OrganizationId")]
        public string OrganizationId { get; set; } = String.Empty;

        [Newtonsoft.Json.JsonProperty("ResourceId")]
        public string ResourceId { get; set; } = String.Empty;

        [Newtonsoft.Json.JsonProperty("ClientId")]
        public string ClientId { get; set; } = String.Empty;

        /// <summary>
        /// Holds the report's Created time as an ISO 8601 UTC string, not as a DateTime.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("AccessedAt")]
        public string AccessedAt { get; set; } = String.Empty;

        /// <summary>
        /// The JSON key is "Path", while the property and the model field are named PagePath.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("Path")]
        public string PagePath { get; set; } = String.Empty;

        public bool MapFromModel(object modelObject)
        {
            ClientInformaionViewedReport clientInformaionViewedReport = modelObject as ClientInformaionViewedReport;

            if (clientInformaionViewedReport != null)
            {
                DeviceId = clientInformaionViewedReport.DeviceId;
                OrganizationId = clientInformaionViewedReport.OrganizationId;
                ResourceId = clientInformaionViewedReport.ResourceId;
                ClientId = clientInformaionViewedReport.ClientId;
                // DateTimeHandler formats Created as an ISO 8601 UTC string, and MapToModel parses
                // it back with the matching helper, so the two helpers must agree on the format
                // for a round trip to keep the time.
                AccessedAt = SharedCore.Helpers.DateTimeHandler.GetISO8601UTCString(clientInformaionViewedReport.Created);
                PagePath = clientInformaionViewedReport.PagePath;

                return true;
            }

            return false;
        }

        public bool MapToModel(object modelObject)
        {
            ClientInformaionViewedReport clientInformaionViewedReport = modelObject as ClientInformaionViewedReport;

            if (clientInformaionViewedReport != null)
            {
                clientInformaionViewedReport.DeviceId = DeviceId;
                clientInformaionViewedReport.OrganizationId = OrganizationId;
                clientInformaionViewedReport.ResourceId = ResourceId;
                clientInformaionViewedReport.ClientId = ClientId;
                clientInformaionViewedReport.Created = SharedCore.Helpers.DateTimeHandler.GetUTCDateTimeFromISO8601UTCString(AccessedAt);
                clientInformaionViewedReport.PagePath = PagePath;

                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// One organization-to-role-type link; the list on JsonResource holds one such pair per link.
    /// </summary>
    public class JsonClientOrganizationRolesKeyValuePair
    {
        [Newtonsoft.Json.JsonProperty("OrganizationId")]
        public string OrganizationId { get; set; } = string.Empty;

        [Newtonsoft.Json.JsonProperty("RoleTypeId")]
        public string RoleTypeId { get; set; } = string.Empty;
    }

    /// <summary>
    /// Permission reference carried as its identifier string; both mapping methods are virtual, so
    /// subclasses can extend them.
    /// </summary>
    public class JsonPermission : SharedCore.Model.Mapper.IMappedModelObject
    {
        [Newtonsoft.Json.JsonProperty("Value")]
        public string Value { get; set; } = string.Empty;

        public virtual bool MapFromModel(object modelObject)
        {
            SharedCore.ResourcePermissions.Model.ResourcePermission permission = modelObject as SharedCore.ResourcePermissions.Model.ResourcePermission;

            if (permission != null)
            {
                // Value is taken from ObjectId, and MapToModel parses it back as a GUID, so
                // ObjectId must hold GUID text for a round trip to succeed.
                Value = permission.ObjectId;

                return true;
            }

            return false;
        }

        public virtual bool MapToModel(object modelObject)
        {
            SharedCore.ResourcePermissions.Model.ResourcePermission permission = modelObject as SharedCore.ResourcePermissions.Model.ResourcePermission;

            if (permission != null)
            {
                // Guid.Parse throws FormatException for text that is not a GUID, so a bad "Value"
                // raises an exception here instead of returning false.
                permission.Id = Guid.Parse(Value);
                permission.ObjectId = Value;
                // Default is set to false for every permission mapped from the payload, whatever
                // value it held before.
                permission.Default = false;

                return true;
            }

            return false;
        }
    }
}
