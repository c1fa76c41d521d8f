/*
 * Wraps one specified time as a bindable list item: either a category with no recorded duration,
 * or a performed time that carries hours and minutes. The factories pick the toggle state from
 * which of the two kinds is passed. The Item setter derives TimeEnabled and raises change
 * notifications. The other properties read name, sort order, duration, category id and automation
 * ids from the wrapped object.
 */
using System.ComponentModel;

using SharedCore.Model;

using SharedResources.AutomationIds;

using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace QuabeLio.CustomControls.Repeaters.SpecifiedTimes
{
	internal class SpecifiedTimesItem : INotifyPropertyChanged
	{
		#region Constructor

		private SpecifiedTimesItem(SpecifiedTime specifiedTime)
		{
			Item = specifiedTime;
		}

		#endregion Constructor

		#region Factory

		/// <summary>
		/// A category starts untoggled; the performed-time overload below starts toggled.
		/// </summary>
		internal static SpecifiedTimesItem CreateSpecifiedTimesItem(SpecifiedTimeCategory specifiedTimeCategory, bool allowEdit = true)
		{
			return new SpecifiedTimesItem(specifiedTimeCategory) { IsToggled = false, AllowEdit = allowEdit };
		}

		internal static SpecifiedTimesItem CreateSpecifiedTimesItem(PerformedSpecifiedTime performedSpecifiedTime, bool allowEdit = true)
		{
			return new SpecifiedTimesItem(performedSpecifiedTime) { IsToggled = true, AllowEdit = allowEdit };
		}

		#endregion Factory

		#region Properties

		private SpecifiedTime item;
		internal SpecifiedTime Item
		{
			get { return item; }
			set
			{
				item = value;

				// Only a performed time has a duration, so the time fields are enabled just for
				// that kind.
				if (item is PerformedSpecifiedTime)
				{
					TimeEnabled = true;
				}
				else
				{
					TimeEnabled = false;
				}

				// Nobody is subscribed while the constructor runs, so the first assignment
				// notifies nothing. Later replacements announce these four names because the
				// auto-properties raise no events of their own.
				if (PropertyChanged != null)
				{
					PropertyChanged(this, new PropertyChangedEventArgs("IsToggled"));
					PropertyChanged(this, new PropertyChangedEventArgs("TimeEnabled"));
					PropertyChanged(this, new PropertyChangedEventArgs("Hours"));
					PropertyChanged(this, new PropertyChangedEventArgs("Minutes"));
				}
			}
		}

		public string Name => Item.Name;

		public string TestAutomationId
		{
			get
			{
				// Toggled state is checked before kind, so a toggled performed time gets
				// ToggledPerformedTimesItem, with the item's ObjectId filled into the format.
				if (IsToggled && item is PerformedSpecifiedTime)
				{
					return string.Format(AutomationIds.HomeCare.CommonHomeCare.SpecifiedTimesItem.ToggledPerformedTimesItem, item.ObjectId);
				}
				else if (IsToggled)
				{
					return string.Format(AutomationIds.HomeCare.CommonHomeCare.SpecifiedTimesItem.ToggledTimesItem, item.ObjectId);
				}
				else if (item is PerformedSpecifiedTime)
				{
					return string.Format(AutomationIds.HomeCare.CommonHomeCare.SpecifiedTimesItem.PerformedTimesItem, item.ObjectId);
				}
				else
				{
					return string.Format(AutomationIds.HomeCare.CommonHomeCare.SpecifiedTimesItem.Item, item.ObjectId);
				}
			}
		}

		public string HoursPickerTestAutomationId => string.Format(AutomationIds.HomeCare.CommonHomeCare.SpecifiedTimesItem.TimesHoursPicker, item.ObjectId);

		public string MinutesPickerTestAutomationId => string.Format(AutomationIds.HomeCare.CommonHomeCare.SpecifiedTimesItem.TimesMinutesPicker, item.ObjectId);

		public bool AllowEdit { get; set; }
		public bool TimeEnabled { get; set; }
		public bool TimeVisible { get; set; }
		public bool ToggleVisible { get; set; } = true;
		public bool IsToggled { get; set; }

		public int SortOrder => Item.SortOrder;

		/// <summary>
		/// A category has no duration, so Hours and Minutes read 0 for it.
		/// </summary>
		public int Hours => (Item is PerformedSpecifiedTime performedSpecifiedTime) ? performedSpecifiedTime.DurationHours : 0;
		public int Minutes => (Item is PerformedSpecifiedTime performedSpecifiedTime) ? performedSpecifiedTime.DurationMinutes : 0;

		/// <summary>
		/// A performed time gives the id of its category, a category gives its own ObjectId, and
		/// any other kind gives "0".
		/// </summary>
		public string SpecifiedTimeCategoryId =>
			(Item is PerformedSpecifiedTime performedSpecifiedTime) ? performedSpecifiedTime.SpecifiedTimeCategoryId :
			(Item is SpecifiedTimeCategory specifiedTimeCategory) ? specifiedTimeCategory.ObjectId : "0";

		#endregion Properties

		#region Members

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion Members
	}
}
