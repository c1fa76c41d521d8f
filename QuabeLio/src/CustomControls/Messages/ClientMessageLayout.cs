/*
 * Shows a client's messages in a rounded frame with a header button that opens a popup for writing
 * a new message, above a repeater bound to ClientMessageItems. LoadClientMessages fills that
 * collection newest first. After that, handlers on the active workspace's ClientMessageRemoved and
 * ClientMessageUpdated events keep it in step, each changing the collection on the main thread.
 * Tapping an item opens a read page over a copy of all loaded messages, starting at the tapped
 * one. The constructor subscribes to workspace events, so Dispose must be called to unsubscribe.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using SharedCore.Helpers;
using SharedResources.AutomationIds;
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI;
using SharedUI.Controls;
using SharedUI.Controls.InformationSegments;
using SharedUI.Controls.Repeaters.RepeaterView;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.ValueConveters;
using Xamarin.Forms;
using DalviDex.AssistedLiving.Model;
using TellaRen;
using QuabeLio.CustomControls.Repeaters.MessageRepeaters;
using QuabeLio.Helpers;
using QuabeLio.Pages.Common;
using QuabeLio.Viewmodels.Common;

namespace QuabeLio.CustomControls.Messages
{
    class ClientMessageLayout : RoundFrame, IDisposable
    {
        #region Properties

        /// <summary>
        /// Both the repeater and the divider's visibility binding read this collection. Every
        /// change to it is posted to the main thread.
        /// </summary>
        readonly ObservableCollection<ClientMessageItem> ClientMessageItems = new ObservableCollection<ClientMessageItem>();

        /// <summary>
        /// The client whose messages are loaded and written, and the filter applied to update
        /// events.
        /// </summary>
        readonly Client selectedClient;

        readonly INavigationService navigation;
        readonly RenritoPhoneCoreApi core;

        #endregion Properties

        #region Constructors

        internal ClientMessageLayout(INavigationService navigation, RenritoPhoneCoreApi core, Client client)
        {
            this.navigation = navigation;
            this.core = core;
            this.selectedClient = client;

            this.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.ClientMessageLayout.Layout);
            HasShadow = false;

            InformationSegmentWithIconAndButton headerSegment = new InformationSegmentWithIconAndButton(information: SharedResource.TextClientMessagesHeader,
                                                                                                        icon: SharedControls.LoadIconAsSource(glyph: "\uE947",
                                                                                                                                                          iconColor: null,
                                                                                                                                                          iconSize: 24),
                                                                                                        buttonIcon: SharedControls.LoadIconAsSource(glyph: "\uE942",
                                                                                                                                                    iconColor: SharedStyles.BlueMonday,
                                                                                                                                                    iconSize: 24),
                                                                                                        buttonMinimumSizeRequest: 40)
            { Padding = new Thickness(left: 16, top: 8, right: 8, bottom: 8) };
            headerSegment.IconButton.Command = new Command(WriteMessage);

            headerSegment.IconButton.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.ClientMessageLayout.WriteClientMessageButton);

            MessageRepeater messageRepeater = new MessageRepeater()
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemsSource = ClientMessageItems
            };

            messageRepeater.ItemTapped += MessageList_ItemTapped;

            // These subscriptions let the workspace keep calling into this layout until Dispose
            // removes them.
            core.ActiveWorkspace.ClientMessageRemoved += ActiveWorkspace_ClientMessageRemoved;
            core.ActiveWorkspace.ClientMessageUpdated += ActiveWorkspace_ClientMessageUpdated;

            StackLayout line = SharedControls.GetSpacerMicro(SharedStyles.SpacingGrayColor);
            // IsVisible is bound to Count through InequalityConverter with parameter 0. Setting
            // BindingContext to the collection itself lets the "Count" path resolve on it.
            line.SetBinding(VisualElement.IsVisibleProperty, new Binding("Count", converter: new InequalityConverter(), converterParameter: 0));
            line.BindingContext = ClientMessageItems;

            StackLayout stack = new StackLayout()
            {
                Spacing = 0,
                Children = { headerSegment, line, messageRepeater },
            };

            Content = stack;
        }

        #endregion Constructors

        #region Methods

        void WriteMessage(object parameter)
        {
            // The popup receives only the client's ObjectId. The returned task is not awaited, so
            // WriteMessage returns before the popup appears.
            navigation.PushPopupAsync(new WriteClientMessagePopup(clientId: selectedClient.ObjectId));
        }

        async void MessageList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // ElementAtOrDefault returns null for an index outside the collection, and in that
            // case nothing is opened.
            ClientMessageItem selectedClientMessage = ClientMessageItems.ElementAtOrDefault(e.ItemIndex);
            if (selectedClientMessage != null)
            {
                // Every loaded message is copied in list order, not just the tapped one. This lets
                // the read page start at e.ItemIndex and still move between messages.
                ClientMessageCollection messages = new ClientMessageCollection();

                foreach (ClientMessageItem cmi in ClientMessageItems)
                {
                    messages.Add(cmi.Item);
                }

                // An app token is fetched on each tap. Init must finish before the page is built
                // with this view model.
                ReadClientMessagesViewModel viewModel = new ReadClientMessagesViewModel(navigation, core, await SharedAppUI.AppToken());
                await viewModel.Init();
                ReadClientMessagesPage readClientMesagesPage = new ReadClientMessagesPage(navigation, viewModel, messages, indexToShow: e.ItemIndex);
                // The page is initialised before PushAsync, so it is ready when it is shown.
                await readClientMesagesPage.InitializePage();
                await navigation.PushAsync(readClientMesagesPage);
            }
        }

        public async Task LoadClientMessages()
        {
            ClientMessageCollection messages = await selectedClient.GetClientMessages(modelManager: core.AssistedLivingManager.Model);
            // Sorting by WrittenAt descending puts the newest message first. The query is lazy and
            // only runs when the loop below enumerates it.
            IOrderedEnumerable<ClientMessage> orderedClientMessages = messages.OrderByDescending(x => x.WrittenAt);
            // BeginInvokeOnMainThread returns immediately, so this method's task completes before
            // any items are added. Nothing clears the collection first, so a second call appends
            // the same messages again.
            Device.BeginInvokeOnMainThread(async () =>
            {
                foreach (ClientMessage message in orderedClientMessages)
                {
                    ClientMessageItem clientMessageItem = await ClientMessageItem.CreateClientMessageItem(message);
                    ClientMessageItems.Add(clientMessageItem);
                }
            });
        }

        /// <summary>
        /// Removal events carry only an object id and are not filtered by client. An id that is not
        /// in the list leaves the collection unchanged.
        /// </summary>
        void ActiveWorkspace_ClientMessageRemoved(object sender, string objectId)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (ClientMessageItems.Any(item => item.Item.ObjectId == objectId))
                {
                    // Only the first item with the matching id is removed.
                    int index = ClientMessageItems.IndexOf(ClientMessageItems.FirstOrDefault(x => x.Item.ObjectId == objectId));
                    ClientMessageItems.RemoveAt(index);
                }
            });
        }

        void ActiveWorkspace_ClientMessageUpdated(object sender, ClientMessage e)
        {
            // Updates for other clients are ignored. With a null selectedClient the comparison is
            // against null, which matches only a message whose ClientId is null.
            if (selectedClient?.ObjectId == e.ClientId)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Any existing item with the same id is replaced. An unknown id is simply
                    // added, so this path also brings newly written messages into the list.
                    if (ClientMessageItems.Any(item => item.Item.ObjectId == e.ObjectId))
                    {
                        int index = ClientMessageItems.IndexOf(ClientMessageItems.FirstOrDefault(x => x.Item.ObjectId == e.ObjectId));
                        ClientMessageItems.RemoveAt(index);
                    }

                    ClientMessageItems.Add(await ClientMessageItem.CreateClientMessageItem(e));
                    // The new item was appended at the end, so the collection is re-sorted on
                    // WrittenAt to move it into position.
                    ClientMessageItems.Sort(o => o.Item.WrittenAt, true);
                });
            }
        }

        public void Dispose()
        {
            // Removes exactly the two handlers added in the constructor. The repeater's ItemTapped
            // handler stays attached.
            core.ActiveWorkspace.ClientMessageRemoved -= ActiveWorkspace_ClientMessageRemoved;
            core.ActiveWorkspace.ClientMessageUpdated -= ActiveWorkspace_ClientMessageUpdated;
        }

        #endregion Methods
    }
}
