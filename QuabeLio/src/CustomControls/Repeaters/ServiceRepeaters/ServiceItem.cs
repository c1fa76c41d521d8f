/*
 * Adapts a Service or ProvidedService into a bindable row holding a toggle, quantity, time and
 * status values. Two factories set the starting state. A plain Service starts untoggled with
 * everything disabled, while a ProvidedService starts toggled and has its values copied in. The
 * Item setter later resyncs that state from a replacement service and then announces the changed
 * properties in one batch, because the auto-properties raise nothing themselves. Automation ids
 * are built from Item.ObjectId.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using SharedResources.AutomationIds;

namespace QuabeLio.CustomControls.Repeaters.ServiceRepeaters
{
    public class ServiceItem : INotifyPropertyChanged
    {
        private Service item;

        /// <summary>
        /// -1 stands for "no value", and these stay -1 unless a ProvidedService supplies them.
        /// </summary>
        public int ServiceStatusIndex { get; private set; } = -1;
        public int Quantity { get; private set; } = -1;
        public int Hours { get; private set; } = -1;
        public int Minutes { get; private set; } = -1;
        public string ServiceId { get; private set; } = string.Empty;

        #region Constructor
        private ServiceItem(Service service)
        {
            item = service;
        }

        /// <summary>
        /// Starts an untoggled but editable row. Quantity, time and status stay at -1 and disabled,
        /// and the caller decides whether the toggle is shown.
        /// </summary>
        internal static ServiceItem CreateServiceViewItem(Service service, bool toggleVisible = true) 
        {
            return new ServiceItem(service) 
            {
                ServiceId = service.ObjectId,
                IsToggled = false,
                ToggleVisible = toggleVisible,
                AllowEdit = true
            };
        }

        /// <summary>
        /// Takes ServiceId from providedService.ServiceId, not ObjectId. The Type chooses which
        /// editor is enabled: Quantifiable turns on quantity, IncludeEstimatedTime turns on time,
        /// and any other type leaves both off.
        /// </summary>
        internal static ServiceItem CreateServiceViewItem(ProvidedService providedService, bool allowEdit = true)
        {
            var serviceItem = new ServiceItem(providedService)
            {
                ServiceId = providedService.ServiceId,
                IsToggled = true,
                ToggleVisible = true,
                AllowEdit = allowEdit
            };

            if (providedService.Type == ServiceType.Quantifiable)
            {
                serviceItem.QuantityEnabled = true;
            }
            else if (providedService.Type == ServiceType.IncludeEstimatedTime)
            {
                serviceItem.TimeEnabled = true;
            }
            // Casts the status enum to an index, presumably for a picker, so its order follows the
            // enum values.
            serviceItem.ServiceStatusIndex = (int)providedService.Status;

            // When Quantity is null, the Quantity property keeps -1.
            if (providedService.Quantity != null)
            {
                if (providedService.Quantity != null)
                {
                    serviceItem.Quantity = providedService.Quantity.Value;
                }
            }
            if (providedService.EstimatedTime != null)
            {
                if (providedService.EstimatedTime != null)
                {
                    // Splits EstimatedTime by 60, so 135 gives Hours 2 and Minutes 15. The ??
                    // default would yield 0 only for null, which the check above already excludes.
                    serviceItem.Hours = providedService.EstimatedTime / 60 ?? default;
                    serviceItem.Minutes = providedService.EstimatedTime % 60 ?? default;
                }
            }

            return serviceItem;
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// When assigned after construction, the setter resyncs the toggle, enable flags and values
        /// from the new service. AllowEdit and ToggleVisible are never touched here.
        /// </summary>
        internal Service Item
        {
            get => item;
            set
            {
                item = value;
                if (item is ProvidedService providedService)
                {
                    this.IsToggled = true;
                    this.ServiceStatusIndex = (int)providedService.Status;

                    // A value is copied only when the type matches and the value is present.
                    // Enable flags are only ever set true in this branch, so earlier values stay
                    // when neither case applies.
                    if (providedService.Type == ServiceType.Quantifiable && providedService.Quantity != null)
                    {
                        QuantityEnabled = true;
                        Quantity= providedService.Quantity.Value;
                    }
                    else if (providedService.Type == ServiceType.IncludeEstimatedTime && providedService.EstimatedTime != null)
                    {
                        TimeEnabled = true;
                        Hours = providedService.EstimatedTime / 60 ?? default;
                        Minutes = providedService.EstimatedTime % 60 ?? default;
                    }
                }
                else
                {
                    // Resets to the untoggled state. Quantity is not reset, so it keeps whatever
                    // it held before.
                    this.IsToggled = false;
                    this.QuantityEnabled = false;
                    this.TimeEnabled = false;
                    this.Hours = -1;
                    this.Minutes = -1;
                    this.ServiceStatusIndex = -1;
                }

                // Raised only after all assignments, so any handler that reads the item sees a
                // consistent state.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsToggled"));
                    PropertyChanged(this, new PropertyChangedEventArgs("QuantityEnabled"));
                    PropertyChanged(this, new PropertyChangedEventArgs("Quantity"));
                    PropertyChanged(this, new PropertyChangedEventArgs("TimeEnabled"));
                    PropertyChanged(this, new PropertyChangedEventArgs("Hours"));
                    PropertyChanged(this, new PropertyChangedEventArgs("AllowEdit"));
                    PropertyChanged(this, new PropertyChangedEventArgs("Minutes"));
                    PropertyChanged(this, new PropertyChangedEventArgs("ServiceStatusIndex"));
                }
            }
        }

        public string Name => Item.Name;
        public string TestAutomationId 
        {
            get
            {
                // The order matters: toggled ProvidedService comes first, then any toggled item,
                // then an untoggled ProvidedService, and finally the plain Item format.
                if (IsToggled && item is ProvidedService)
                    return string.Format(AutomationIds.HomeCare.CommonHomeCare.ServiceItem.ToggledProvidedServiceItem,Item.ObjectId);
                else if (IsToggled)
                    return string.Format(AutomationIds.HomeCare.CommonHomeCare.ServiceItem.ToggledServiceItem, Item.ObjectId);
                else if(item is ProvidedService)
                    return string.Format(AutomationIds.HomeCare.CommonHomeCare.ServiceItem.ProvidedServiceItem, Item.ObjectId);

                return string.Format(AutomationIds.HomeCare.CommonHomeCare.ServiceItem.Item, Item.ObjectId);
            }
        } 
        public string QuantityPickerTestAutomationId => string.Format(AutomationIds.HomeCare.CommonHomeCare.ServiceItem.ServiceQuantityPicker, Item.ObjectId);
        public string HoursPickerTestAutomationId => string.Format(AutomationIds.HomeCare.CommonHomeCare.ServiceItem.ServiceHoursPicker, Item.ObjectId);
        public string MinutesPickerTestAutomationId => string.Format(AutomationIds.HomeCare.CommonHomeCare.ServiceItem.ServiceMinutesPicker, Item.ObjectId);
        public string ServiceStatusPickerTestAutomationId => string.Format(AutomationIds.HomeCare.CommonHomeCare.ServiceItem.ServiceStatusPicker, Item.ObjectId);
        /// <summary>
        /// These are plain auto-properties, so assigning them directly raises no PropertyChanged.
        /// </summary>
        public bool AllowEdit { get; set; }
        public bool QuantityEnabled { get; set; }
        public bool TimeEnabled { get; set; }
        public bool ToggleVisible { get; set; }
        public bool IsToggled { get; set; }
    }
}
