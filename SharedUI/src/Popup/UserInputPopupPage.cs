/*
 * Popup that asks the user for one line of text. It stacks a header and description, an icon
 * entry, and Cancel and OK buttons in a three-row grid inside a rounded, scrollable frame. OK
 * raises OnUserInputComplete with the entry text and then closes the popup; Cancel closes it
 * without raising anything. Both buttons signal WaitForPageToPop after requesting the pop, so code
 * waiting on that signal resumes once the user has chosen.
 */
using System;
using System.Threading.Tasks;
using SharedResources.AutomationIds;
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI.Controls;
using SharedUI.Controls.Buttons;
using SharedUI.Controls.InformationSegments;
using SharedUI.Helpers;
using SharedUI.Pages;
using Xamarin.Forms;
using AutomationIds = SharedResources.AutomationIds.AutomationIds;


namespace SharedUI.Popup
{
    public class UserInputPopupPage : AbstractPopupPage
    {

        /// <summary>
        /// A blank or whitespace-only customAutomationId falls back to the shared automation id for
        /// this popup.
        /// </summary>
        public UserInputPopupPage(string headerText, string descriptionText, string entryPlaceHolder,
            bool isCancelable = true, bool isPassword = false, string customAutomationId = "") 
            : base(string.IsNullOrWhiteSpace(customAutomationId) ? AutomationIds.Shared.UserInputPopupPage.Page 
                : customAutomationId)
        {
            // Tapping outside the frame does not close the popup, so only the buttons end it.
            CloseWhenBackgroundIsClicked = false;
            Animation = new UserAnimation();
            
            Grid grid = SharedControls.GetMainGrid();
            grid.HorizontalOptions = LayoutOptions.FillAndExpand;
            grid.VerticalOptions = LayoutOptions.Center;
            grid.BackgroundColor = Color.Transparent;

            // Auto-height rows, from top to bottom: the information segment, the entry, the button
            // row.
            grid.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition{Height = new GridLength(0, GridUnitType.Auto)},
                new RowDefinition{Height = new GridLength(0, GridUnitType.Auto)},
                new RowDefinition{Height = new GridLength(0, GridUnitType.Auto)}
            };

            grid.ColumnDefinitions = new ColumnDefinitionCollection()
            {
                new ColumnDefinition
                {
                    // With a single column, the star width takes the grid's full width whatever
                    // the weight.
                    Width = new GridLength(100, GridUnitType.Star)
                }
            };
            
            InformationSegmentWithHeader informationSegment = new InformationSegmentWithHeader(headerText, descriptionText, true);
            informationSegment.Header.SetAutomationId(AutomationIds.Shared.UserInputPopupPage.Header);
            informationSegment.Information.SetAutomationId(AutomationIds.Shared.UserInputPopupPage.Description);

            entry = new EntryWithIcon(SharedControls.LoadIconAsSource("\uE98D"), 
                SharedControls.LoadIconAsSource("\uE93C", SharedStyles.AppThemeColor),
                SharedStyles.AppThemeColor, true)
            {
                Placeholder = entryPlaceHolder,
                IsPassword = isPassword
            }; 
            
            entry.Entry.SetAutomationId(AutomationIds.Shared.UserInputPopupPage.Entry);


            // When isCancelable is false this button is hidden, and OK becomes the only way to
            // close the popup.
            RenritoButton cancelButton = new RenritoButton
            {
                Text = SharedResource.ButtonCancel,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = isCancelable
            };
            cancelButton.SetAutomationId(AutomationIds.Shared.UserInputPopupPage.CancelButton);
            cancelButton.Clicked += CancelButton_Clicked;
            
            RenritoButton okButton = new RenritoButton
            {
                Text = SharedResource.ButtonOk,
                BackgroundColor = SharedStyles.PayDayGreen,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            okButton.SetAutomationId(AutomationIds.Shared.UserInputPopupPage.OkayButton);
            okButton.Clicked += OkayButton_Clicked;
            
            StackLayout buttonLayout = new StackLayout
            {
                Spacing = 16,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(16,0,16,16),
                Orientation = StackOrientation.Horizontal
            };
            buttonLayout.Children.Add(cancelButton);
            buttonLayout.Children.Add(okButton);
            
            grid.Children.Add(informationSegment, 0, 0);
            grid.Children.Add(entry, 0, 1);
            grid.Children.Add(buttonLayout, 0, 2);

            // The ScrollView lets the content scroll when it is taller than the space left under
            // the frame's 64-unit top margin.
            Content = new RoundFrame
            {
                BackgroundColor = SharedStyles.BackgroundGrayColor,
                BorderColor = SharedStyles.BackgroundColor,
                Margin = new Thickness(48, 64, 48, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Content = new ScrollView
                {
                    VerticalScrollBarVisibility = ScrollBarVisibility.Always,
                    Content = grid
                }
            };
        }

        /// <summary>
        /// Raised only from the OK button, before the popup is popped. Cancel never raises it, so a
        /// subscriber gets no call when the user cancels.
        /// </summary>
        public event EventHandler<string> OnUserInputComplete;

        /// <summary>
        /// Assigned in the constructor; OK reads its Text when the event is raised.
        /// </summary>
        private readonly EntryWithIcon entry;
        
        private void CancelButton_Clicked(object sender, EventArgs e)
        {
            // The pop is not awaited, so WaitForPageToPop is set right after the pop is requested
            // rather than after it finishes.
            SharedAppUI.Current.NavigationService.PopPopupAsync(true);
            WaitForPageToPop.Set();
        }

        private void OkayButton_Clicked(object sender, EventArgs e)
        {
            // The event is raised before the pop is requested, so handlers run while the popup is
            // still open.
            OnUserInputComplete?.Invoke(this, entry.Text);
            SharedAppUI.Current.NavigationService.PopPopupAsync(true);
            WaitForPageToPop.Set();
        }

        /// <summary>
        /// Adds nothing to the base appearing animation end.
        /// </summary>
        protected override async Task OnAppearingAnimationEndAsync()
        {
            await base.OnAppearingAnimationEndAsync();
        }

        /// <summary>
        /// Nothing to load, so it returns an already completed task.
        /// </summary>
        public override Task InitializePage()
        {
            return Task.CompletedTask;
        }

        public override void CleanUpPage()
        {
            
        }
    }
}
