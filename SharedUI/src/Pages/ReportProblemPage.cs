/*
 * Builds a modal page for reporting a problem: an info notice, a partner radio group with a
 * support number entry, date and time pickers, a category picker, a description editor, a
 * screenshot gallery with add and remove, and a send section under the form. Most controls bind by
 * property-name strings to the ReportAProblemViewModel, which becomes the BindingContext at the
 * very end of the constructor. Commands and the two collections are instead taken straight from
 * that same view model instance at construction time. Closing the modal first asks the view model
 * whether to close, and pushing the page forwards to the view model after the base handling.
 */
using System;
using System.Threading.Tasks;
using SharedCore.Device;
using SharedCore.Enums;
using SharedCore.Helpers;
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI.Controls;
using SharedUI.Controls.Buttons;
using SharedUI.Navigation;
using SharedUI.ViewModels;
using Xamarin.Forms;

namespace SharedUI.Pages
{
    /// <summary>
    /// Modal page whose whole view tree is built in code in the constructor; the page keeps a
    /// reference to its view model so that close and push handling can call it directly.
    /// </summary>
    public class ReportProblemPage : AbstractRenritoModalPage
    {
        
        /// <summary>
        /// The event handler returns at once. The check runs as an async delegate on the main
        /// thread, and its task is handed to ForgetOrThrow instead of being awaited.
        /// </summary>
        protected override void ModalCloseButton_Clicked(object sender, EventArgs e)
        {
            SharedEssentials.GetMainThread.InvokeOnMainThreadAsync(async () =>
            {
                // The view model decides whether closing may go ahead. While this awaits, the
                // button handler has already returned, so the page stays open until the answer
                // comes back.
                var shouldClosePage = await _reportAProblemViewModel.ShouldClosePage();
                if (shouldClosePage)
                {
                    // The base close runs only when the view model answers true; on false nothing
                    // happens and the modal stays visible.
                    base.ModalCloseButton_Clicked(sender, e);
                }
            }).ForgetOrThrow();
        }
        
        /// <summary>
        /// Getter-only, so it is assigned once in the constructor. It holds the scrolling form
        /// content and later becomes row 0 of the outer grid.
        /// </summary>
        protected StackLayout ReportLayout { get; }
        
        /// <summary>
        /// Nothing happens here; all setup is done in the constructor and in PagePushed.
        /// </summary>
        public override Task InitializePage() => Task.CompletedTask;

        private readonly ReportAProblemViewModel _reportAProblemViewModel;

