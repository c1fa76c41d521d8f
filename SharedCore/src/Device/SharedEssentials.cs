using Xamarin.Essentials.Implementation;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;

namespace SharedCore.Device
{
    /// <summary>
    /// The device services of Xamarin.Essentials behind their interfaces, one instance each.
    /// </summary>
    public static class SharedEssentials
    {
        public static IMainThread GetMainThread { get; } = new MainThreadImplementation();
        public static IVersionTracking GetVersionTracking { get; } = new VersionTrackingImplementation();
        public static IBattery GetBattery { get; } = new BatteryImplementation();
        public static IDeviceInfo GetDeviceInfo { get; } = new DeviceInfoImplementation();
        public static IPreferences GetPreferences { get; } = new PreferencesImplementation();
        public static IFileSystem GetFileSystem { get; } = new FileSystemImplementation();
        public static ILauncher GetLauncher { get; } = new LauncherImplementation();
        public static ITextToSpeech GetTextToSpeech { get; } = new TextToSpeechImplementation();
        public static ISecureStorage GetSecureStorage { get; } = new SecureStorageImplementation();
        public static IGeocoding GetGeocoding { get; } = new GeocodingImplementation();
        public static IMediaPicker GetMediaPicker { get; } = new MediaPickerImplementation();
        public static IMap GetMap { get; } = new MapImplementation();

        /// <summary>
        /// Registers these instances with the Forms DependencyService, so code that resolves an
        /// Essentials interface gets the same instance.
        /// </summary>
        public static void RegisterEssentials()
        {
            DependencyService.RegisterSingleton<IMainThread>(GetMainThread);
            DependencyService.RegisterSingleton<IVersionTracking>(GetVersionTracking);
            DependencyService.RegisterSingleton<IBattery>(GetBattery);
            DependencyService.RegisterSingleton<IDeviceInfo>(GetDeviceInfo);
            DependencyService.RegisterSingleton<IPreferences>(GetPreferences);
            DependencyService.RegisterSingleton<IFileSystem>(GetFileSystem);
            DependencyService.RegisterSingleton<ILauncher>(GetLauncher);
            DependencyService.RegisterSingleton<ITextToSpeech>(GetTextToSpeech);
            DependencyService.RegisterSingleton<ISecureStorage>(GetSecureStorage);
            DependencyService.RegisterSingleton<IGeocoding>(GetGeocoding);
            DependencyService.RegisterSingleton<IMediaPicker>(GetMediaPicker);
            DependencyService.RegisterSingleton<IMap>(GetMap);
        }
    }
}
