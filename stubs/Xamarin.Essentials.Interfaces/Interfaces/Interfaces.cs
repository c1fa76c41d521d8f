// Stands in for the interfaces of the package Xamarin.Essentials.Interfaces (not served here): the Essentials APIs as injectable interfaces.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials.Interfaces
{
    public interface IMainThread
    {
        bool IsMainThread { get; }

        void BeginInvokeOnMainThread(Action action);

        Task InvokeOnMainThreadAsync(Action action);

        Task<T> InvokeOnMainThreadAsync<T>(Func<T> func);

        Task InvokeOnMainThreadAsync(Func<Task> funcTask);

        Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask);
    }

    public interface IVersionTracking
    {
        bool IsFirstLaunchForCurrentBuild { get; }

        string CurrentVersion { get; }

        string CurrentBuild { get; }

        string PreviousVersion { get; }

        string PreviousBuild { get; }
    }

    public interface IBattery
    {
        double ChargeLevel { get; }

        BatteryPowerSource PowerSource { get; }
    }

    /// <summary>
    /// The real IDeviceInfo also has Manufacturer, Name, Platform and Idiom.
    /// </summary>
    public interface IDeviceInfo
    {
        string Model { get; }

        DeviceType DeviceType { get; }
    }

    /// <summary>
    /// Only the string Get and Set with a shared name; the real one also covers other value types,
    /// ContainsKey, Remove and Clear.
    /// </summary>
    public interface IPreferences
    {
        string Get(string key, string defaultValue, string sharedName);

        void Set(string key, string value, string sharedName);
    }

    public interface IFileSystem
    {
        string AppDataDirectory { get; }
    }

    public interface ILauncher
    {
        Task OpenAsync(Uri uri);
    }

    public interface ITextToSpeech
    {
        Task SpeakAsync(string text, CancellationToken cancelToken = default);
    }

    public interface ISecureStorage
    {
        Task<string> GetAsync(string key);

        Task SetAsync(string key, string value);
    }

    public interface IGeocoding
    {
        Task<IEnumerable<Location>> GetLocationsAsync(string address);
    }

    public interface IMediaPicker
    {
        Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null);
    }

    public interface IMap
    {
        Task OpenAsync(Location location, MapLaunchOptions options);
    }
}
