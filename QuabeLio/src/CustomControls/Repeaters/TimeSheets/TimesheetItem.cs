/*
 * Wraps a Timesheet for display in a list, exposing its status, unapproved-activity flag, month
 * abbreviation and client name. Callers build instances through the async factory, which looks up
 * the client and falls back to an unknown-client text. Assigning Item raises change events so
 * bound views refresh.
 */
using System.Threading.Tasks;
using SharedCore;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.PersonalAssistance;
using DalviDex.AssistedLiving.PersonalAssistance.Model;

namespace QuabeLio.CustomControls.Repeaters.TimeSheets;
using System;
using System.ComponentModel;
using System.Globalization;

internal class TimesheetItem : INotifyPropertyChanged
{
    private Timesheet item;
    public event PropertyChangedEventHandler PropertyChanged;
    public string ClientFullName { get; private set; } = string.Empty;

    /// <summary>
    /// No handler can be subscribed yet, so setting Item here raises no events.
    /// </summary>
    private TimesheetItem(Timesheet timesheet)
    {
        this.item = timesheet;

        this.Item = item;
    }

    public static async Task<TimesheetItem> CreateTimesheetItem(Timesheet timesheet, IPersonalAssistanceSupportedCore core)
    {
        var timesheetItem = new TimesheetItem(timesheet);
        // A result that is not a Client, including null, selects the fallback text.
        if (await timesheet.GetClient(core.AssistedLivingManager.Model, core.AssistedLivingManager.Authorization, core.Settings, false) is Client client)
        {
            timesheetItem.ClientFullName = client.Fullname;
        }
        else
        {
            timesheetItem.ClientFullName = SharedResources.Resources.SharedResource.TextUnknownClient;
        }
        return timesheetItem;
    }

    public string TestAutomationId => string.Format(SharedResources.AutomationIds.AutomationIds.HomeCare.CommonHomeCare.TimesheetItem.Item, Status, this.item.ObjectId);

    /// <summary>
    /// In an English culture, month 3 gives "MAR"; a month outside 1 to 12 makes the DateTime
    /// constructor throw.
    /// </summary>
    public string Month => new DateTime(item.Year, item.Month, 1).ToString("MMM", CultureInfo.CurrentCulture).ToUpper();
    public TimesheetStatus Status => item.Status;
    public bool ContainsUnapprovedClientActivities => item.UnapprovedClientActivities;

    public Timesheet Item
    {
        get { return item; }
        set 
        { 
            item = value;
            // With no subscriber, the events are skipped.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new(nameof(Status)));
                PropertyChanged(this, new(nameof(ContainsUnapprovedClientActivities)));
                PropertyChanged(this, new(nameof(ClientFullName)));
                PropertyChanged(this, new(nameof(Month)));
            }

        }
    }
}
