/*
 * Builds the screen for a finished client activity and reports to the application core that the
 * client's information was shown. The constructor builds every section through the private
 * Get*Layout helpers, adds them to TopLayout and only then sets BindingContext to the view model,
 * so the string-named bindings resolve against it. Some values are read straight from the view
 * model while the page is built (validation message, client name for an automation ID, service
 * collections, commands, the social security flag), so they are fixed from then on. InitializePage
 * sends a ClientInformationDisplayedRequest naming this page and the client.
 */
using System;
using System.Threading.Tasks;
using SharedCore;
using SharedCore.Logging;
using SharedResources.AutomationIds;
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI;
using SharedUI.Controls;
using SharedUI.Controls.Buttons;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Pages;
using Xamarin.Forms;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Response;
using TellaRen;
using VelriVex;
using QuabeLio.CustomControls.Layouts;
using QuabeLio.CustomControls.Repeaters.ServiceRepeaters;
using QuabeLio.Viewmodels.TimeAndAttendance;

namespace QuabeLio.Pages.TimeAndAttendance
{
    /// <summary>
    /// Page for one ended client activity. The view model passed in is kept both as BindingContext
    /// and as a field, so the helper methods can read its collections and commands directly.
    /// </summary>
    internal class DoneClientActivityPage : AbstractRenritoPage
    {
        /// <summary>
        /// Sent as the Page value of the request in InitializePage; nameof gives the class name,
        /// "DoneClientActivityPage".
        /// </summary>
        private const string PATH = nameof(DoneClientActivityPage);
        /// <summary>
        /// Log tag, the same class-name string as PATH.
        /// </summary>
        private const string DEBUG_TAG = nameof(DoneClientActivityPage);

        /// <summary>
        /// Read by the helper methods for values taken once at build time (commands, service
        /// collections, client details).
        /// </summary>
        private readonly DoneClientActivityViewModel viewModel;

        /// <summary>
        /// The two boolean arguments go to the base page unchanged. Every helper called here reads
        /// the viewModel field, so the field must be assigned before any of them runs.
        /// </summary>
        public DoneClientActivityPage(INavigationService navigation, DoneClientActivityViewModel viewModel) : base(navigation, viewModel, true, true)
        {
            this.viewModel = viewModel;
            TopLayout.BackgroundColor = SharedStyles.NavigationBarBackgroundColor;

            PageTitle           = viewModel.Title;

            // Gives UI tests a fixed handle on the page itself.
            this.SetAutomationId(AutomationIds.HomeCare.TimeAndAttendance.DoneClientActivityPage.Page);

            // Holds the activity sections stacked top to bottom, in the order they are added
            // further down.
            StackLayout stackLayoutCenter = SharedControls.GetStackLayout();
            stackLayoutCenter.BackgroundColor = SharedStyles.BackgroundGrayColor;
            stackLayoutCenter.Spacing         = 1;
            stackLayoutCenter.VerticalOptions = LayoutOptions.FillAndExpand;

            var clientLayout = GetClientLayout();

            // The message text is read once here and split into labels. Only the visibility is
            // bound, so a later change to the message text is not shown.
            RoundFrame validationFailureLayout = GetValidationFailureLayout(viewModel.ClientActivity.ValidationFailureMessage);
            validationFailureLayout.SetBinding(IsVisibleProperty,
                                               "ShowValidationFailureMessage");

            // Starts with empty header and description; the bindings below fill both from the view
            // model once BindingContext is set.
            PlannedActivityDescriptionLayout plannedActivityDescriptionLayout = new PlannedActivityDescriptionLayout("", "");
            plannedActivityDescriptionLayout.SetBinding(IsVisibleProperty,
                                                        "IsPrePlanned");
            plannedActivityDescriptionLayout.Header.SetBinding(Label.TextProperty,
                                                               "PlannedClientActivityName");
            plannedActivityDescriptionLayout.Description.SetBinding(Label.TextProperty,
                                                                    "PlannedClientActivityDescription");
            // The description label can be hidden on its own while the header stays, through
            // ShowPlannedClientActivityDescription.
            plannedActivityDescriptionLayout.Description.SetBinding(IsVisibleProperty,
                                                                    "ShowPlannedClientActivityDescription");

            // Shown only for double-manned activities through IsDoubleManned.
            DoubleManningLayout doubleManningLayout = new DoubleManningLayout();
            doubleManningLayout.SetBinding(IsVisibleProperty,
                                           "IsDoubleManned");
            // The layout's switch is hidden on this page; only the rest of the double-manning
            // layout is shown.
            doubleManningLayout.DoubleManningSwitch.IsVisible 
                                 = false;

            doubleManningLayout.Content.BackgroundColor 
                                 = SharedStyles.BackgroundGrayColor;
            doubleManningLayout.SetAutomationId(AutomationIds.HomeCare.TimeAndAttendance.DoneClientActivityPage.DoubleManning);
            var middleButtonsLayout  = GetMiddleButtonsLayout();

            // These adds set the visual order: spacer, validation warning, times, planned
            // description, double manning, notes and specified-times buttons, performed services.
            stackLayoutCenter.Children.Add(SharedControls.GetSpacerLarge());
            stackLayoutCenter.Children.Add(validationFailureLayout);
            stackLayoutCenter.Children.Add(GetActivityTimesLayout());
            stackLayoutCenter.Children.Add(plannedActivityDescriptionLayout);
            stackLayoutCenter.Children.Add(doubleManningLayout);
            stackLayoutCenter.Children.Add(middleButtonsLayout);
            stackLayoutCenter.Children.Add(GetPerformedServicesLayout());

            var roundFrameCenter = new RoundFrame
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                CornerRadius    = 32,
                HasShadow       = false,
                Content         = stackLayoutCenter
            };

