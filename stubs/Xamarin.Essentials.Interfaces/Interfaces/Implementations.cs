// Stands in for the implementations of the package Xamarin.Essentials.Interfaces (not served here): each passes on to the static Essentials API.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;

namespace Xamarin.Essentials.Implementation
{
    public class MainThreadImplementation : IMainThread
    {
        public bool IsMainThread => MainThread.IsMainThread;

        public void BeginInvokeOnMainThread(Action action) => MainThread.BeginInvokeOnMainThread(action);

        public Task InvokeOnMainThreadAsync(Action action) => MainThread.InvokeOnMainThreadAsync(action);

        public Task<T> InvokeOnMainThreadAsync<T>(Func<T> func) => MainThread.InvokeOnMainThreadAsync(func);

        public Task InvokeOnMainThreadAsync(Func<Task> funcTask) => MainThread.InvokeOnMainThreadAsync(funcTask);

        public Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask) => MainThread.InvokeOnMainThreadAsync(funcTask);
    }

    public class VersionTrackingImplementation : IVersionTracking
    {
        public bool IsFirstLaunchForCurrentBuild => VersionTracking.IsFirstLaunchForCurrentBuild;

        public string CurrentVersion => VersionTracking.CurrentVersion;

        public string CurrentBuild => VersionTracking.CurrentBuild;

        public string PreviousVersion => VersionTracking.PreviousVersion;

        public string PreviousBuild => VersionTracking.PreviousBuild;
    }

    public class BatteryImplementation : IBattery
    {
        public double ChargeLevel => Battery.ChargeLevel;

        public BatteryPowerSource PowerSource => Battery.PowerSource;
    }

    public class DeviceInfoImplementation : IDeviceInfo
    {
        public string Model => DeviceInfo.Model;

        public DeviceType DeviceType => DeviceInfo.DeviceType;
    }

    public class PreferencesImplementation : IPreferences
    {
        public string Get(string key, string defaultValue, string sharedName) => Preferences.Get(key, defaultValue, sharedName);

        public void Set(string key, string value, string sharedName) => Preferences.Set(key, value, sharedName);
    }

    public class FileSystemImplementation : IFileSystem
    {
        public string AppDataDirectory => FileSystem.AppDataDirectory;
    }

    public class LauncherImplementation : ILauncher
    {
        public Task OpenAsync(Uri uri) => Launcher.OpenAsync(uri);
    }

    public class TextToSpeechImplementation : ITextToSpeech
    {
        public Task SpeakAsync(string text, CancellationToken cancelToken = default) => TextToSpeech.SpeakAsync(text, cancelToken);
    }

    public class SecureStorageImplementation : ISecureStorage
    {
        public Task<string> GetAsync(string key) => SecureStorage.GetAsync(key);

        public Task SetAsync(string key, string value) => SecureStorage.SetAsync(key, value);
    }

    public class GeocodingImplementation : IGeocoding
    {
        public Task<IEnumerable<Location>> GetLocationsAsync(string address) => Geocoding.GetLocationsAsync(address);
    }

    public class MediaPickerImplementation : IMediaPicker
    {
        public Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => MediaPicker.PickPhotoAsync(options);
    }

    public class MapImplementation : IMap
    {
        public Task OpenAsync(Location location, MapLaunchOptions options) => Map.OpenAsync(location, options);
    }
}
