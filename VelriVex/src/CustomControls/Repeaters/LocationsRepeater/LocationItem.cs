using System.ComponentModel;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey;
using DalviDex.AssistedLiving.DigitalKey.Model;

namespace VelriVex.CustomControls.Repeaters.LocationsRepeater
{
    /// <summary>
    /// Row model for one location in a single-choice list (LocationSelectorLayout): the name and
    /// whether the row is the chosen one.
    /// </summary>
    public class LocationItem : INotifyPropertyChanged
    {
        private bool isSelected;

        /// <summary>
        /// Private so items are only built through CreateLocationItem.
        /// </summary>
        private LocationItem(Location location)
        {
            Item = location;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Built synchronously; the Task return fits callers that await item creation, like the
        /// other list items.
        /// </summary>
        public static Task<LocationItem> CreateLocationItem(DigitalKeyManager digitalKeyManager, Location location)
        {
            return Task.FromResult(new LocationItem(location));
        }

        public Location Item { get; }

        public string Name => Item.Fullname;

        /// <summary>
        /// Raises PropertyChanged so the radio icon of the row follows the selection.
        /// </summary>
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
                }
            }
        }

        public string TestAutomationId => Name;
    }
}
