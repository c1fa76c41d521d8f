/*
 * Builds a scrollable page with two lists of firmware files taken from the view model: files
 * already downloaded, each row with a remove button that may be hidden, and files available to
 * download, each row with a download button. The constructor stacks an empty layout, then a header
 * and a repeater for each list, inside one ScrollView that is added to TopLayout. The repeaters
 * show no rows until InitializePage sets the view model's two collections as their ItemsSource, so
 * that call must come before any items appear. A button tap passes the tapped row's bound file to
 * the view model's remove or download command.
 */
using SharedCore.Logging;
using SharedResources;
using SharedResources.AutomationIds;
using SharedResources.Styles;
using SharedUI;
using SharedUI.Controls.Repeaters.RepeaterView;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Pages;
using System.Threading.Tasks;
using Xamarin.Forms;
using DalviDex.AssistedLiving.DigitalKey.Helpers;
using VelriVex.CustomControls;
using QuabeLio.CustomControls.Layouts;
using QuabeLio.ValueConverters;
using QuabeLio.Viewmodels.Locksmith;

namespace QuabeLio.Pages.LockSmith
{
	internal class LockSmithHandleFirmwarePage : AbstractRenritoPage
	{
		private const string DEBUG_TAG = "LockSmithHandleFirmwarePage";
		public LockSmithHandleFirmwarePage(INavigationService navigation, LocksmithHandleFirmwareViewModel viewModel) : base(navigation, viewModel)
		{
			// The view model is stored first because the title, automation id and both list
			// headers are read from it.
			HandleFirmwareViewModel = viewModel;

			PageTitle = HandleFirmwareViewModel.Title;
			this.SetAutomationId(HandleFirmwareViewModel.PageAutomationId);

			// The same glyph is loaded twice, in blue for the focused state and in gray for the
			// unfocused state.
			FocusedIconImageSource = SharedControls.LoadIconAsSource("\ue955", SharedStyles.RenritoBlue);
			UnfocusedIconImageSource = SharedControls.LoadIconAsSource("\ue955", SharedStyles.PidgeonGray);

			// This layout is added first, so it sits above both lists; nothing in this class adds
			// children to it.
			currentInstallationStackLayout = new StackLayout
			{
				BackgroundColor = SharedStyles.BackgroundColor
			};
			var scrollViewContentLayout = new StackLayout();
			scrollViewContentLayout.Children.Add(currentInstallationStackLayout);

			// downloaded firmwares
			var lblDownloadedFirmwares = SharedControls.GetHeaderLabel(viewModel.DownloadedFirmwares.Name);
			// The header text is the collection's Name, and the same name is put into the
			// automation id format, so the two headers get different ids.
			lblDownloadedFirmwares.BackgroundColor = SharedStyles.BackgroundGrayColor;
			lblDownloadedFirmwares.SetAutomationId(string.Format(AutomationIds.HomeCare.Locksmith.HandleFirmwarePage.FirmwareListHeader, viewModel.DownloadedFirmwares.Name));
			scrollViewContentLayout.Children.Add(lblDownloadedFirmwares);

			downloadedFirmwaresList = new RepeaterView<DalviDex.AssistedLiving.DigitalKey.Model.FirmwareFile>
			{
				BackgroundColor = SharedStyles.BackgroundGrayColor,
				Spacing = 1,
				ItemTemplate = new DataTemplate(() =>
				{
					// The factory runs once per row, so each row gets its own template and its own
					// click handlers.
					var template = new FirmwareTemplate();

					// Both version labels bind to the file's Name. The converter, set to the
					// application or bootloader category, turns that name into the label text and
					// receives this page as its parameter.
					template.Versions.ApplicationVersion.SetBinding(Label.TextProperty, new Binding("Name", converter: new FirmwareVersionValueConverter(FirmwareHelpers.FirmwareVersionCategory.Application), converterParameter: this));
					template.Versions.BootloaderVersion.SetBinding(Label.TextProperty, new Binding("Name", converter: new FirmwareVersionValueConverter(FirmwareHelpers.FirmwareVersionCategory.Bootloader), converterParameter: this));
					template.Name.SetBinding(Label.TextProperty, nameof(DalviDex.AssistedLiving.DigitalKey.Model.FirmwareFile.Name));

					// Description and ContentType are joined, so a Description of "A" and a
					// ContentType of "B" show as "A (B)".
					var multiBinding = new MultiBinding() { StringFormat = "{0} ({1})" };
					multiBinding.Bindings.Add(new Binding(nameof(DalviDex.AssistedLiving.DigitalKey.Model.FirmwareFile.Description)));
					multiBinding.Bindings.Add(new Binding(nameof(DalviDex.AssistedLiving.DigitalKey.Model.FirmwareFile.ContentType)));
					template.Description.SetBinding(Label.TextProperty, multiBinding);

					// The row's automation id is built from the file's Name, which gives each row
					// its own id.
					template.SetAutomationBindingWithName(nameof(DalviDex.AssistedLiving.DigitalKey.Model.FirmwareFile.Name), AutomationIds.HomeCare.Locksmith.FirmwarePage.DownloadedTemplate);

					// Visibility is copied once, when the row is built, and is not bound, so a
					// later change to ShowRemoveButton affects only rows built after it.
					template.RemoveButton.IsVisible = viewModel.ShowRemoveButton;
					template.RemoveButton.Clicked += (object sender, object data) =>
					{
						// The row's BindingContext is the file the row shows, so the command is
						// told which file to remove.
						viewModel.RemoveFirmwareCommand.Execute(template.BindingContext);
					};
					template.RemoveButton.SetAutomationBindingWithName(nameof(DalviDex.AssistedLiving.DigitalKey.Model.FirmwareFile.Name), AutomationIds.HomeCare.Locksmith.HandleFirmwarePage.DeleteButton);

					return template;
				})
			};
			downloadedFirmwaresList.SetAutomationId(AutomationIds.HomeCare.Locksmith.HandleFirmwarePage.FirmwareList);

			scrollViewContentLayout.Children.Add(downloadedFirmwaresList);

			var lblFirmwaresToDownload = SharedControls.GetHeaderLabel(viewModel.FirmwaresToDownload.Name);
			lblFirmwaresToDownload.BackgroundColor = SharedStyles.BackgroundGrayColor;
			lblFirmwaresToDownload.SetAutomationId(string.Format(AutomationIds.HomeCare.Locksmith.HandleFirmwarePage.FirmwareListHeader, viewModel.FirmwaresToDownload.Name));
			scrollViewContentLayout.Children.Add(lblFirmwaresToDownload);

			firmwaresToDownloadList = new RepeaterView<DalviDex.AssistedLiving.DigitalKey.Model.FirmwareFile>
			{
				BackgroundColor = SharedStyles.BackgroundGrayColor,
				Spacing = 1,
				ItemTemplate = new DataTemplate(() =>
				{
					var template = new FirmwareTemplate();

					template.Versions.ApplicationVersion.SetBinding(Label.TextProperty, new Binding("Name", converter: new FirmwareVersionValueConverter(FirmwareHelpers.FirmwareVersionCategory.Application), converterParameter: this));
					template.Versions.BootloaderVersion.SetBinding(Label.TextProperty, new Binding("Name", converter: new FirmwareVersionValueConverter(FirmwareHelpers.FirmwareVersionCategory.Bootloader), converterParameter: this));
					template.Name.SetBinding(Label.TextProperty, nameof(DalviDex.AssistedLiving.DigitalKey.Model.FirmwareFile.Name));

					var multiBinding = new MultiBinding() { StringFormat = "{0} ({1})" };
					multiBinding.Bindings.Add(new Binding(nameof(DalviDex.AssistedLiving.DigitalKey.Model.FirmwareFile.Description)));
					multiBinding.Bindings.Add(new Binding(nameof(DalviDex.AssistedLiving.DigitalKey.Model.FirmwareFile.ContentType)));
					template.Description.SetBinding(Label.TextProperty, multiBinding);

					template.SetAutomationBindingWithName(nameof(DalviDex.AssistedLiving.DigitalKey.Model.FirmwareFile.Name), AutomationIds.HomeCare.Locksmith.FirmwarePage.ToDownloadTemplate);

					// In this list the download button is shown on every row.
					template.DownloadButton.IsVisible = true;
					template.DownloadButton.Clicked += (object sender, object data) =>
					{
						viewModel.DownloadFirmwareCommand.Execute(template.BindingContext);
					};
					template.DownloadButton.SetAutomationBindingWithName(nameof(DalviDex.AssistedLiving.DigitalKey.Model.FirmwareFile.Name), AutomationIds.HomeCare.Locksmith.HandleFirmwarePage.DownloadButton);

					return template;
				})
			};
			// The suffix keeps this list's automation id apart from the downloaded list's id.
			firmwaresToDownloadList.SetAutomationId(AutomationIds.HomeCare.Locksmith.HandleFirmwarePage.FirmwareList + "ToDownload");

			scrollViewContentLayout.Children.Add(firmwaresToDownloadList);

			// Both lists and their headers share one ScrollView, so they scroll as a single
			// column.
			TopLayout.Children.Add(new ScrollView { Content = scrollViewContentLayout });

			// The binding context is set last, after every binding has been declared.
			BindingContext = HandleFirmwareViewModel;
		}


		public LocksmithHandleFirmwareViewModel HandleFirmwareViewModel { get; }
		protected readonly StackLayout currentInstallationStackLayout;
		private readonly RepeaterView<DalviDex.AssistedLiving.DigitalKey.Model.FirmwareFile> firmwaresToDownloadList;
		/// <summary>
		/// Unlike the other list, this field is not readonly.
		/// </summary>
		protected RepeaterView<DalviDex.AssistedLiving.DigitalKey.Model.FirmwareFile> downloadedFirmwaresList;

		public override Task InitializePage()
		{
			Logger.Info(DEBUG_TAG, $"Page is initializing");

			// Assigning the collections here, not in the constructor, is what fills the lists with
			// rows.
			downloadedFirmwaresList.ItemsSource = HandleFirmwareViewModel.DownloadedFirmwares;
			firmwaresToDownloadList.ItemsSource = HandleFirmwareViewModel.FirmwaresToDownload;

			return Task.CompletedTask;
		}
	}
}
