/*
 * Shows a modal page where the user picks a client from a searchable, incrementally loaded list
 * and confirms with a Select button. A two-row grid holds the search bar and list in the
 * stretching row and the button in a fixed 56-unit row. Search text reaches the view model through
 * a TextChanged handler and a two-way binding to ClientsFilter. Selection, loading more clients
 * and confirming are handled by the view model's commands, and the button's colours and border
 * width are bound to view model properties, so the view model controls how it looks.
 * InitializePage only logs.
 */
using System.Threading.Tasks;
using SharedCore;
using SharedCore.Logging;
using SharedResources;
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
using VelriVex.CustomControls;
using QuabeLio.Viewmodels.Locksmith;

namespace QuabeLio.Pages.LockSmith
{
	public class LockSmithSelectClientPage : AbstractRenritoModalPage
	{
		private const string DEBUG_TAG = "LockSmithSelectClientPage";
		private readonly LocksmithSelectClientViewModel locksmithSelectClientViewModel;

		public LockSmithSelectClientPage(INavigationService navigation, LocksmithSelectClientViewModel viewModel) : base(navigation, viewModel)
		{
			locksmithSelectClientViewModel = viewModel;

			this.SetAutomationId(AutomationIds.HomeCare.Locksmith.SelectClientPage.Page);
			Title = SharedResource.TextClients;
			IconImageSource = SharedControls.LoadIconAsSource("\ue92d", SharedStyles.BlueMonday);

			// The first row takes all the height the 56-unit button row leaves free. The gray
			// background shows in the 1-unit gap between the two rows.
			var layout = new Grid
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = SharedStyles.BackgroundGrayColor,
				ColumnSpacing = 0,
				RowSpacing = 1,
				RowDefinitions =
				{
					new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
					new RowDefinition {Height = new GridLength(56, GridUnitType.Absolute)}
				},
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)}
				}
			};

			var contentLayout = new StackLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical,
				Spacing = 0
			};

			var clientsSearchBar = new CustomSearchBar
			{
				HeightRequest = 48
			};
			clientsSearchBar.SetAutomationId(AutomationIds.HomeCare.Locksmith.SelectClientPage.ClientsSearchBar);
			// The text is cleared before the TextChanged handler is attached, so this assignment
			// does not reach the view model.
			clientsSearchBar.Text = string.Empty;
			clientsSearchBar.TextChanged += locksmithSelectClientViewModel.ClientsSearchBar_TextChanged;
			clientsSearchBar.SearchIconFocusedColor = SharedStyles.RenritoBlue;
			// The binding has no source until BindingContext is set at the end. Once it is set, a
			// ClientsFilter value that differs from the empty text replaces it and fires the
			// handler attached above.
			clientsSearchBar.SetBinding(SearchBar.TextProperty, "ClientsFilter", BindingMode.TwoWay);

			var clientsListLayout = new StackLayout();
			clientsListLayout.SetAutomationId(AutomationIds.HomeCare.Locksmith.SelectClientPage.ClientsListLayout);

			// When scrolling brings the end of the list within 5 items, LoadClientsCommand runs to
			// fetch more clients. ItemsSource is assigned directly, not bound, so the list keeps
			// this collection instance.
			var clientsListView = new CollectionView
			{
				BackgroundColor = Color.Transparent,
				VerticalOptions = LayoutOptions.FillAndExpand,
				ItemTemplate = new DataTemplate(() =>
				{
					return new ClientSelectorLayout();
				}),
				SelectionMode = SelectionMode.Single,
				SelectionChangedCommand = locksmithSelectClientViewModel.ChangeSelectionCommand,
				RemainingItemsThreshold = 5,
				RemainingItemsThresholdReachedCommand = locksmithSelectClientViewModel.LoadClientsCommand,
				ItemsSource = locksmithSelectClientViewModel.Clients
			};
			// In Default mode this SelectedItem binding is two-way, so a tapped client is written
			// to SelectedClientItem, alongside ChangeSelectionCommand.
			clientsListView.SetBinding(SelectableItemsView.SelectedItemProperty, "SelectedClientItem", BindingMode.Default);

			clientsListLayout.Children.Add(clientsListView);

			var clientsListContentView = new ContentView
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				Content = clientsListLayout,
				BackgroundColor = SharedStyles.BackgroundGrayColor
			};

			contentLayout.Children.Add(clientsSearchBar);
			contentLayout.Children.Add(clientsListContentView);

			var selectClientButton = new RenritoButton
			{
				Text = SharedResource.ButtonSelect,
				BorderColor = SharedStyles.JackBlack87,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Command = locksmithSelectClientViewModel.SelectClientCommand
			};
			selectClientButton.SetAutomationId(AutomationIds.HomeCare.Locksmith.SelectClientPage.SelectClientButton);
			// These one-way bindings let the view model restyle the button, for example when a
			// client is selected.
			selectClientButton.SetBinding(Button.TextColorProperty, "SelectClientButtonTextColor", BindingMode.OneWay);
			selectClientButton.SetBinding(VisualElement.BackgroundColorProperty, "SelectClientButtonBackgroundColor", BindingMode.OneWay);
			selectClientButton.SetBinding(Button.BorderWidthProperty, "SelectClientButtonBorderWidth", BindingMode.OneWay);

			// Column 0, row 0 holds the search and list; column 0, row 1 holds the button.
			layout.Children.Add(contentLayout, 0, 0);
			layout.Children.Add(selectClientButton, 0, 1);

			Content = layout;

			// The binding context is set only after all bindings exist, so they all resolve
			// against this view model at once.
			BindingContext = locksmithSelectClientViewModel;
		}

		public override Task InitializePage()
		{
			// Nothing is loaded here; the client list is filled by the view model and by the
			// scroll-threshold command.
			Logger.Info(DEBUG_TAG, $"Page is initializing");

			return Task.CompletedTask;
		}

	}
}
