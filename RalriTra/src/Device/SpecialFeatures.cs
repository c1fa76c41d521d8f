using System.ComponentModel;
using SharedCore.ApplicationConfiguration;
using SharedCore.Logging;
using Xamarin.Forms;

[assembly: Dependency(typeof(RalriTra.Device.SpecialFeatures))]
namespace RalriTra.Device
{
    /// <summary>
    /// The special features of the phone, turned on by hand: opening the flyout's Troubleshooting
    /// dropdown activates the special features context and closing it unactivates it. A lock
    /// unlocked while the context is activated turns the special features on
    /// (SpecialFeaturesEnabled); a second such unlock elevates them (SpecialFeaturesElevated).
    /// Kept in memory only, so a new start of the app has them off.
    /// </summary>
    public class SpecialFeatures : ISpecialFeatures, INotifyPropertyChanged
    {
        private const string DEBUG_TAG = nameof(SpecialFeatures);

        private readonly object gate = new object();
        private bool enabled;
        private bool elevated;
        private bool activated;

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

        public void OnOpeningTroubleshooting()
        {
            activated = true;
            Logger.Debug(DEBUG_TAG, "Special features context activated");
        }

        public void OnClosingTroubleshooting()
        {
            activated = false;
            Logger.Debug(DEBUG_TAG, "Special features context unactivated");
        }

        /// <summary>
        /// A successful unlock: in an activated context it turns the special features on, or
        /// elevates them when they are on already.
        /// </summary>
        public void OnUnlock()
        {
            if (!activated)
                return;
            if (SpecialFeaturesEnabled)
                SpecialFeaturesElevated = true;
            else
                SpecialFeaturesEnabled = true;
            Logger.Debug(DEBUG_TAG, $"Unlock in the activated context: enabled {SpecialFeaturesEnabled}, elevated {SpecialFeaturesElevated}");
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
