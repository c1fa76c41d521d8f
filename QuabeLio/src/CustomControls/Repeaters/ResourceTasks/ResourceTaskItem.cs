/*
 * Wraps one ResourceTask as a selectable row for a repeater list. It tracks a selection flag and
 * raises PropertyChanged for it, and it builds a test automation id from the task name that takes
 * a different format once selected. Instances can only be made through the static factory because
 * the constructor is private.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using SharedResources.AutomationIds;

namespace QuabeLio.CustomControls.Repeaters.ResourceTasks
{
    internal class ResourceTaskItem : INotifyPropertyChanged
    {
        private bool isSelected;

        private ResourceTaskItem(ResourceTask resourceTask) 
        {
            Item = resourceTask;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        internal static ResourceTaskItem CreateResourceTaskItem(ResourceTask resourceTask)
        {
            return new ResourceTaskItem(resourceTask);
        }


        public string TestAutomationId
        {
            get
            {
                // Checks the backing field, so the id follows the most recent IsSelected
                // assignment.
                if (isSelected)
                    return string.Format(AutomationIds.HomeCare.CommonHomeCare.ResourceTaskItem.SelectedResourceTaskItem, Name);

                return string.Format(AutomationIds.HomeCare.CommonHomeCare.ResourceTaskItem.Item, Name);
            }
        }

        public ResourceTask Item { get; }
        public bool IsSelected 
        {
            get => isSelected;
            // Raises the event on every assignment, even an unchanged value, and names only
            // IsSelected.
            set 
            {
                isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }
        public string Name => Item.Name; 
    }
}