        /// <summary>
        /// The view model is passed both to the base class and to the field below, and later
        /// becomes the BindingContext, so one instance serves all three.
        /// </summary>
        public ReportProblemPage(INavigationService navigation, ReportAProblemViewModel reportAProblemViewModel) :
            base(navigation, reportAProblemViewModel, true, true)
        {
            // Stored before any handler can run, because ModalCloseButton_Clicked and PagePushed
            // both dereference this field.
            _reportAProblemViewModel = reportAProblemViewModel;
            PageTitle = SharedResource.TextReportAProblemPageTitle;
            BackgroundColor = SharedStyles.BackgroundGrayColor;


            ReportLayout = SharedControls.GetStackLayout();
            // Margins are 16 on the left, top and right and 8 at the bottom.
            ReportLayout.Margin = new Thickness(16, 16, 16, 8);
            ReportLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            ReportLayout.VerticalOptions = LayoutOptions.FillAndExpand;
            ReportLayout.BackgroundColor = Color.Transparent;

            {
                // Rounded, shadowless info box holding an icon next to the localized information
                // notice. It is added first, so it sits at the top of the form.
                var infoBoxFrame = new Frame()
                {
                    BackgroundColor = SharedStyles.MrBlueSky,
                    HasShadow = false,
                    CornerRadius = 8,
                    IsClippedToBounds = true,
                    Padding = new Thickness(8 , 8, 8, 8), 
                    Margin = new Thickness(0, 0, 0, 8),
                    Content = new StackLayout
                    {
                        Spacing = 8,
                        Orientation = StackOrientation.Horizontal,
                        Children =

                        {
                            new Image()
                            {
                                Source = SharedControls.LoadIconAsSource("\uE92B", SharedStyles.BlueMonday, 24),
                                VerticalOptions = LayoutOptions.Center,
                            },
                            new Label()
                            {
                                Text = SharedResource.ReportAProblemInformationNotice,
                                HorizontalOptions = LayoutOptions.Fill,
                                TextColor = SharedStyles.SecondaryTextColor,
                                FontSize = SharedStyles.GetFontSize(NamedSize.Medium, typeof(Label)),
                            }
                        }
                    }
                };
                ReportLayout.Children.Add(infoBoxFrame);
            }

            {
                // Six rows and two columns: row 0 (auto height) holds the note label, rows 1 to 3
                // hold the three partner radio buttons, row 4 the partner label and support number
                // entry, and row 5 the small info text. Column 0 takes the remaining width, and
                // column 1 is sized to its content, which here is the entry.
                var partnerRadioGrid = new Grid
                {
                    Padding = 0,
                    Margin = new Thickness(0, 8),
                    RowSpacing = 0,
                    ColumnSpacing = 4,
                    RowDefinitions =new RowDefinitionCollection
                    {
                        new RowDefinition()
                        {
                            Height = new GridLength(1, GridUnitType.Auto)
                        },
                        new RowDefinition()
                        {
                            Height = new GridLength(1, GridUnitType.Star)
                        },
                        new RowDefinition()
                        {
                            Height = new GridLength(1, GridUnitType.Star)
                        },
                        new RowDefinition()
                        {
                            Height = new GridLength(1, GridUnitType.Star)
                        },
                        new RowDefinition()
                        {
                            Height = new GridLength(1, GridUnitType.Star)
                        },
                        new RowDefinition()
                        {
                            Height = new GridLength(1, GridUnitType.Star)
                        }
                    },
                    ColumnDefinitions = new ColumnDefinitionCollection 
                    {
                        new ColumnDefinition()
                        {
                            Width = new GridLength(1, GridUnitType.Star)
                        },
                        new ColumnDefinition()
                        {
                            Width = new GridLength(1, GridUnitType.Auto)
                        }
                    },
                };
                // The grid acts as the radio group container. Its SelectedValue is bound two-way
                // to SelectedPartner, so choosing a button writes that partner's enum Value to the
                // view model, and a value set in the view model selects the matching button.
                partnerRadioGrid.SetBinding(RadioButtonGroup.SelectedValueProperty, "SelectedPartner", BindingMode.TwoWay);
                // The group name set on the grid must match the GroupName on each RadioButton
                // below, or the buttons would not report to this grid's SelectedValue.
                RadioButtonGroup.SetGroupName(partnerRadioGrid, "Partners");

                var partnerNoteLabel =
                    SharedControls.GetLabel(SharedResource.TextReportAProblemSupportnumber);
                partnerNoteLabel.Margin = 4;
                // The resource text passed in above shows only until the BindingContext is set;
                // after that, SupportNumberText supplies the label text.
                partnerNoteLabel.SetBinding(Label.TextProperty, "SupportNumberText",BindingMode.Default);
                // The Add arguments are left, right, top and bottom, so (0,2,0,1) spans both
                // columns in row 0.
                partnerRadioGrid.Children.Add(partnerNoteLabel,0,2,0,1);

                // The displayed text is the enum member name from nameof, not a localized
                // resource, while Value carries the enum itself for the group binding.
                var partnerRenritoRadioButton = new RadioButton
                {
                    Content =  nameof(Partner.Renrito),
                    GroupName = "Partners",
                    Value = Partner.Renrito,
                    Margin = new Thickness(0, 4),
                };
                var partnerValmedorRadioButton = new RadioButton
                {
                    Content =  nameof(Partner.Valmedor),
                    GroupName = "Partners",
                    Value = Partner.Valmedor,
                    Margin = new Thickness(0, 4),

                };
                var partnerBramezoRadioButton = new RadioButton
                {
                    Content = nameof(Partner.Bramezo),
                    GroupName = "Partners",
                    Value = Partner.Bramezo,
                    Margin = new Thickness(0, 4),
                };
                // Each radio button spans both columns, in rows 1, 2 and 3 respectively.
                partnerRadioGrid.Children.Add(partnerRenritoRadioButton, 0, 2, 1, 2);
                partnerRadioGrid.Children.Add(partnerValmedorRadioButton, 0, 2, 2, 3);
                partnerRadioGrid.Children.Add(partnerBramezoRadioButton, 0, 2, 3, 4);

                // The label is created empty; its text comes entirely from PartnerText once the
                // binding resolves.
                var partnerIdLabel = SharedControls.GetLabel(string.Empty);
                partnerIdLabel.SetBinding(Label.TextProperty,"PartnerText", BindingMode.Default);

                // MaxLength caps the input at 9 characters; the numeric keyboard only changes the
                // keyboard that is offered.
                var supportNumberEntry = new CustomEntry
                {
                    Placeholder = SharedResource.TextReportAProblemSupportnumberPlaceholder,
                    PlaceholderColor = SharedStyles.PidgeonGray,
                    Keyboard = Keyboard.Numeric,
                    MaxLength = 9,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = SharedStyles.BackgroundColor,
                    MinimumHeightRequest = 40,
                    HeightRequest = 40,
                };
                // Two-way binding, so typed digits are written to the view model's Supportnumber
                // property.
                supportNumberEntry.SetBinding(CustomEntry.TextProperty,"Supportnumber", BindingMode.TwoWay);

                // The partner label goes in column 0 and the entry in the auto-width column 1,
                // both in row 4.
                partnerRadioGrid.Children.Add(partnerIdLabel, 0, 1, 4, 5);
                partnerRadioGrid.Children.Add(supportNumberEntry, 1, 2, 4, 5);

                // The small info text spans both columns in the last row, row 5.
                var partnerIdStatusBox = SharedControls.GetLabel(SharedResource.TextReportAProblemSupportNumberInformation, NamedSize.Small);
                partnerRadioGrid.Children.Add(partnerIdStatusBox, 0, 2, 5, 6);


                ReportLayout.Children.Add(partnerRadioGrid);



                ReportLayout.Children.Add(SharedControls.GetSpacerMedium());
                
                var dateTimeLabel = SharedControls.GetLabel(SharedResource.TextReportAProblemDateAndTime);
                ReportLayout.Children.Add(dateTimeLabel);

                var dateTimeStackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };

                // The local current time from TimeManager is only a starting value; the two-way
                // Date binding takes over when the BindingContext is assigned at the end of the
                // constructor.
                var datePicker = new CustomDatePicker()
                {
                    Date = SharedCore.Time.TimeManager.GetTimeLocal(),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = SharedStyles.BackgroundColor,
                    TextColor = SharedStyles.PrimaryTextColor
                };
                datePicker.SetBinding(DatePicker.DateProperty,"Date", BindingMode.TwoWay);
                
                // Takes only the time-of-day part of the local time, for example 14:35:10 from a
                // full date and time. The two-way Time binding then controls it as for the date
                // picker.
                var timePicker = new CustomTimePicker()
                {
                    Time = SharedCore.Time.TimeManager.GetTimeLocal().TimeOfDay,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = SharedStyles.BackgroundColor,
                    TextColor = SharedStyles.PrimaryTextColor
                };
                timePicker.SetBinding(TimePicker.TimeProperty,"Time", BindingMode.TwoWay);

                // Each picker is wrapped in a frame from SharedControls. Both frames share one
                // horizontal row.
                dateTimeStackLayout.Children.Add(SharedControls.GetFrame(datePicker));
                dateTimeStackLayout.Children.Add(SharedControls.GetFrame(timePicker));

                ReportLayout.Children.Add(dateTimeStackLayout);

                ReportLayout.Children.Add(SharedControls.GetSpacerMedium());

                var categoryLabel = SharedControls.GetLabel(SharedResource.TextReportAProblemCategory);
                // The label starts with the category resource text, and its text is then replaced
                // through the CategoryText binding.
                categoryLabel.SetBinding(Label.TextProperty,"CategoryText", BindingMode.Default);
                ReportLayout.Children.Add(categoryLabel);

                // ItemsSource is assigned directly rather than bound, so the picker keeps the
                // collection instance that AvailableCategories returned at construction.
                var categoryBox = new CustomPicker
                {
                    MinimumHeightRequest = 32,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = SharedStyles.BackgroundColor,
                    ItemsSource = reportAProblemViewModel.AvailableCategories,
                    Title = SharedResource.TextReportAProblemChooseCategory
                };
                // The view model can lock the category through AllowChangeCategory.
                categoryBox.SetBinding(IsEnabledProperty,"AllowChangeCategory", BindingMode.Default);
                // The selection is exchanged as an index into AvailableCategories; in a
                // Xamarin.Forms Picker an index of -1 means nothing is selected.
                categoryBox.SetBinding(Picker.SelectedIndexProperty,"CategoryIndex", BindingMode.TwoWay);
                ReportLayout.Children.Add(SharedControls.GetFrame(categoryBox));


                ReportLayout.Children.Add(SharedControls.GetSpacerMedium());
                var descriptionLabel = SharedControls.GetLabel(SharedResource.TextReportAProblemProblemDescription);
                descriptionLabel.SetBinding(Label.TextProperty,"ProblemDescriptionText", BindingMode.Default);
                ReportLayout.Children.Add(descriptionLabel);
                
                // The placeholder joins two resource strings with a line break. AutoSize lets the
                // editor grow with its text beyond the requested 196 height.
                var problemDescriptionBox = new CustomEditor
                {
                    Placeholder =
                        $"{SharedResource.TextReportAProblemProblemDescriptionPlaceholder1}{Environment.NewLine}{SharedResource.TextReportAProblemProblemDescriptionPlaceholder2}",
                    PlaceholderColor = SharedStyles.PidgeonGray,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = SharedStyles.BackgroundColor,
                    AutoSize = EditorAutoSizeOption.TextChanges,
                    MinimumHeightRequest = 196,
                    HeightRequest = 196,
                    Margin = new Thickness(2),
                };
                // Default mode uses the Editor text property's own default, which is two-way, so
                // typed text reaches ProblemDescription.
                problemDescriptionBox.SetBinding(Editor.TextProperty,"ProblemDescription", BindingMode.Default);
                
                ReportLayout.Children.Add(SharedControls.GetFrame(problemDescriptionBox));

                ReportLayout.Children.Add(SharedControls.GetSpacerMedium());
                
                var screenshotLabel = SharedControls.GetLabel(SharedResource.TextReportAProblemAttachedScreenshots);
                // The section header is visible only while the view model reports HasScreenshots.
                screenshotLabel.SetBinding(IsVisibleProperty,"HasScreenshots", BindingMode.Default);
                ReportLayout.Children.Add(screenshotLabel);
                
                // Wrapping flex layout, so screenshots flow onto new lines once a row is full.
                var screenshotLayout = new FlexLayout
                {
                    BackgroundColor = Color.Transparent,
                    Wrap = FlexWrap.Wrap,
                    JustifyContent = FlexJustify.Start,
                };
                // One child is generated per item in SelectedScreenshots. When that collection
                // raises change notifications, the images are added or removed to match.
                BindableLayout.SetItemsSource(screenshotLayout, reportAProblemViewModel.SelectedScreenshots);
                BindableLayout.SetItemTemplate(screenshotLayout, new DataTemplate(() =>
                {
                    // Each item template builds one 256-high image bound to the item's Source
                    // property.
                    var screenshotImage = new Image()
                    {
                        HeightRequest = 256,
                        Margin = 4,
                    };
                    screenshotImage.SetBinding(Image.SourceProperty, "Source", BindingMode.Default);

                    var tapGesture = new TapGestureRecognizer();
                    tapGesture.Command = reportAProblemViewModel.RemoveScreenshotCommand;
                    // The "." path binds to the item itself, so tapping an image runs
                    // RemoveScreenshotCommand with that screenshot as its parameter.
                    tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty,".");
                    screenshotImage.GestureRecognizers.Add(tapGesture);
                    return screenshotImage;
                }));
                // The flex layout is wrapped in a StackLayout before it is added to the form.
                ReportLayout.Children.Add(new StackLayout
                {
                    Children =
                    {
                        screenshotLayout
                    }
                });
                
