using System.ComponentModel;
using SharedCore.ApplicationConfiguration;
using SharedCore.Logging;
using Xamarin.Forms;

[assembly: Dependency(typeof(RalriTra.Device.SpecialFeatures))]
namespace RalriTra.Device
{
    /// <summary>
    /// The special features of the phone, turned on by hand from the flyout: opening the
    /// Troubleshooting dropdown five times turns them on (SpecialFeaturesEnabled), ten times
    /// elevates them (SpecialFeaturesElevated). A lock unlocked in ordinary work ends them and
    /// starts the count again. Kept in memory only, so a new start of the app has them off.
    /// </summary>
    public class SpecialFeatures : ISpecialFeatures, INotifyPropertyChanged
    {
        private const string DEBUG_TAG = nameof(SpecialFeatures);
        private const int OPENINGS_TO_ENABLE = 5;
        private const int OPENINGS_TO_ELEVATE = 10;

        private readonly object gate = new object();
        private bool enabled;
        private bool elevated;
        private int openings;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool SpecialFeaturesEnabled
        {
            get => enabled;
            set => Set(ref enabled, value, nameof(SpecialFeaturesEnabled));
        }

        public bool SpecialFeaturesElevated
        {
            get => elevated;
            set => Set(ref elevated, value, nameof(SpecialFeaturesElevated));
        }

        /// <summary>
        /// Troubleshooting opened: the context is activated and the opening counted.
        /// </summary>
        public void OnOpeningTroubleshooting()
        {
            int count;
            lock (gate)
                count = ++openings;
            Logger.Debug(DEBUG_TAG, $"Troubleshooting opened ({count})");
            if (count >= OPENINGS_TO_ENABLE)
                SpecialFeaturesEnabled = true;
            if (count >= OPENINGS_TO_ELEVATE)
                SpecialFeaturesElevated = true;
        }

        /// <summary>
        /// Troubleshooting closed: the context is unactivated; the count and the flags stay.
        /// </summary>
        public void OnClosingTroubleshooting()
        {
            Logger.Debug(DEBUG_TAG, "Troubleshooting closed");
        }

        /// <summary>
        /// A successful unlock: the phone is in ordinary use, so the special features end.
        /// </summary>
        public void OnUnlock()
        {
            lock (gate)
                openings = 0;
            SpecialFeaturesEnabled = false;
            SpecialFeaturesElevated = false;
            Logger.Debug(DEBUG_TAG, "Unlock noted, special features off");
        }

        private void Set(ref bool field, bool value, string name)
        {
            lock (gate)
            {
                if (field == value)
                    return;
                field = value;
            }
            // Bindings of the flyout and pages follow these flags; the unlock comes on a Bluetooth thread.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name)));
        }
    }
}