            // Four rows: three Auto rows sized to their content and a Star row that takes the
            // remaining height.
            var grid = new Grid
            {
                BackgroundColor = SharedStyles.BackgroundLayer3,
                Margin          = 0,
                RowSpacing      = 1,
                RowDefinitions  = new RowDefinitionCollection
                {
                    new RowDefinition{ Height = new GridLength(1f, GridUnitType.Auto)},
                    new RowDefinition{ Height = new GridLength(1f, GridUnitType.Auto)},
                    new RowDefinition{ Height = new GridLength(1f, GridUnitType.Auto)},
                    new RowDefinition{ Height = new GridLength(1f, GridUnitType.Star)}
                }
            };
            
            // Added without a position, so the spacer goes to column 0, row 0.
            grid.Children.Add(SharedControls.GetSpacerLarge());
            // Grid.Children.Add(view, left, top): column 0, row 1. Row 2 gets no child, so its
            // Auto height is zero and only its row spacing remains.
            grid.Children.Add(clientLayout, 0, 1);
            // The activity content frame goes in row 3, the Star row.
            grid.Children.Add(roundFrameCenter, 0, 3);

            // Only the grid is scrollable. The edit button added after this sits below the
            // ScrollView, outside the scrolling area.
            TopLayout.Children.Add(new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = new RoundFrame
                {
                    CornerRadius    = 32,
                    HasShadow       = false,
                    Content         = grid
                }
            });

            // Shown only while AllowEditEndedClientActivity is true (bound inside
            // GetEditActivityButton).
            TopLayout.Children.Add(GetEditActivityButton());
 
