/*
 * Builds the communication screen: a panorama image, a refresh toolbar button, and then a
 * conversations list, an administration message list, or both, depending on which public
 * constructor is used. Each public constructor first chains to the private one for the shared
 * header and toolbar. It then stores its view model or view models and calls the layout builders,
 * which return an empty StackLayout when their view model is unset. Each builder gives its layout
 * an explicit BindingContext of the matching sub view model, so relative paths inside it resolve
 * there. Appearing refreshes every sub view model present, and InitializePage scrolls the message
 * list back to its first item.
 */
using SharedUI.Controls;
using SharedResources.AutomationIds;
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI;
using SharedUI.Controls.SegmentControls;
using SharedUI.Navigation;
using SharedUI.Pages;
using SharedUI.ValueConveters;
using SharedUI.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using QuabeLio.Appearance;
using QuabeLio.CustomControls.Layouts;
using QuabeLio.Viewmodels.Communication;
using VelriVex;
using SharedUI.Helpers;
using QuabeLio.CustomControls.BindingConverters;
using QuabeLio.CustomControls.DataTemplates;
using SharedCore.Logging;
using DalviDex.AssistedLiving.Communication;
using DalviDex.AssistedLiving.Communication.Model;

namespace QuabeLio.Pages.Communication
{
    /// <summary>
    /// Page whose content is chosen by the constructor overload, meaning by the view model type
    /// passed in.
    /// </summary>
    public class CommunicationPage : AbstractRenritoPage
    {
        #region private fields
        /// <summary>
        /// Set only by GetAdministrationInformationLayout, so it stays null when no administration
        /// view model exists; InitializePage allows for that.
        /// </summary>
        private CollectionView messageList;
        private const string DEBUG_TAG = "CommunicationPage";
        #endregion
        #region private UI components
        /// <summary>
        /// Assigned in the private constructor, so every public constructor can wire its Command
        /// after chaining.
        /// </summary>
        private readonly BindableToolbarItem refreshButton;
        #endregion

        #region public fields

        /// <summary>
        /// Set by the administration-only constructor and by the combined constructor; it must be
        /// set before GetAdministrationInformationLayout runs, or that method returns an empty
        /// layout.
        /// </summary>
        public AdministrationInformationViewModel AdministrationInformationViewModel { get; private set; }
        #endregion

        #region public constructors 

        /// <summary>
        /// Shared setup that every public constructor chains to: title, background, tab icons,
        /// header image and the refresh toolbar item, whose command is not set here.
        /// </summary>
        private CommunicationPage(INavigationService navigation, IRenritoViewModel<SharedCore.ISharedCore> viewModel) : base(navigation, viewModel, false, true)
        {
            PageTitle = SharedResources.Resources.SharedResource.Communication;
            BackgroundColor = SharedStyles.BackgroundGrayColor;

            FocusedIconImageSource = SharedControls.LoadIconAsSource("\uE984", SharedStyles.RenritoBlue, 24);
            UnfocusedIconImageSource = SharedControls.LoadIconAsSource("\uE984", SharedStyles.PidgeonGray, 24);

            this.SetAutomationId(AutomationIds.HomeCare.Communication.CommunicationPage.Page);

            var image = new Image
            {
                Aspect = Device.RuntimePlatform == Device.iOS ? Aspect.Fill : Aspect.AspectFill,
                Source = SharedControls.LoadImageSource(DalviDexImages.PanoramaCommunication),
            };

            TopLayout.Children.Add(image);

            var refreshButton = new BindableToolbarItem
            {
                IconImageSource = SharedControls.LoadIconAsSource("\uE91A", SharedStyles.NavigationBarContentColor, 24),
                Parent = this
            };

            this.refreshButton = refreshButton;
            this.refreshButton.SetAutomationId(AutomationIds.HomeCare.Communication.CommunicationPage.RefreshToolbarButton);
            ToolbarItems.Add(this.refreshButton);
        }

        /// <summary>
        /// The chained constructor runs first, so refreshButton already exists when its Command is
        /// assigned below, and the view model is stored before the layout is built.
        /// </summary>
        public CommunicationPage(INavigationService navigation, AdministrationInformationViewModel administrationInformationViewmodel) : this(navigation, (IRenritoViewModel<SharedCore.ISharedCore>)administrationInformationViewmodel)
        {
            AdministrationInformationViewModel = administrationInformationViewmodel;
            refreshButton.Command = AdministrationInformationViewModel.RefreshCommand;
            TopLayout.Children.Add(GetAdministrationInformationLayout());
        }