                var removeScreenshotLabel = SharedControls.GetLabel(SharedResource.TextReportAProblemTapToRemoveScreenshot,NamedSize.Small);
                // Shown under the same HasScreenshots condition as the header, so the header and
                // the removal hint appear and disappear together.
                removeScreenshotLabel.SetBinding(IsVisibleProperty,"HasScreenshots", BindingMode.Default);
                ReportLayout.Children.Add(removeScreenshotLabel);
                
                var addScreenshotButton = new RenritoButton()
                {
                    Text = SharedResource.TextReportAProblemAddSceenshot,
                    TextColor = SharedStyles.PrimaryTextColorLight,
                    BackgroundColor = SharedStyles.RenritoBlue,
                };
                // The command is assigned directly from the view model field, not bound, so adding
                // a screenshot does not depend on the BindingContext.
                addScreenshotButton.Command = _reportAProblemViewModel.AddScreenshotCommand;

                ReportLayout.Children.Add(addScreenshotButton);

                ReportLayout.Children.Add(SharedControls.GetSpacerMedium());
                
                // Bottom section holding the required-fields note and the send button; it goes
                // into the auto-height second row of the outer grid.
                var bottomCellLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.End,
                    BackgroundColor = Color.Transparent,
                    Padding = SharedStyles.GetThickness16(true, true, true, true)
                };

