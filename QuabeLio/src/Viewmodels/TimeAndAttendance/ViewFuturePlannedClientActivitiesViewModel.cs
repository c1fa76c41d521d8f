/*
 * Loads a client's planned activities from the core API and groups them by calendar day into
 * nested lists of display items for a repeater. The command flips one shared expanded/collapsed
 * flag, copies it into every item and switches the button between two fixed colour and label
 * styles. Init has to have filled the list before the command has any items to update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.TimeAndAttendance;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;
using DalviDex.AssistedLiving.TimeAndAttendance.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using TellaRen;
using SharedUI.Navigation;
using SharedCore.Helpers;
using SharedResources.Styles;
using SharedResources.Resources;
using Xamarin.Forms;

namespace QuabeLio.Viewmodels.TimeAndAttendance
{
    internal class ViewFuturePlannedClientActivitiesViewModel : HomeCareViewModel
    {
        private const string DEBUG_TAG = "ViewFuturePlannedClientActivitiesViewModel";
        public string ClientId { get; set; }

        /// <summary>
        /// The outer list has one group per distinct start date, in the order each date first
        /// appears in the response. Each inner list holds that date's items in response order.
        /// Activities without a start time form one group of their own.
        /// </summary>
        public List<List<CustomControls.Repeaters.PlannedActivities.PlannedActivityItem>> PlannedClientActivitiesList { get; }

        public bool ShowDetails { get; private set; }

        // Command
        public Command ShowDetailsCommand { get; }

        private Color backgroundColor;
        public Color BackgroundColor
        {
            get => backgroundColor; 
            set => SetProperty(ref backgroundColor, value);
        }

        private Color textColor;
        public Color TextColor
        {
            get => textColor;
            set => SetProperty(ref textColor, value);
        }

        private string text;
        public string Text
        {
            get => text;
            set => SetProperty(ref text, value);
        }



        /// <summary>
        /// Backing fields are assigned directly rather than through the properties, so construction
        /// raises no change notifications. The initial colours and text match the collapsed branch
        /// of ShowClientActivityDetails.
        /// </summary>
        public ViewFuturePlannedClientActivitiesViewModel(string clientId, 
                                                      INavigationService navigation, 
                                                      RenritoPhoneCoreApi core, 
                                                      string coreToken) : base(navigation, core, coreToken)
        {
            PlannedClientActivitiesList = new List<List<CustomControls.Repeaters.PlannedActivities.PlannedActivityItem>>();
            backgroundColor = SharedStyles.BlueMonday;
            textColor = SharedStyles.PrimaryTextColorLight;
            text = SharedResource.TextShowAllServices;
            ClientId = clientId;          
            Title = SharedResource.TextPlannedClientActivities;

            ShowDetailsCommand = new Command(
                execute: () =>
                {
                    ShowClientActivityDetails();
                },
                canExecute: () =>
                {
                    // The command is unavailable while the view model reports IsBusy.
                    return !IsBusy;
                });
        }

        public override async Task Init()
        {
            await base.Init();
         
            var request = new GetPlannedClientActivitiesForClientRequest
            {
                Token = coreToken,
                ClientId = ClientId
            };
            var response = await core.ProcessRequest<GetPlannedClientActivitiesForClientRequest, GetPlannedActivityResponse>(request);

            if (response.PlannedActivities.Count > 0)
            {
                // Loop dates for planned client actitivies
                var dates = response.PlannedActivities.Select(activity => activity.StartTime).DistinctBy(startTime => startTime == null ? null : (DateTime?)startTime.Value.Date);
                foreach (var startTime in dates)
                {
                    List<CustomControls.Repeaters.PlannedActivities.PlannedActivityItem> list = new List<CustomControls.Repeaters.PlannedActivities.PlannedActivityItem>();
                    // loop planned clientActivies which have same start date
                    foreach (var activity in response.PlannedActivities.Where(activity =>
                    {
                        // Only the date part is compared, so any time on the same day matches the
                        // group key.
                        var activityTime = activity.StartTime == null ? null : (DateTime?)activity.StartTime.Value.Date;
                        var startTimeToCheck = startTime == null ? null : (DateTime?)startTime.Value.Date;
                        // A null start time never matches a dated key, and a dated one never
                        // matches the null key.
                        if ((activityTime == null) != (startTimeToCheck == null))
                            return false;
                        // Reaching here means both values are null or both have a value, so a null
                        // here matches the null group.
                        return activityTime == null || activityTime.Value == startTimeToCheck.Value;
                    }))
                    {
                        // Each item is awaited before the next one is created, so the items keep
                        // the response order.
                        list.Add(await CustomControls.Repeaters.PlannedActivities.PlannedActivityItem.CreateFromPlannedClientActivity(activity));
                    }
                    // The group is never empty, because its date key was taken from at least one
                    // activity.
                    PlannedClientActivitiesList.Add(list);
                }
            }
        }

        void ShowClientActivityDetails()
        {
            // All items share this single flag, so one tap expands or collapses every activity at
            // once.
            ShowDetails = !ShowDetails;

            foreach (var activityList in PlannedClientActivitiesList)
            {
                foreach (var activity in activityList)
                {
                    activity.ShowDetails = ShowDetails;
                }
            }

            // The expanded style has a transparent background, blue text and the hide label. The
            // collapsed style restores the constructor's defaults.
            if (ShowDetails)
            {
                BackgroundColor = Color.Transparent;
                TextColor = SharedStyles.BlueMonday;
                Text = SharedResource.TextHideAllServices;
            }
            else
            {
                BackgroundColor = SharedStyles.BlueMonday;
                TextColor = SharedStyles.PrimaryTextColorLight;
                Text = SharedResource.TextShowAllServices;
            }
        }
    }
}