        /// <summary>
        /// Builds the administration message list inside a pull-to-refresh view, with the
        /// administration view model as its binding context.
        /// </summary>
        private Layout GetAdministrationInformationLayout()
        {
            // Guard for constructors that do not supply this view model; callers still get a
            // Layout they can add or bind.
            if (AdministrationInformationViewModel == default)
                return new StackLayout();

            messageList = new CollectionView
            {
                BackgroundColor = SharedStyles.BackgroundGrayColor,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical)
                {
                    ItemSpacing = 1
                }
            };

            // Assigned directly rather than bound, so the view keeps the collection instance read
            // here even if the view model later replaces it.
            messageList.ItemsSource = AdministrationInformationViewModel.AdministrationMessages;

            // The factory runs once per realized cell; every binding inside resolves against one
            // AdministrationMessage item.
            messageList.ItemTemplate = new DataTemplate(() =>
            {
                var cell = new AdministrationMessagePreviewLayout();

                // Every cell shares the same open command; the item itself reaches it through the
                // CommandParameter binding further down.
                cell.Command = this.AdministrationInformationViewModel.OpenAdministrationMessagePageCommand;

                // The automation id is built from the sender signature (the three names combined
                // by the signature converter) plus the message text passed through
                // SubstringValueConverter with parameter 10. This gives each cell its own id.
                cell.SetAutomationBinding(new MultiBinding
                {
                    Bindings =
                    {
                        new MultiBinding
                        {
                            Bindings =
                            {
                                new Binding("ResourceName"),
                                new Binding("RoleTypeName"),
                                new Binding("OrganizationName")
                            },
                            Converter = new AdministrationMessageSignatureValueConverter()
                        },
                        new Binding("Message", converter: new SubstringValueConverter(), converterParameter: 10)
                    }
                }, AutomationIds.HomeCare.Communication.AdministrationInformationPage.Message);

                // The visible sender line uses the same three-name signature as the automation
                // ids.
                cell.Sender.SetBinding(Label.TextProperty, new MultiBinding
                {
                    Bindings =
                    {
                        new Binding("ResourceName"),
                        new Binding("RoleTypeName"),
                        new Binding("OrganizationName")
                    },
                    Converter = new AdministrationMessageSignatureValueConverter()
                });

                cell.Message.SetBinding(Label.TextProperty, path: nameof(AdministrationMessage.Message));
                cell.Time.SetBinding(Label.TextProperty, path: nameof(AdministrationMessage.WrittenAt), converter: new AdministrationMessageWritteAtValueConverter());

                // The unread and read icons get ids built from the same signature and message key
                // as the cell, each under its own automation id base.
                cell.UnreadIcon.SetAutomationBinding(new MultiBinding
                {
                    Bindings =
                    {
                        new MultiBinding
                        {
                            Bindings =
                            {
                                new Binding("ResourceName"),
                                new Binding("RoleTypeName"),
                                new Binding("OrganizationName")
                            },
                            Converter = new AdministrationMessageSignatureValueConverter()
                        },
                        new Binding("Message", converter: new SubstringValueConverter(), converterParameter: 10)
                    }
                }, AutomationIds.HomeCare.Communication.AdministrationInformationPage.UnreadIcon);

                cell.ReadIcon.SetAutomationBinding(new MultiBinding
                {
                    Bindings =
                    {
                        new MultiBinding
                        {
                            Bindings =
                            {
                                new Binding("ResourceName"),
                                new Binding("RoleTypeName"),
                                new Binding("OrganizationName")
                            },
                            Converter = new AdministrationMessageSignatureValueConverter()
                        },
                        new Binding("Message", converter: new SubstringValueConverter(), converterParameter: 10)
                    }
                }, AutomationIds.HomeCare.Communication.AdministrationInformationPage.ReadIcon);

                // "." binds the whole AdministrationMessage as the command parameter, so the open
                // command receives the tapped message.
                cell.SetBinding(CommandGridLayout.CommandParameterProperty, ".");
                // Drives the cell's read or unread state from the message's per-user read flag.
                cell.SetBinding(AdministrationMessagePreviewLayout.IsReadProperty, nameof(AdministrationMessage.IsReadByLoggedInResource));

                return cell;
            });

            // Shown by the CollectionView in place of items when the source has none.
            messageList.EmptyView = new AdministrationInformationEmptyStateLayout();
            messageList.SetAutomationId(AutomationIds.HomeCare.Communication.AdministrationInformationPage.MessageList);

            var refreshView = new RefreshView
            {
                Content = messageList,
                Command = AdministrationInformationViewModel.RefreshCommand
            };
            refreshView.SetAutomationId(AutomationIds.HomeCare.Communication.AdministrationInformationPage.RefreshList);
            // nameof only supplies the string "IsRefreshing"; the path resolves against the
            // administration view model set as BindingContext below. TwoWay lets a pull set it
            // true and lets the view model clear it to stop the spinner.
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, nameof(CommunicationViewModel.IsRefreshing), mode: BindingMode.TwoWay);

