using System.Linq;
using System.Threading.Tasks;
using SharedCore;
using SharedCore.ApplicationConfiguration;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedUI.Navigation;
using Xamarin.CommunityToolkit.ObjectModel;

namespace SharedUI.ViewModels
{
    /// <summary>
    /// Base of the registration screen: the phone's name and number and the licence key in four
    /// parts of four digits. When the app configuration (device management) supplies a licence
    /// key, the key is filled in, locked, and registration starts by itself.
    /// </summary>
    public abstract class SharedRegistrationViewModel<T> : AbstractRenritoViewModel<T>
        where T : ISharedCore
    {
        private const string DEBUG_TAG = "SharedRegistrationViewModel";

        private const int LICENSE_KEY_PART_LENGTH = 4;

        private readonly IApplicationConfiguration applicationConfiguration;

        private bool isRegistering;
        private string phoneName = string.Empty;
        private string phoneNumber = string.Empty;
        private string licenseKey1 = string.Empty;
        private string licenseKey2 = string.Empty;
        private string licenseKey3 = string.Empty;
        private string licenseKey4 = string.Empty;
        private bool registrationCodeEntryIsEnabled = true;

        protected SharedRegistrationViewModel(INavigationService navigation, T core, IApplicationConfiguration applicationConfiguration, string coreToken) : base(navigation, core, coreToken)
        {
            this.applicationConfiguration = applicationConfiguration;
            this.RegisterCommand = new AsyncCommand(this.Register, () => !this.IsBusy);
        }

        public AsyncCommand RegisterCommand { get; }

        public bool IsRegistering
        {
            get => this.isRegistering;
            set => this.SetProperty(ref this.isRegistering, value);
        }

        public string PhoneName
        {
            get => this.phoneName;
            set => this.SetProperty(ref this.phoneName, value);
        }

        public string PhoneNumber
        {
            get => this.phoneNumber;
            set => this.SetProperty(ref this.phoneNumber, value);
        }

        public string LicenseKey1
        {
            get => this.licenseKey1;
            set => this.SetLicenseKeyPart(ref this.licenseKey1, value);
        }

        public string LicenseKey2
        {
            get => this.licenseKey2;
            set => this.SetLicenseKeyPart(ref this.licenseKey2, value);
        }

        public string LicenseKey3
        {
            get => this.licenseKey3;
            set => this.SetLicenseKeyPart(ref this.licenseKey3, value);
        }

        public string LicenseKey4
        {
            get => this.licenseKey4;
            set => this.SetLicenseKeyPart(ref this.licenseKey4, value);
        }

        /// <summary>
        /// The licence key: the four parts joined by dashes (xxxx-xxxx-xxxx-xxxx).
        /// </summary>
        public string LicenseKey => $"{this.LicenseKey1}-{this.LicenseKey2}-{this.LicenseKey3}-{this.LicenseKey4}";

        /// <summary>
        /// False while the key comes from the app configuration, so it cannot be edited.
        /// </summary>
        public bool RegistrationCodeEntryIsEnabled
        {
            get => this.registrationCodeEntryIsEnabled;
            set => this.SetProperty(ref this.registrationCodeEntryIsEnabled, value);
        }

        /// <summary>
        /// Takes the licence key, phone name and number from the app configuration when it supplies
        /// a key, and then starts the registration, unless one is already running. Without a
        /// configured key nothing changes.
        /// </summary>
        public void HandleAutoRegistration()
        {
            string configuredLicenseKey = this.applicationConfiguration?.GetLicenseKeyConfiguration();
            if (string.IsNullOrWhiteSpace(configuredLicenseKey))
            {
                return;
            }

            string digits = new string(configuredLicenseKey.Where(char.IsLetterOrDigit).ToArray());
            this.LicenseKey1 = GetLicenseKeyPart(digits, 0);
            this.LicenseKey2 = GetLicenseKeyPart(digits, 1);
            this.LicenseKey3 = GetLicenseKeyPart(digits, 2);
            this.LicenseKey4 = GetLicenseKeyPart(digits, 3);
            this.RegistrationCodeEntryIsEnabled = false;

            string configuredDeviceName = this.applicationConfiguration.GetDeviceNameConfiguration();
            if (!string.IsNullOrWhiteSpace(configuredDeviceName))
            {
                this.PhoneName = configuredDeviceName;
            }

            string configuredPhoneNumber = this.applicationConfiguration.GetDevicePhonenumberConfiguration();
            if (!string.IsNullOrWhiteSpace(configuredPhoneNumber))
            {
                this.PhoneNumber = configuredPhoneNumber;
            }

            if (this.IsRegistering || !this.RegisterCommand.CanExecute(null))
            {
                return;
            }

            Logger.Info(DEBUG_TAG, "Licence key supplied by the app configuration, registering automatically");
            this.RegisterCommand.ExecuteAsync().ForgetOrThrow(nameof(this.HandleAutoRegistration));
        }

        /// <summary>
        /// Registers the device with the values entered.
        /// </summary>
        protected abstract Task Register();

        protected override async Task OnIsBusyChanged()
        {
            await base.OnIsBusyChanged();

            this.RegisterCommand.RaiseCanExecuteChanged();
        }

        private static string GetLicenseKeyPart(string licenseKey, int part)
        {
            int start = part * LICENSE_KEY_PART_LENGTH;
            if (start >= licenseKey.Length)
            {
                return string.Empty;
            }

            return licenseKey.Substring(start, System.Math.Min(LICENSE_KEY_PART_LENGTH, licenseKey.Length - start));
        }

        private void SetLicenseKeyPart(ref string field, string value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (this.SetProperty(ref field, value ?? string.Empty, propertyName))
            {
                this.OnPropertyChanged(nameof(this.LicenseKey));
            }
        }
    }
}
