// Stands in for the care backend: its in-memory state (seeded from seed.json beside the program) and the few rules every area shares.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace CareBackend
{
    /// <summary>
    /// Everything the backend knows. Seeded from JSON, then changed only by the endpoints; every read and
    /// write happens under <see cref="Gate"/>.
    /// </summary>
    public class BackendState
    {
        [JsonIgnore] public readonly object Gate = new object();

        public BackendSettings Settings { get; set; } = new BackendSettings();
        public List<Organization> Organizations { get; set; } = new List<Organization>();
        public List<Device> Devices { get; set; } = new List<Device>();
        public List<string> Permissions { get; set; } = new List<string>();
        public List<RoleType> RoleTypes { get; set; } = new List<RoleType>();
        public List<Resource> Resources { get; set; } = new List<Resource>();
        public List<Group> Groups { get; set; } = new List<Group>();
        public List<Client> Clients { get; set; } = new List<Client>();
        public List<ClientMessage> ClientMessages { get; set; } = new List<ClientMessage>();
        public List<ResourceMessage> ResourceMessages { get; set; } = new List<ResourceMessage>();

        // time and attendance
        public List<Service> Services { get; set; } = new List<Service>();
        public List<NamedItem> ServiceCategories { get; set; } = new List<NamedItem>();
        public List<ResourceTask> Tasks { get; set; } = new List<ResourceTask>();
        public List<NamedItem> TaskCategories { get; set; } = new List<NamedItem>();
        public List<NoteType> NoteTypes { get; set; } = new List<NoteType>();
        public List<SpecifiedTimeCategory> SpecifiedTimeCategories { get; set; } = new List<SpecifiedTimeCategory>();
        public List<NfcTag> NfcTags { get; set; } = new List<NfcTag>();
        public List<PlannedWorkshift> PlannedWorkshifts { get; set; } = new List<PlannedWorkshift>();
        public List<WorkShift> WorkShifts { get; set; } = new List<WorkShift>();
        public List<TagReport> TagReports { get; set; } = new List<TagReport>();

        // digital key
        public List<Location> Locations { get; set; } = new List<Location>();
        public List<Lock> Locks { get; set; } = new List<Lock>();
        public List<Container> KeySafes { get; set; } = new List<Container>();
        public List<Container> MedicineCabinets { get; set; } = new List<Container>();
        public List<BluetoothTag> BluetoothTags { get; set; } = new List<BluetoothTag>();
        public List<LockKey> LockKeys { get; set; } = new List<LockKey>();
        public List<Blacklist> Blacklists { get; set; } = new List<Blacklist>();
        public List<KeyFileEntry> KeyFiles { get; set; } = new List<KeyFileEntry>();
        public List<AccessSchedule> AccessSchedules { get; set; } = new List<AccessSchedule>();
        public LockParameterFiles LockParameters { get; set; } = new LockParameterFiles();
        public List<RestrictedLockOrganization> RestrictedLocks { get; set; } = new List<RestrictedLockOrganization>();
        public List<LockLogEntry> LockLog { get; set; } = new List<LockLogEntry>();
        public List<FirmwareFile> FirmwareFiles { get; set; } = new List<FirmwareFile>();

        // personal assistance
        public List<Timesheet> Timesheets { get; set; } = new List<Timesheet>();
        public List<AssistanceTime> AssistanceItems { get; set; } = new List<AssistanceTime>();

        // what the devices did
        public List<Session> Sessions { get; set; } = new List<Session>();
        public List<SignInSession> SignInSessions { get; set; } = new List<SignInSession>();
        public List<DeviceEvent> DeviceEvents { get; set; } = new List<DeviceEvent>();
        public List<string> UsedYubicoOtps { get; set; } = new List<string>();

        public static BackendState Load(string path)
        {
            return JsonSerializer.Deserialize<BackendState>(File.ReadAllText(path), Json.Options);
        }

        public Resource Resource(string id) => Resources.FirstOrDefault(r => r.Id == id);
        public Client Client(string id) => Clients.FirstOrDefault(c => c.Id == id);
        public Lock Lock(string id) => Locks.FirstOrDefault(l => l.Id == id);
        public Organization Organization(string id) => Organizations.FirstOrDefault(o => o.Id == id);

        public bool ResourceInOrganization(Resource resource, string organizationId) =>
            resource.OrganizationRoles.Any(r => r.OrganizationId == organizationId);

        public Session ActiveSession(string token, DateTime now) =>
            Sessions.FirstOrDefault(s => s.Token == token && s.ExpiresAt > now && s.EndedAt == null);

        public void Record(string deviceId, string kind, object data)
        {
            DeviceEvents.Add(new DeviceEvent { DeviceId = deviceId, Kind = kind, ReceivedAt = DateTime.UtcNow, Data = JsonSerializer.SerializeToElement(data, Json.Options) });
        }
    }

    public class BackendSettings
    {
        public string ServerName { get; set; } = "CareBackend";
        public string ServerVersion { get; set; } = "1.0.0.0";
        /// <summary>The customer system's key: the Api-Key header of every call.</summary>
        public string ApiKey { get; set; } = string.Empty;
        public string CustomerName { get; set; } = string.Empty;
        public int SessionLifetimeMinutes { get; set; } = 720;
        /// <summary>UsedLockProtocols answered to a device that is not registered yet (0 Tyra, 1 Mixed).</summary>
        public int UsedLockProtocols { get; set; }
        public string LighthouseDriveApiKey { get; set; } = string.Empty;
        /// <summary>The JsonSettings answered by /App/Settings; "{root}" in a text stands for this server's address.</summary>
        public Dictionary<string, JsonElement> AppSettings { get; set; } = new Dictionary<string, JsonElement>();
        public SignInSettings SignIn { get; set; } = new SignInSettings();
    }

    public class SignInSettings
    {
        /// <summary>The card holder the SITHS stand-in signs in when the approval names nobody.</summary>
        public string SithsResourceId { get; set; } = string.Empty;
        /// <summary>The user the SAML identity provider stand-in signs in when the request names nobody.</summary>
        public string SamlResourceId { get; set; } = string.Empty;
        /// <summary>Seconds after which a pending BankID signing is approved by the stand-in; 0 waits for an explicit approval.</summary>
        public int BankIdAutoApproveSeconds { get; set; } = 3;
        public int SessionTimeoutSeconds { get; set; } = 180;
    }

    public class Organization
    {
        public string Id { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
    }

    public class Device
    {
        public string Id { get; set; } = string.Empty;
        public string Identifier { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string PhoneNumber { get; set; } = string.Empty;
        public string BluetoothAddress { get; set; } = string.Empty;
        public string AppToken { get; set; } = string.Empty;
        public string InstallationId { get; set; } = string.Empty;
        public List<string> OrganizationIds { get; set; } = new List<string>();
        public bool EnableDataEncryption { get; set; }
        public string DataEncryptionKey { get; set; } = string.Empty;
        public int AppType { get; set; }
        public string AppVersion { get; set; } = string.Empty;
        public string OperatingSystemName { get; set; } = string.Empty;
        public string OperatingSystemVersion { get; set; } = string.Empty;
        public DateTime? VersionUpdatedAt { get; set; }
        public string PushChannel { get; set; } = string.Empty;
        public int? PushPlatform { get; set; }
        public string RegistrationIdentifier { get; set; } = string.Empty;
        public List<string> UsedNonces { get; set; } = new List<string>();
        /// <summary>The app settings this device gets over the backend's (e.g. its own LoginMethod).</summary>
        public Dictionary<string, JsonElement> AppSettings { get; set; } = new Dictionary<string, JsonElement>();
    }

    public class RoleType
    {
        public string Id { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public List<string> Permissions { get; set; } = new List<string>();
    }

    public class OrganizationRole
    {
        public string OrganizationId { get; set; } = string.Empty;
        public string RoleTypeId { get; set; } = string.Empty;
    }

    public class PasswordHash
    {
        public int Mode { get; set; } = 1;
        public string Value { get; set; } = string.Empty;
        public string Salt { get; set; } = string.Empty;
    }

    public class Resource
    {
        public string Id { get; set; } = string.Empty;
        public string FirstName { get; set; } = string.Empty;
        public string LastName { get; set; } = string.Empty;
        public string NationalIdNumber { get; set; } = string.Empty;
        public string LoginName { get; set; } = string.Empty;
        public PasswordHash Password { get; set; } = new PasswordHash();
        /// <summary>0 BankId, 1 Basic.</summary>
        public int AssistanceSigningMethod { get; set; } = 1;
        public List<OrganizationRole> OrganizationRoles { get; set; } = new List<OrganizationRole>();
        public bool MustChangePassword { get; set; }
        /// <summary>The public id (first 12 modhex characters of every OTP) of the resource's YubiKey.</summary>
        public string YubiKeyId { get; set; } = string.Empty;
        /// <summary>Organization id to the only clients this resource may see there (restricted resources).</summary>
        public Dictionary<string, List<string>> RestrictedClientIds { get; set; } = new Dictionary<string, List<string>>();
        public string FullName => $"{FirstName} {LastName}";
    }

    public class Group
    {
        public string Id { get; set; } = string.Empty;
        public string OrganizationId { get; set; } = string.Empty;
        public List<string> ResourceIds { get; set; } = new List<string>();
        public List<string> ClientIds { get; set; } = new List<string>();
        public List<string> LockIds { get; set; } = new List<string>();
        public List<string> LocationIds { get; set; } = new List<string>();
        public List<string> KeySafeIds { get; set; } = new List<string>();
        public List<string> MedicineCabinetIds { get; set; } = new List<string>();
    }

    public class ClientAddress
    {
        public string MainAddress { get; set; } = string.Empty;
        public string CareOf { get; set; } = string.Empty;
        public string ZipCode { get; set; } = string.Empty;
        public string City { get; set; } = string.Empty;
        public string DoorCode { get; set; } = string.Empty;
        public bool IsSecret { get; set; }
        public int AddressType { get; set; }
    }

    public class ClientPhoneNumber
    {
        public string Number { get; set; } = string.Empty;
        public bool IsSecret { get; set; }
        public int PhoneNumberType { get; set; }
    }

    public class ClientComment
    {
        public string Subject { get; set; } = string.Empty;
        public string Body { get; set; } = string.Empty;
    }

    public class Client
    {
        public string Id { get; set; } = string.Empty;
        public int ClientNumber { get; set; }
        public string FirstName { get; set; } = string.Empty;
        public string LastName { get; set; } = string.Empty;
        public string NationalIdNumber { get; set; } = string.Empty;
        public string ExternalId { get; set; } = string.Empty;
        public string SyncId { get; set; } = string.Empty;
        public string QRCode { get; set; } = string.Empty;
        public bool ConfidentialityFlagged { get; set; }
        public List<ClientAddress> Addresses { get; set; } = new List<ClientAddress>();
        public List<ClientPhoneNumber> PhoneNumbers { get; set; } = new List<ClientPhoneNumber>();
        public List<ClientComment> Comments { get; set; } = new List<ClientComment>();
        public List<string> OrganizationIds { get; set; } = new List<string>();
        /// <summary>Services the client has been granted (ordered) and that are still ongoing.</summary>
        public List<string> OrderedServiceIds { get; set; } = new List<string>();
    }

    public class ClientMessage
    {
        public string InternalId { get; set; } = string.Empty;
        public string ClientId { get; set; } = string.Empty;
        public string ResourceId { get; set; } = string.Empty;
        public string Text { get; set; } = string.Empty;
        public DateTime WrittenAt { get; set; }
        public List<string> ReadBy { get; set; } = new List<string>();
    }

    public class ResourceMessage
    {
        public string Id { get; set; } = string.Empty;
        public string OrganizationId { get; set; } = string.Empty;
        public string Text { get; set; } = string.Empty;
        public string SignedName { get; set; } = string.Empty;
        public string RoleTypeName { get; set; } = string.Empty;
        public DateTime WrittenAt { get; set; }
        public DateTime VisibleTo { get; set; }
        public DateTime LastChangedAt { get; set; }
        public List<string> SentTo { get; set; } = new List<string>();
        public List<string> ReadBy { get; set; } = new List<string>();
    }

    // ------------------------------------------------------------------ time and attendance

    public class NamedItem
    {
        public string Id { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
    }

    public class Service
    {
        public string Id { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public int SortOrder { get; set; }
        public int ServiceType { get; set; }
        public string ServiceCategoryId { get; set; } = string.Empty;
        public string Abbreviation { get; set; } = string.Empty;
        public int Usage { get; set; }
    }

    public class ResourceTask
    {
        public string Id { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public int SortOrder { get; set; }
        public bool ResourceActivitySelectable { get; set; }
        public int? TaskCategoryId { get; set; }
    }

    public class NoteType
    {
        public string Id { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public int SortOrder { get; set; }
    }

    public class SpecifiedTimeCategory
    {
        public string Id { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public int SortOrder { get; set; }
        public int SpecifiedTimeType { get; set; }
        public int DurationPrecision { get; set; }
    }

    public class NfcTag
    {
        public string Id { get; set; } = string.Empty;
        public string Identifier { get; set; } = string.Empty;
        public string ClientId { get; set; } = string.Empty;
        public string OrganizationId { get; set; } = string.Empty;
    }

    public class PlannedService
    {
        public string Id { get; set; } = string.Empty;
        public string ServiceId { get; set; } = string.Empty;
    }

    public class PlannedClientActivity
    {
        public string Id { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string OrganizationId { get; set; } = string.Empty;
        public string ClientId { get; set; } = string.Empty;
        public string ResourceId { get; set; } = string.Empty;
        public List<PlannedService> PlannedServices { get; set; } = new List<PlannedService>();
        public List<ClientComment> PlannedActivityComments { get; set; } = new List<ClientComment>();
        public TimeSpan? TravelTime { get; set; }
    }

    public class PlannedResourceActivity
    {
        public string Id { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string OrganizationId { get; set; } = string.Empty;
    }

    public class PlannedWorkshift
    {
        public string Id { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string OrganizationId { get; set; } = string.Empty;
        public string ResourceId { get; set; } = string.Empty;
        public List<PlannedClientActivity> PlannedClientActivities { get; set; } = new List<PlannedClientActivity>();
        public List<PlannedResourceActivity> PlannedResourceActivities { get; set; } = new List<PlannedResourceActivity>();
    }

    public class Receipt
    {
        public string LockId { get; set; } = string.Empty;
        public string NFCTagId { get; set; } = string.Empty;
        public string BluetoothTagId { get; set; } = string.Empty;
        public string ClientQRCode { get; set; } = string.Empty;
    }

    public class ActivityNote
    {
        public string Text { get; set; } = string.Empty;
        public int NoteTypeId { get; set; }
        public string WrittenAt { get; set; } = string.Empty;
    }

    public class ProvidedService
    {
        public string ServiceId { get; set; } = string.Empty;
        public int Status { get; set; }
        public int? EstimatedTime { get; set; }
        public int? Quantity { get; set; }
    }

    public class SpecifiedTime
    {
        public string SpecifiedTimeCategoryId { get; set; } = string.Empty;
        public int Duration { get; set; }
    }

    /// <summary>What the workshift endpoints find a client or resource activity by.</summary>
    public interface IPerformedActivity
    {
        string Id { get; }
    }

    public class PerformedClientActivity : IPerformedActivity
    {
        public string Id { get; set; } = string.Empty;
        public string ClientId { get; set; } = string.Empty;
        public string OrganizationId { get; set; } = string.Empty;
        public string PlannedActivityId { get; set; } = string.Empty;
        public DateTime StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public DateTime? EditedAt { get; set; }
        public bool DoubleManned { get; set; }
        public Receipt StartReceipt { get; set; } = new Receipt();
        public Receipt EndReceipt { get; set; }
        public List<ActivityNote> Notes { get; set; } = new List<ActivityNote>();
        public List<ProvidedService> ProvidedServices { get; set; } = new List<ProvidedService>();
        public List<SpecifiedTime> SpecifiedTimes { get; set; } = new List<SpecifiedTime>();
    }

    public class PerformedResourceActivity : IPerformedActivity
    {
        public string Id { get; set; } = string.Empty;
        public string OrganizationId { get; set; } = string.Empty;
        public string PlannedActivityId { get; set; } = string.Empty;
        public DateTime StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public DateTime? EditedAt { get; set; }
        public string TaskId { get; set; } = string.Empty;
    }

    /// <summary>A workshift a device started; it holds the activities performed in it.</summary>
    public class WorkShift
    {
        public string Id { get; set; } = string.Empty;
        public string ResourceId { get; set; } = string.Empty;
        public string DeviceId { get; set; } = string.Empty;
        public string OrganizationId { get; set; } = string.Empty;
        public string PlannedWorkShiftId { get; set; } = string.Empty;
        public DateTime StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public DateTime? SignedAt { get; set; }
        public string SignedById { get; set; } = string.Empty;
        public List<PerformedClientActivity> ClientActivities { get; set; } = new List<PerformedClientActivity>();
        public List<PerformedResourceActivity> ResourceActivities { get; set; } = new List<PerformedResourceActivity>();
    }

    public class TagReport
    {
        public string TagType { get; set; } = string.Empty;
        public string TagId { get; set; } = string.Empty;
        public string Kind { get; set; } = string.Empty;
        public string OrganizationId { get; set; } = string.Empty;
        public string ResourceId { get; set; } = string.Empty;
        public string DeviceId { get; set; } = string.Empty;
        public string ClientId { get; set; } = string.Empty;
        public DateTime At { get; set; }
    }

    // ------------------------------------------------------------------ digital key

    public record Location
    {
        public string Id { get; set; } = string.Empty;
        public string LockPlacement { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string Address { get; set; } = string.Empty;
        public string ZipCode { get; set; } = string.Empty;
        public string City { get; set; } = string.Empty;
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public List<string> OrganizationIds { get; set; } = new List<string>();
    }

    /// <summary>A key safe or a medicine cabinet.</summary>
    public record Container
    {
        public string Id { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public List<string> OrganizationIds { get; set; } = new List<string>();
    }

    public record BluetoothTag
    {
        public string Id { get; set; } = string.Empty;
        public string BluetoothAddress { get; set; } = string.Empty;
        public string SerialNumber { get; set; } = string.Empty;
        public int Transport { get; set; }
        public string ClientId { get; set; } = string.Empty;
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public List<string> OrganizationIds { get; set; } = new List<string>();
    }

    public class SoftwareVersion
    {
        public string Major { get; set; } = string.Empty;
        public string Minor { get; set; } = string.Empty;
        public string Revision { get; set; } = string.Empty;
    }

    /// <summary>What the backend keeps about a lock beyond what it sends (left out of answers).</summary>
    public class LockBackendData
    {
        public List<string> OrganizationIds { get; set; } = new List<string>();
        public bool Disconnected { get; set; }
        public string PassthruSecret { get; set; } = string.Empty;
        public int? InstalledKeyFileVersion { get; set; }
        public Dictionary<string, int> InstalledBlacklistVersions { get; set; } = new Dictionary<string, int>();
        public int? LastTemperatureCelsius { get; set; }
        public Dictionary<string, string> Uploads { get; set; } = new Dictionary<string, string>();
        public DateTime? ConnectedAt { get; set; }
    }

    /// <summary>A lock, with the names the app's JsonLock reads.</summary>
    public record Lock
    {
        public string Id { get; set; } = string.Empty;
        public string BluetoothAddress { get; set; } = string.Empty;
        public string BluetoothAddress2 { get; set; } = string.Empty;
        public string SerialNumber { get; set; } = string.Empty;
        public string LocationId { get; set; } = string.Empty;
        public string KeySafeId { get; set; } = string.Empty;
        public string MedicineCabinetId { get; set; } = string.Empty;
        /// <summary>The LockProtocolType number as text: "0" Harald, "1" Tyra, "3" Gunhild.</summary>
        public string Protocol { get; set; } = "1";
        public int Transport { get; set; } = 1;
        public bool BatteryPowered { get; set; } = true;
        public int BatteryStatus { get; set; }
        public bool ManualWakeUp { get; set; }
        public bool UnlockOnly { get; set; }
        public bool Latchbolt { get; set; }
        public bool RequiresLiftedDoorHandleBeforeLocking { get; set; }
        public bool SluggishDoor { get; set; }
        public int? BatteryLevelCritical { get; set; } = 210;
        public int? BatteryDepassivationLevel { get; set; } = 0;
        public int? BatteryLevelDisastrousBeforeLockOperation { get; set; } = 220;
        public int? BatteryLevelDisastrous { get; set; } = 200;
        public bool SupportsBatteryLevelDisastrous { get; set; }
        public bool BitByBitFirmwareDistributionSupported { get; set; }
        public DateTime? BatteryCriticalSinceUtc { get; set; }
        public int? ResistorBatteryLevelCritical { get; set; }
        public int? ResistorBatteryLevelDisastrous { get; set; }
        public bool BatteryResistorSupported { get; set; }
        public bool MeasuringEnergyCostSupported { get; set; }
        public List<string> ClientIds { get; set; } = new List<string>();
        public SoftwareVersion SoftwareVersion { get; set; } = new SoftwareVersion();
        public SoftwareVersion BootloaderVersion { get; set; } = new SoftwareVersion();
        public string HardwareVersion { get; set; } = string.Empty;
        public int Usage { get; set; }
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public LockBackendData Backend { get; set; } = new LockBackendData();
    }

    public class AccessItem
    {
        public int Index { get; set; }
        public string Content { get; set; } = string.Empty;
    }

    public record LockKey
    {
        public string Id { get; set; } = string.Empty;
        public string LockId { get; set; } = string.Empty;
        public DateTime AccessesCreatedAt { get; set; }
        public DateTime AccessesExpiresAt { get; set; }
        public List<AccessItem> Accesses { get; set; } = new List<AccessItem>();
        /// <summary>The phone the key was issued to; empty for every phone of the lock's organizations.</summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string DeviceId { get; set; } = string.Empty;
    }

    public class Blacklist
    {
        public string Id { get; set; } = string.Empty;
        public int Version { get; set; }
        public string Content { get; set; } = string.Empty;
        public string LockId { get; set; } = string.Empty;
    }

    public class KeyFile
    {
        public string Id { get; set; } = string.Empty;
        public string Content { get; set; } = string.Empty;
        public int Version { get; set; }
    }

    public class OfflinePassthru
    {
        public string Id { get; set; } = string.Empty;
        public string Content { get; set; } = string.Empty;
    }

    /// <summary>The key file and offline passthru one phone holds for one lock.</summary>
    public class KeyFileEntry
    {
        public string LockId { get; set; } = string.Empty;
        public string DeviceId { get; set; } = string.Empty;
        public KeyFile KeyFile { get; set; }
        public OfflinePassthru Passthru { get; set; }
    }

    public class AccessScheduleItem
    {
        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }
    }

    public class AccessSchedule
    {
        public string Id { get; set; } = string.Empty;
        public int ScheduleType { get; set; }
        public int? OrganizationId { get; set; }
        public List<AccessScheduleItem> Items { get; set; } = new List<AccessScheduleItem>();
    }

    public class LockParameter
    {
        public string Key { get; set; } = string.Empty;
        public string Value { get; set; } = string.Empty;
        public int Options { get; set; }
        public int Position { get; set; }
    }

    public class LockParameterFile
    {
        public string Name { get; set; } = string.Empty;
        public int Version { get; set; }
        public List<LockParameter> Parameters { get; set; } = new List<LockParameter>();
    }

    public class LockParameterFiles
    {
        public LockParameterFile Harald { get; set; }
        public LockParameterFile Tyra { get; set; }
    }

    public class RestrictedLockPermission
    {
        public string PermissionGuid { get; set; } = string.Empty;
        public List<string> Locks { get; set; } = new List<string>();
    }

    public class RestrictedLockOrganization
    {
        public string OrganizationId { get; set; } = string.Empty;
        public List<RestrictedLockPermission> RestrictedLockPermissions { get; set; } = new List<RestrictedLockPermission>();
    }

    /// <summary>One report a phone sent about a lock (opened, locked, battery, upload…).</summary>
    public class LockLogEntry
    {
        public string LockId { get; set; } = string.Empty;
        public string Report { get; set; } = string.Empty;
        public string DeviceId { get; set; } = string.Empty;
        public string ResourceId { get; set; } = string.Empty;
        public DateTime ReceivedAt { get; set; }
        public JsonElement Body { get; set; }
    }

    public class FirmwareFile
    {
        public string Id { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        /// <summary>The Lighthouse Drive category id (ARM or PIC).</summary>
        public string CategoryId { get; set; } = string.Empty;
        public List<string> Labels { get; set; } = new List<string>();
        /// <summary>Base64 of the file.</summary>
        public string Content { get; set; } = string.Empty;
        public string ContentType { get; set; } = "application/octet-stream";
    }

    // ------------------------------------------------------------------ personal assistance

    public class AssistanceTime
    {
        /// <summary>Only on seeded items: whose month they belong to.</summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public string ResourceId { get; set; }
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public string ClientId { get; set; }
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public int? Year { get; set; }
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public int? Month { get; set; }
        public int Day { get; set; }
        public TimeSpan From { get; set; }
        public TimeSpan To { get; set; }
        /// <summary>0 Active, 1 Waiting.</summary>
        public int Type { get; set; }
    }

    public class Timesheet
    {
        public string InternalId { get; set; } = string.Empty;
        public string ClientId { get; set; } = string.Empty;
        public string ResourceId { get; set; } = string.Empty;
        public int Year { get; set; }
        public int Month { get; set; }
        /// <summary>0 Unsigned, 1 Signed, 2 Cosigned, 3 Rejected, 4 Locked, 5 Pending, 6 Awaiting.</summary>
        public int Status { get; set; }
        public bool UnapprovedClientActivities { get; set; }
        public DateTime? SignedAt { get; set; }
        public List<AssistanceTime> AssistanceTimesheetItems { get; set; } = new List<AssistanceTime>();
    }

    // ------------------------------------------------------------------ sessions and sign-in

    public class Session
    {
        public string Token { get; set; } = string.Empty;
        public string ResourceId { get; set; } = string.Empty;
        public string DeviceId { get; set; } = string.Empty;
        public string Method { get; set; } = string.Empty;
        public DateTime CreatedAt { get; set; }
        public DateTime ExpiresAt { get; set; }
        public DateTime? EndedAt { get; set; }
    }

    /// <summary>A SITHS, SAML or BankID sign-in the sign-in service stand-ins hold until it is approved or used.</summary>
    public class SignInSession
    {
        public string Id { get; set; } = string.Empty;
        public string Kind { get; set; } = string.Empty;
        public string DeviceId { get; set; } = string.Empty;
        public string ResourceId { get; set; } = string.Empty;
        public string CallbackUrl { get; set; } = string.Empty;
        public string TimesheetId { get; set; } = string.Empty;
        /// <summary>Pending, Approved, Used, Cancelled or Expired.</summary>
        public string Status { get; set; } = "Pending";
        public DateTime CreatedAt { get; set; }
    }

    public class DeviceEvent
    {
        public string DeviceId { get; set; } = string.Empty;
        public string Kind { get; set; } = string.Empty;
        public DateTime ReceivedAt { get; set; }
        public JsonElement Data { get; set; }
    }

    // ------------------------------------------------------------------ shared helpers

    public static class Json
    {
        public static readonly JsonSerializerOptions Options = Create();

        private static JsonSerializerOptions Create()
        {
            var options = new JsonSerializerOptions
            {
                PropertyNamingPolicy = null,
                PropertyNameCaseInsensitive = true,
                NumberHandling = JsonNumberHandling.AllowReadingFromString,
                ReadCommentHandling = JsonCommentHandling.Skip,
                AllowTrailingCommas = true,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            };
            options.Converters.Add(new UtcTimeConverter());
            return options;
        }
    }

    /// <summary>
    /// Times go out as ISO 8601 UTC ("2024-05-02T07:30:00Z"). The seed may also write them relative to
    /// the start: "today 07:30", "today+1 16:00" (local clock), "now", "now-2h", "now+30m", "now+3d".
    /// </summary>
    public class UtcTimeConverter : JsonConverter<DateTime>
    {
        public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            DateTime? time = Times.Parse(reader.GetString());
            if (time == null)
            {
                throw new JsonException("Not a time: " + reader.GetString());
            }
            return time.Value;
        }

        public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(Times.Format(value));
        }
    }

    public static class Times
    {
        private static readonly Regex Today = new Regex(@"^today\s*(?<d>[+-]\d+)?\s+(?<h>\d{1,2}):(?<m>\d{2})$", RegexOptions.IgnoreCase);
        private static readonly Regex Now = new Regex(@"^now\s*((?<n>[+-]\d+)(?<u>[smhd]))?$", RegexOptions.IgnoreCase);

        public static string Format(DateTime time)
        {
            return ToUtc(time).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
        }

        public static DateTime ToUtc(DateTime time)
        {
            return time.Kind == DateTimeKind.Utc ? time : time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : DateTime.SpecifyKind(time, DateTimeKind.Utc);
        }

        public static DateTime? Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            text = text.Trim();
            Match today = Today.Match(text);
            if (today.Success)
            {
                int days = today.Groups["d"].Success ? int.Parse(today.Groups["d"].Value, CultureInfo.InvariantCulture) : 0;
                DateTime local = DateTime.Today.AddDays(days).AddHours(int.Parse(today.Groups["h"].Value)).AddMinutes(int.Parse(today.Groups["m"].Value));
                return DateTime.SpecifyKind(local, DateTimeKind.Local).ToUniversalTime();
            }
            Match now = Now.Match(text);
            if (now.Success)
            {
                DateTime utc = DateTime.UtcNow;
                if (now.Groups["n"].Success)
                {
                    int n = int.Parse(now.Groups["n"].Value, CultureInfo.InvariantCulture);
                    utc = now.Groups["u"].Value.ToLowerInvariant() switch
                    {
                        "s" => utc.AddSeconds(n),
                        "m" => utc.AddMinutes(n),
                        "h" => utc.AddHours(n),
                        _ => utc.AddDays(n),
                    };
                }
                return utc;
            }
            // A '+' of an offset arrives as a space when a caller did not encode its query.
            if (text.Length > 19 && text[19] == ' ')
            {
                text = text.Substring(0, 19) + "+" + text.Substring(20);
            }
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime parsed))
            {
                return DateTime.SpecifyKind(parsed, DateTimeKind.Utc);
            }
            return null;
        }
    }

    public static class Secrets
    {
        /// <summary>
        /// The password hash the app compares with (SharedCore HashHelper.HashPassword(password, salt)):
        /// Base64(SHA-256(UTF-8(password + salt))).
        /// </summary>
        public static string HashPassword(string password, string salt)
        {
            return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes((password ?? string.Empty) + (salt ?? string.Empty))));
        }

        public static string NewToken(int bytes = 32)
        {
            return Convert.ToBase64String(RandomNumberGenerator.GetBytes(bytes)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        public static string NewSalt()
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();
        }

        public static string Hmac(string key, string data)
        {
            return Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(data)));
        }
    }
}