            var administrationInformationLayout = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    SharedControls.GetSpacerMedium(),
                    refreshView
                },
                BindingContext = AdministrationInformationViewModel
            };
            administrationInformationLayout.SetAutomationId(AutomationIds.HomeCare.Communication.AdministrationInformationPage.Page);
            return administrationInformationLayout;
        }

        /// <summary>
        /// Builds both sections under a segment control; both sub view models are taken from the
        /// combined view model before any layout is built, because the builders read them.
        /// </summary>
        public CommunicationPage(INavigationService navigation, CommunicationViewModel communicationViewModel) : this(navigation, (IRenritoViewModel<SharedCore.ISharedCore>)communicationViewModel)
        {
            CommunicationViewModel = communicationViewModel;
            ConversationsViewModel = CommunicationViewModel.ConversationsViewModel;
            AdministrationInformationViewModel = CommunicationViewModel.AdministrationInformationViewModel;

            // A path binding rather than a direct assignment; it resolves once the page's
            // BindingContext is set to the combined view model at the end of this constructor.
            this.refreshButton.SetBinding(MenuItem.CommandProperty, nameof(CommunicationViewModel.RefreshCommand));

            var segmentControl = new SegmentControl
            {
                TextColor = SharedStyles.RenritoBlue,
                Margin = new Thickness(16, 16, 16, 0)
            };
            segmentControl.SetAutomationId(AutomationIds.HomeCare.Communication.CommunicationPage.SegmentControl);
            // TwoWay keeps SelectedSegmentIndex in the view model and the control in step, and the
            // event handler below also reports each change to the view model.
            segmentControl.SetBinding(SegmentControl.SelectedIndexProperty, nameof(CommunicationViewModel.SelectedSegmentIndex), mode: BindingMode.TwoWay);
            segmentControl.SelectedSegmentIndexChanged += CommunicationViewModel.SegmentControl_SelectedSegmentIndexChanged;

            TopLayout.Children.Add(segmentControl);

            // AddSegment returns the new segment's index. It is stored on the view model so that
            // the view model and the visibility bindings compare SelectedSegmentIndex against the
            // same value.
            CommunicationViewModel.ConversationsPageIndex = segmentControl.AddSegment("", SharedControls.LoadIconAsSource("\uE93F", default, 24), Xamarin.Forms.Button.ButtonContentLayout.ImagePosition.Left);
            var conversaionsLayout = GetConversationsLayout();
            // EqualityConverter compares SelectedSegmentIndex with this segment's index. For
            // example, if AddSegment returned 0, the layout is visible only while
            // SelectedSegmentIndex is 0. The explicit source is needed because the layout's own
            // BindingContext is the conversations view model.
            conversaionsLayout.SetBinding(IsVisibleProperty, new Binding(nameof(CommunicationViewModel.SelectedSegmentIndex), converter: new EqualityConverter(), converterParameter: CommunicationViewModel.ConversationsPageIndex, source: CommunicationViewModel));
            TopLayout.Children.Add(conversaionsLayout);

            CommunicationViewModel.AdministrationInformationPageIndex = segmentControl.AddSegment("", SharedControls.LoadIconAsSource("\uE982", default, 24), Xamarin.Forms.Button.ButtonContentLayout.ImagePosition.Left);
            var administrationInformationLayout = GetAdministrationInformationLayout();
            // Same rule for the second segment, so at most one of the two layouts is visible for
            // any one index.
            administrationInformationLayout.SetBinding(IsVisibleProperty, new Binding(nameof(CommunicationViewModel.SelectedSegmentIndex), converter: new EqualityConverter(), converterParameter: CommunicationViewModel.AdministrationInformationPageIndex, source: CommunicationViewModel));
            TopLayout.Children.Add(administrationInformationLayout);

            // Set last; it serves the page-level bindings above, such as the refresh button and
            // the segment control, while both sub layouts keep their own explicit contexts.
            BindingContext = CommunicationViewModel;   
        }
        #endregion

        #region public properties
        public CommunicationViewModel CommunicationViewModel { get; }
        #endregion

        #region public methods
        /// <summary>
        /// Scrolls to item 0 with group index -1, meaning an ungrouped list. The null-conditional
        /// skips this on pages that have no message list.
        /// </summary>
        public override Task InitializePage()
        {
            Logger.Info(DEBUG_TAG, "Page is initializing");

            messageList?.ScrollTo(0, -1, position: ScrollToPosition.MakeVisible, animate: true);

            return Task.CompletedTask;
        }
        #endregion

        #region protected methods
        /// <summary>
        /// Each refresh is null-conditional because a single-section page has only one of the two
        /// sub view models; the combined page has both and refreshes both.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            this.ConversationsViewModel?.RefreshCommand?.Execute(null);
            this.AdministrationInformationViewModel?.RefreshCommand?.Execute(null);
        }
        #endregion
        #region public constructors
        /// <summary>
        /// Conversations-only variant: stores the view model before building the layout, and wires
        /// the refresh button directly to that view model's RefreshCommand.
        /// </summary>
        public CommunicationPage(INavigationService navigation, ConversationsViewModel conversationsViewModel) : this(navigation, (IRenritoViewModel<SharedCore.ISharedCore>)conversationsViewModel)
        {
            ConversationsViewModel = conversationsViewModel;
            refreshButton.Command = ConversationsViewModel.RefreshCommand;
            TopLayout.Children.Add(GetConversationsLayout());
        }
        #endregion
        #region public properties
        public ConversationsViewModel ConversationsViewModel { get; private set; }
        #endregion

        #region private UI methods
        /// <summary>
        /// Builds the colleague search bar, an optional refresh status strip and a paged,
        /// pull-to-refresh colleague list, all bound to the conversations view model.
        /// </summary>
        private Xamarin.Forms.Layout GetConversationsLayout()
        {
            if (ConversationsViewModel == default)
                return new StackLayout();
       
            var searchBar = new CustomSearchBar
            {
                BackgroundColor = SharedStyles.BackgroundColor,
                HeightRequest = 48,
                VerticalOptions = LayoutOptions.Fill,
                Margin = new Thickness(16),
                Placeholder = SharedResource.ColleaguesSearch,
            };
            searchBar.SetAutomationId(AutomationIds.HomeCare.Communication.ConversationsPage.SeachBar);
            // Text is cleared before the TextChanged handler is attached, so this initial value
            // does not reach the handler.
            searchBar.Text = string.Empty;
            searchBar.TextChanged += ConversationsViewModel.SearchBar_TextChanged;
            searchBar.SearchIconFocusedColor = SharedStyles.RenritoBlue;
            // OneWayToSource pushes each edit into the view model's Filter without the view model
            // writing back into the search box.
            searchBar.SetBinding(SearchBar.TextProperty, new Binding("Filter", BindingMode.OneWayToSource));
            var stackLayout = new StackLayout { BackgroundColor = SharedStyles.SpacingGrayColor, Padding = new Thickness(0, 1) };
            // The status strip is shown only while the view model reports status text to display.
            stackLayout.SetBinding(IsVisibleProperty, new Binding(nameof(ConversationsViewModel.ShowRefreshStatusText)));
            var statusLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = SharedStyles.SecondaryTextColor,
                BackgroundColor = SharedStyles.DirtyWhite,
                HorizontalTextAlignment = TextAlignment.Center
            };
            statusLabel.SetAutomationId(AutomationIds.HomeCare.Communication.ConversationsPage.OfflineStatusLabel);
            statusLabel.SetBinding(Label.TextProperty, nameof(ConversationsViewModel.RefreshStatusText));
            stackLayout.Children.Add(new ContentView
            {
                BackgroundColor = SharedStyles.DirtyWhite,
                Padding = new Thickness(16, 8),
                Content = statusLabel
            });

            var collectionView = new CollectionView
            {
                RemainingItemsThresholdReachedCommand = ConversationsViewModel.LoadMoreResourcesCommand,
                RemainingItemsThreshold = 5,
                BackgroundColor = SharedStyles.BackgroundGrayColor,
                ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical)
                {
                    ItemSpacing = 1
                },
                ItemTemplate = new OnlineResourceTemplateSelector(AbstractVelriVex.Core.CommunicationManager?.Authorization.Permissions.EnableConversationsByPhonecall ?? false, ConversationsViewModel.MakePhoneCallCommand)
            };

            collectionView.SetAutomationId(AutomationIds.HomeCare.Communication.ConversationsPage.ResourceList);
            // Bound by path, unlike the administration list, so the list follows OnlineColleagues
            // when the view model raises a change for it.
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, nameof(ConversationsViewModel.OnlineColleagues));
            var refreshView = new RefreshView
            {
                Content = collectionView,
                Command = ConversationsViewModel.RefreshCommand
            };
            refreshView.SetAutomationId(AutomationIds.HomeCare.Communication.ConversationsPage.RefreshList);
            // As in the administration list, the path names IsRefreshing and resolves on this
            // layout's BindingContext, which here is the conversations view model.
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, nameof(CommunicationViewModel.IsRefreshing), mode: BindingMode.TwoWay);

            var conversationsLayout = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    searchBar,
                    stackLayout,
                    refreshView
                },
                BindingContext = ConversationsViewModel
            };
            conversationsLayout.SetAutomationId(AutomationIds.HomeCare.Communication.ConversationsPage.Page);
            return conversationsLayout;
        }
        #endregion
    }
}