            // Set last, after all views are in the tree, so every child inherits this context and
            // all the string bindings above resolve against the view model.
            this.BindingContext = viewModel;
        }

        /// <summary>
        /// Builds the planned-time and actual-time rows plus a divider. The planned row shows only
        /// for pre-planned activities; the actual-time row has no visibility binding and always
        /// shows.
        /// </summary>
        private StackLayout GetActivityTimesLayout()
        {
            var stackLayout = new StackLayout();

            // Icons are loaded by font code point; the left label is fixed resource text and the
            // right label is bound.
            IconAndTwoLabelsLayout plannedTimesLayout = new IconAndTwoLabelsLayout(SharedControls.LoadIconAsSource("\xE910"));
            plannedTimesLayout.LeftLabel.Text   = SharedResource.TextPlannedTime;
            plannedTimesLayout.RightLabel.SetBinding(Label.TextProperty,
                                                     "PlannedTimeText");
            plannedTimesLayout.BackgroundColor  = SharedStyles.BackgroundGrayColor;
            plannedTimesLayout.SetBinding(IsVisibleProperty,
                                          "IsPrePlanned");

            IconAndTwoLabelsLayout performedTimesLayout = new IconAndTwoLabelsLayout(SharedControls.LoadIconAsSource("\xE917"));
            performedTimesLayout.LeftLabel.Text  = SharedResource.TextActualTime;
            performedTimesLayout.RightLabel.SetBinding(Label.TextProperty,
                                                       "PerformedTimeText");
            performedTimesLayout.BackgroundColor = SharedStyles.BackgroundGrayColor;

            // The divider shows only when IsDoubleManned is true, the same condition as the
            // double-manning layout placed after this section in the constructor.
            var line = SharedControls.GetLineHorizontal();
            line.SetBinding(IsVisibleProperty,
                            "IsDoubleManned");

            stackLayout.Children.Add(plannedTimesLayout);
            stackLayout.Children.Add(performedTimesLayout);
            stackLayout.Children.Add(line);

            return stackLayout;
        }

        /// <summary>
        /// Builds three sections (accepted, extra, declined services). Each has a divider, a header
        /// row and a ServiceRepeater, and each has its own Show* flag for visibility. All three sit
        /// in one outer layout that ShowProvidedServices can hide at once, whatever the inner flags
        /// are.
        /// </summary>
        private StackLayout GetPerformedServicesLayout()
        {
            // The right-hand label gets an empty string, so only the section title on the left
            // shows text.
            TwoLeftRightLabelsLayout acceptedServicesLabelLayout = new TwoLeftRightLabelsLayout(SharedResource.TextPerformedActivityNormal, string.Empty);
            acceptedServicesLabelLayout.BackgroundColor = SharedStyles.BackgroundGrayColor;
            acceptedServicesLabelLayout.LeftLabel.TextColor = SharedStyles.PrimaryTextColor;

            // ItemsSource is assigned, not bound, so this repeater keeps the collection instance
            // the view model held at build time; replacing the property on the view model later
            // would not reach it.
            ServiceRepeater acceptedServicesRepeater = new ServiceRepeater
            {
                ItemsSource = viewModel.AcceptedProvidedServices
            };

            StackLayout acceptedServicesLayout = new StackLayout();
            acceptedServicesLayout.SetBinding(IsVisibleProperty,
                                              "ShowAcceptedProvidedServices");

            acceptedServicesLayout.Children.Add(SharedControls.GetLineHorizontal(SharedStyles.JackBlack12));
            acceptedServicesLayout.Children.Add(acceptedServicesLabelLayout);
            acceptedServicesLayout.Children.Add(acceptedServicesRepeater);

            // Same structure as the accepted section, for extra services, driven by
            // ShowExtraProvidedServices.
            TwoLeftRightLabelsLayout extraServicesLabelLayout = new TwoLeftRightLabelsLayout(SharedResource.TextPerformedActivityExtra, string.Empty);
            extraServicesLabelLayout.BackgroundColor = SharedStyles.BackgroundGrayColor;
            extraServicesLabelLayout.LeftLabel.TextColor = SharedStyles.PrimaryTextColor;

            ServiceRepeater extraServicesRepeater = new ServiceRepeater
            {
                ItemsSource = viewModel.ExtraProvidedServices
            };

            StackLayout extraServicesLayout = new StackLayout();
            extraServicesLayout.SetBinding(IsVisibleProperty,
                                           "ShowExtraProvidedServices");

            extraServicesLayout.Children.Add(SharedControls.GetLineHorizontal(SharedStyles.JackBlack12));
            extraServicesLayout.Children.Add(extraServicesLabelLayout);
            extraServicesLayout.Children.Add(extraServicesRepeater);

            // Same structure again, for declined services, driven by ShowDeclinedProvidedServices.
            TwoLeftRightLabelsLayout declinedServicesLabelLayout = new TwoLeftRightLabelsLayout(SharedResource.TextPerformedActivityDeclined, string.Empty);
            declinedServicesLabelLayout.BackgroundColor = SharedStyles.BackgroundGrayColor;
            declinedServicesLabelLayout.LeftLabel.TextColor = SharedStyles.PrimaryTextColor;

            ServiceRepeater declinedServicesRepeater = new ServiceRepeater
            {
                ItemsSource = viewModel.DeclinedProvidedServices
            };

            StackLayout declinedServicesLayout = new StackLayout();

            declinedServicesLayout.SetBinding(IsVisibleProperty,
                                             "ShowDeclinedProvidedServices");

            declinedServicesLayout.Children.Add(SharedControls.GetLineHorizontal(SharedStyles.JackBlack12));
            declinedServicesLayout.Children.Add(declinedServicesLabelLayout);
            declinedServicesLayout.Children.Add(declinedServicesRepeater);

            // Outer container. If ShowProvidedServices is false, all three sections are hidden
            // even when their own flags are true.
            StackLayout providedServicesLayout = new StackLayout();
            providedServicesLayout.SetBinding(IsVisibleProperty,
                                              "ShowProvidedServices");

            providedServicesLayout.Children.Add(acceptedServicesLayout);
            providedServicesLayout.Children.Add(extraServicesLayout);
            providedServicesLayout.Children.Add(declinedServicesLayout);
            // A trailing spacer keeps some room below the last section.
            providedServicesLayout.Children.Add(SharedControls.GetSpacer());

            return providedServicesLayout;
        }

        /// <summary>
        /// Turns a message of several lines into one label per line, next to a warning icon, inside
        /// an orange-tinted frame. The inner layout and the frame built in the constructor are both
        /// bound to ShowValidationFailureMessage.
        /// </summary>
        private RoundFrame GetValidationFailureLayout(string validationFailures)
        {
            var layout = new StackLayout
            {
                Padding     = new Thickness(24, 8, 16, 8),
                Orientation = StackOrientation.Horizontal
            };

            layout.SetBinding(IsVisibleProperty,
                              "ShowValidationFailureMessage");

            // Icon chosen by code point and tinted with the same orange family as the frame
            // background.
            var clockImage = SharedControls.LoadIconAsImage("\xE950", SharedStyles.RoadConeOrange);
            layout.Children.Add(clockImage);

            StackLayout labelLayout = new StackLayout
            {
                Padding = new Thickness(16, 0, 16, 0)
            };

            // Splits on the platform's Environment.NewLine and drops empty pieces. For example,
            // with "\n" as NewLine, "Start missing\n\nEnd missing" gives two labels, and an empty
            // string gives none. A null message would throw here, so the view model has to supply
            // a string.
            var splittedValidationFailure = validationFailures.Split(new[] {Environment.NewLine},
                                                                     StringSplitOptions.RemoveEmptyEntries);

            foreach (var validationFailure in splittedValidationFailure)
            {
                var validationFailureLabel = SharedControls.GetLabel(validationFailure, NamedSize.Medium);
                // Every line gets the same automation ID, so UI tests find several elements under
                // it when there is more than one line.
                validationFailureLabel.SetAutomationId(AutomationIds.HomeCare.TimeAndAttendance.DoneClientActivityPage.ValidationMessage);
                labelLayout.Children.Add(validationFailureLabel);
            }
            
            
            layout.Children.Add(labelLayout);

            return new RoundFrame
            {
                Margin          = new Thickness(16, 8, 16, 8),
                BackgroundColor = SharedStyles.RoadConeOrange12,
                HasShadow       = false,
                Content         = layout
            };
        }

        /// <summary>
        /// Builds the bottom bar that holds the edit button. The bar's visibility is bound, so the
        /// whole bar, not just the button, disappears when editing an ended activity is not
        /// allowed.
        /// </summary>
        private StackLayout GetEditActivityButton()
        {
            StackLayout layout = SharedControls.GetStackLayout();
            layout.BackgroundColor = SharedStyles.NavigationBarBackgroundColor;
            layout.SetBinding(IsVisibleProperty,
                              "AllowEditEndedClientActivity");

            // The command is taken from the view model once here, not bound.
            var editButton = new RenritoButton
            {
                Text            = SharedResource.ButtonEditActivity,
                TextColor       = SharedStyles.PrimaryTextColorLight,
                BackgroundColor = SharedStyles.PayDayGreen,
                Margin          = SharedStyles.GetThickness08(),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Command         = viewModel.EditClientActivityCommand
            };

            editButton.SetAutomationId(AutomationIds.HomeCare.TimeAndAttendance.DoneClientActivityPage.EditButton);

            layout.Children.Add(editButton);

            return layout;
        }

        /// <summary>
        /// Builds the client header: a name row with a details button, then a row with the social
        /// security number and client number, each under a small caption.
        /// </summary>
        private StackLayout GetClientLayout()
        {
            var clientNameLabel = new Label
            {
                Padding         = new Thickness(0, 16, 0, 16),
                TextColor       = SharedStyles.PrimaryTextColor,
                FontSize        = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontAttributes  = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            // The automation ID is formatted with the client name as it stands now. The label text
            // below is bound, but this ID does not follow later changes to the name.
            clientNameLabel.SetAutomationId(string.Format(AutomationIds.HomeCare.TimeAndAttendance.DoneClientActivityPage.ClientFullName, viewModel.ClientFullName));
            clientNameLabel.SetBinding(Label.TextProperty, "ClientFullName");

            // Round 40 by 40 button with a tinted border and icon; it opens client information
            // through the view model's command. OnCommandColor is set to Transparent.
            var clientDetailsButtonWithBorder = new RoundIconButtonWithBorder(SharedStyles.BlueMonday12, SharedControls.LoadIconAsSource("\xE92B", SharedStyles.BlueMonday), 40, 40)
            {
                Command           = viewModel.OpenClientInformationCommand,
                OnCommandColor    = Color.Transparent,
                HorizontalOptions = LayoutOptions.End
            };

            clientDetailsButtonWithBorder.SetAutomationId(AutomationIds.HomeCare.TimeAndAttendance.DoneClientActivityPage.OpenClientDetailButton);

            //LABEL SocialSecurityId
            var clientSocialSecurityNumberHeaderLabel = new Label
            {
                Padding         = new Thickness(0, 0, 16, 0),
                TextColor       = SharedStyles.SecondaryTextColor,
                FontSize        = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Text            = SharedResource.TextClientSocialSecurityId
            };

            // The caption and the value are both bound to ShowClientSocialSecurityNumber, so they
            // hide together.
            clientSocialSecurityNumberHeaderLabel.SetBinding(IsVisibleProperty, "ShowClientSocialSecurityNumber");

            var clientSocialSecurityNumberLabel = new Label
            {
                Padding         = new Thickness(0, 0, 16, 0),
                TextColor       = SharedStyles.PrimaryTextColor,
                FontSize        = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            };

            clientSocialSecurityNumberLabel.SetBinding(Label.TextProperty, "ClientSocialSecurityNumber");
            clientSocialSecurityNumberLabel.SetBinding(IsVisibleProperty, "ShowClientSocialSecurityNumber");

            // This caption has no visibility binding; only the value label below is bound to
            // ShowClientNumber.
            var clientNumberHeaderLabel = new Label
            {
                Padding         = new Thickness(0),
                TextColor       = SharedStyles.SecondaryTextColor,
                FontSize        = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Text            = SharedResource.TextClientNumber
            };

            var clientNumberLabel = new Label
            {
                Padding         = new Thickness(0),
                TextColor       = SharedStyles.PrimaryTextColor,
                FontSize        = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };

            clientNumberLabel.SetBinding(Label.TextProperty, "ClientNumber");
            clientNumberLabel.SetBinding(IsVisibleProperty, "ShowClientNumber");

            // Read once at build time. When the social security column is hidden, the client
            // number text is aligned to the start so it sits at the left of the row.
            if (!viewModel.ShowClientSocialSecurityNumber)
            {
                clientNumberLabel.HorizontalTextAlignment = TextAlignment.Start;
            }

            // Outer padding is 32 on the left, 24 on the right and 16 at the bottom, with no top
            // padding; the name label adds its own 16 above and below.
            return new StackLayout
            {
                Padding     = new Thickness(32, 0, 24, 16),
                Children    =
                {
                    //First horizontal
                    new StackLayout
                    {
                        // Name label expands with StartAndExpand, which pushes the details button,
                        // set to End, to the right edge.
                        Orientation = StackOrientation.Horizontal,
                        Children = 
                        {
                            clientNameLabel,
                            clientDetailsButtonWithBorder
                        }
                    },
                    //Second horizontal
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Spacing = 0,
                        Children =
                        {
                            //Vertical stack for SocialSecurityNumber
                            new StackLayout
                            {
                                // Caption above value; these labels have 16 right padding, which
                                // separates this column from the client number column since the
                                // row's spacing is 0.
                                Children =
                                {
                                    clientSocialSecurityNumberHeaderLabel,
                                    clientSocialSecurityNumberLabel
                                }
                            },
                            //Vertical stack for ClientNumber
                            new StackLayout
                            {
                                Children =
                                {
                                    clientNumberHeaderLabel,
                                    clientNumberLabel
                                }
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Puts the notes and specified-times buttons side by side in one horizontal row, with 16
        /// margin on the sides and 8 below. Each button hides through its own flag.
        /// </summary>
        private StackLayout GetMiddleButtonsLayout()
        {
            var stackLayout = new StackLayout
            {
                Spacing               = 16,
                Margin                = new Thickness(16,0,16,8)
            };

            NotesLayout notesLayout    = new NotesLayout();
            notesLayout.SetBinding(IsVisibleProperty,
                                   "ShowNotes");

            // Commands are assigned directly from the view model, not bound.
            notesLayout.NotesButton.Command = viewModel.OpenNotesCommand;

            SpecifiedTimesLayout specifiedTimesLayout = new SpecifiedTimesLayout();
            specifiedTimesLayout.SetBinding(IsVisibleProperty,
                                            "HasSpecifiedTimes");
            specifiedTimesLayout.SpecifiedTimesButton.Command      = viewModel.OpenSpecifiedTimesCommand;
            // The specified-times button's HasVerticalLayout follows ShowNotes, so its layout
            // changes depending on whether the notes button shares the row.
            specifiedTimesLayout.SpecifiedTimesButton.SetBinding(ImageButtonWithInformation.HasVerticalLayoutProperty,
                                                                 "ShowNotes");

            StackLayout buttonLayout = new StackLayout
                                       {
                                           Orientation = StackOrientation.Horizontal,
                                           HorizontalOptions = LayoutOptions.FillAndExpand,
                                        };

            buttonLayout.Children.Add(notesLayout);
            buttonLayout.Children.Add(specifiedTimesLayout);

            stackLayout.Children.Add(buttonLayout);

            return stackLayout;
        }

        /// <summary>
        /// Called on the page after construction. Logs, then sends a
        /// ClientInformationDisplayedRequest built from an app token, the client's ObjectId and
        /// PATH, and awaits the application core. The response is not used, and any exception from
        /// getting the token or processing the request reaches the caller.
        /// </summary>
        public override async Task InitializePage()
        {
            Logger.Info(DEBUG_TAG, "Page is initializing");
            // The core is reached through a static property, not through the constructor's
            // arguments.
            var applicationCore = VelriVex.AbstractVelriVex.Core;

            // The token is awaited before the request object is finished, so the request is sent
            // only once a token value is available.
            var applicationDataDisplayedRequest = new ClientInformationDisplayedRequest
                                                  {
                                                      Token    = await SharedUI.SharedAppUI.AppToken(),
                                                      ClientId = viewModel.Client.ObjectId,
                                                      Page     = PATH
                                                  };

            // The generic arguments name the request and response types that the core uses to
            // process this request.
            await
            applicationCore.ProcessRequest<ClientInformationDisplayedRequest,
                ClientInformationDisplayedResponse>(applicationDataDisplayedRequest);
        }
    }
}