                var requiredEntrysLabel =
                    SharedControls.GetLabel(SharedResource.TextReportAProblemThisIsRequired);
                // The required-fields note appears only while HasRequiredEntrys is true.
                requiredEntrysLabel.SetBinding(IsVisibleProperty,"HasRequiredEntrys", BindingMode.Default);
                bottomCellLayout.Children.Add(requiredEntrysLabel);

                // Only the border colour is fixed here; enabled state, background, border width,
                // text colour and text all come from view model bindings.
                var sendReportButton = new RenritoButton
                {
                    BorderColor = SharedStyles.JackBlack87,
                };
                sendReportButton.SetBinding(IsEnabledProperty,"AllowSendReport", BindingMode.Default);
                sendReportButton.SetBinding(BackgroundColorProperty,"SendButtonBackgroundColor", BindingMode.Default);
                sendReportButton.SetBinding(Button.BorderWidthProperty,"SendButtonBorderWidth", BindingMode.Default);
                sendReportButton.SetBinding(Button.TextColorProperty,"SendButtonTextColor", BindingMode.Default);
                sendReportButton.SetBinding(Button.TextProperty,"SendButtonText", BindingMode.Default);
                // The send action is the view model's SendButtonCommand, assigned directly like
                // the screenshot command.
                sendReportButton.Command = _reportAProblemViewModel.SendButtonCommand;

