/*
 * Builds a fixed snapshot of device, app and account details for an about page. The constructor
 * reads everything once from core.CoreInfo and from the assisted-living authorization, putting
 * localized fallback text wherever a value is missing. Only HasOrganization has a setter, so later
 * changes in core are not picked up by the other properties. Init adds nothing beyond the base
 * class.
 */
using System;
using System.Threading.Tasks;
using SharedUI.Navigation;
using TellaRen;
using SharedCore.Authorization;
using SharedResources.Resources;

namespace QuabeLio.Viewmodels.Common
{
    public class AboutViewModel : HomeCareViewModel
    {
        private bool hasOrganization;

        public AboutViewModel(INavigationService navigation, RenritoPhoneCoreApi core, string coreToken) : base(navigation, core, coreToken)
        {
            this.Title = SharedResources.Resources.SharedResource.TextAboutPageTitle;

            // The null-conditional and null-coalescing pair shows TextInfoMissing when CoreInfo
            // itself is null or when this member is null.
            this.CustomerName = core.CoreInfo?.CustomerName ??  SharedResources.Resources.SharedResource.TextInfoMissing;
            this.Identifier = core.CoreInfo?.Identifier ??  SharedResources.Resources.SharedResource.TextInfoMissing;
            this.RegisteredPhoneName = core.CoreInfo?.RegisteredPhoneName ??  SharedResources.Resources.SharedResource.TextInfoMissing;
            this.RegisteredPhoneNumber = core.CoreInfo?.RegisteredPhoneNumber ??  SharedResources.Resources.SharedResource.TextInfoMissing;
            // True only when authorized and the organization name has some non-whitespace text.
            // Authorization is dereferenced without a null check, so this line needs
            // AssistedLivingManager and Authorization to be present.
            this.HasOrganization = core.AssistedLivingManager.Authorization.IsAuthorized && !string.IsNullOrWhiteSpace(core.AssistedLivingManager.Authorization.ActiveOrganizationName);
            // Copied as it is even when HasOrganization is false, so it may be null or blank;
            // check HasOrganization before showing it.
            this.Organization = core.AssistedLivingManager.Authorization.ActiveOrganizationName;
            this.AppVersion = core.CoreInfo?.AppVersion ??  SharedResources.Resources.SharedResource.TextInfoMissing;
            this.InstallerName = core.CoreInfo?.InstallerName ??  SharedResources.Resources.SharedResource.TextInfoMissing;
            // ToString runs on the member itself, so the fallback applies only when CoreInfo is
            // null. A null member of a nullable type gives an empty string, not TextInfoMissing.
            this.ScreenLockTime = (core.CoreInfo?.ScreenLockTime.ToString() ?? SharedResources.Resources.SharedResource.TextInfoMissing);
            this.LastDataSynchronizationTime = (core.CoreInfo?.LastDataSynchronizationTime.ToString() ?? SharedResources.Resources.SharedResource.TextInfoMissing);
            this.LastAccessesSynchronizationTime = (core.CoreInfo?.LastAccessesSynchronizationTime.ToString() ?? SharedResources.Resources.SharedResource.TextInfoMissing);
            this.CoreVersion = core.CoreInfo?.CoreVersion ??  SharedResources.Resources.SharedResource.TextInfoMissing;
            this.DeviceId = core.CoreInfo?.DeviceId ??  SharedResources.Resources.SharedResource.TextInfoMissing;
            // Unlike the other fields, this falls back to TextGenericUnknown and also treats an
            // empty string as missing. The later direct CoreInfo access only runs once the address
            // is non-empty, which means CoreInfo is not null.
            this.Address = string.IsNullOrEmpty(core.CoreInfo?.BluetoothAddress) ? SharedResources.Resources.SharedResource.TextGenericUnknown : core.CoreInfo.BluetoothAddress;
            // Converted to local time before formatting with the current culture's default format.
            this.CacheExpirationDate = (core.CoreInfo?.CacheExpirationDate.ToLocalTime().ToString() ??  SharedResources.Resources.SharedResource.TextInfoMissing);
            this.LastKnownServerTime = core.CoreInfo?.LastKnownServerTime ??  SharedResources.Resources.SharedResource.TextInfoMissing;
            this.RenritoCareApplicationName = core.CoreInfo?.RenritoCareApplicationName ??  SharedResources.Resources.SharedResource.TextInfoMissing;
            this.RenritoCareApplicationVersion = core.CoreInfo?.RenritoCareApplicationVersion ??  SharedResources.Resources.SharedResource.TextInfoMissing;
        }

        public override bool ShowNfc => false;
        public string CustomerName { get; }
        public string Identifier { get; }
        public string RegisteredPhoneName { get; }
        public string RegisteredPhoneNumber { get; }
        public string Organization { get; }
        public string AppVersion { get; }
        public string InstallerName { get; }
        public string ScreenLockTime { get; }
        public string LastDataSynchronizationTime { get; }
        public string LastAccessesSynchronizationTime { get; }
        public string CoreVersion { get; }
        public string DeviceId { get; }
        public string Address { get; }
        public string CacheExpirationDate { get; }
        public string LastKnownServerTime { get; }
        public string RenritoCareApplicationName { get; }
        public string RenritoCareApplicationVersion { get; }

        /// <summary>
        /// The setter goes through SetProperty from the base class, which can raise a change
        /// notification.
        /// </summary>
        public bool HasOrganization
        {
            get => hasOrganization;
            set => SetProperty(ref hasOrganization, value);
        }

        public override async Task Init()
        {
            await base.Init();            
        }

    }
}