                bottomCellLayout.Children.Add(sendReportButton);
                
                // One auto-width column and two rows: the form takes the star row 0, and the
                // bottom section takes the auto row 1 sized to its content.
                var gridLayout = new Grid()
                {
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition()
                        {
                            Width = new GridLength(100, GridUnitType.Auto)
                        }
                    },
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition()
                        {
                            Height = new GridLength(1, GridUnitType.Star)
                        },
                        new RowDefinition()
                        {
                            
                            Height = new GridLength(1, GridUnitType.Auto)
                        },
                    }
                };
                
                // Add(view, column, row): the form goes in row 0 and the bottom section in row 1
                // of the single column.
                gridLayout.Children.Add(ReportLayout,0,0);
                gridLayout.Children.Add(bottomCellLayout,0,1);
                
                // TopLayout comes from the base class. The whole grid is placed inside one
                // vertical ScrollView, so the form and the send section scroll together.
                TopLayout.VerticalOptions = LayoutOptions.FillAndExpand;
                TopLayout.Children.Add(new ScrollView
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Orientation = ScrollOrientation.Vertical,
                    Content = gridLayout
                });
                
            }
            // Set last, after every string-path binding above has been declared; from this point
            // those paths resolve against the view model and its values replace the initial texts,
            // date and time.
            BindingContext = reportAProblemViewModel;
        }

        /// <summary>
        /// The base push handling runs first, and only after it completes does the view model's
        /// OnPagePushed run.
        /// </summary>
        protected override async Task PagePushed()
        {
            await base.PagePushed();
            await _reportAProblemViewModel.OnPagePushed();
        }


    }
}
