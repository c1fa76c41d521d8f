/*
 * Chooses how a firmware file appears in a list. Files whose content is already downloaded get a
 * layout that can trigger an upgrade and, optionally, a removal. Other files get a layout with a
 * visible download button. Both templates are built once in the constructor on top of the shared
 * layout from SetupTemplate, which binds name, versions and description. The commands passed in
 * are captured by the template factories and run against the item the cell is bound to.
 */
using SharedUI;
using SharedUI.Controls;
using SharedUI.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Model;
using QuabeLio.CustomControls.Layouts;
using QuabeLio.ValueConverters;
using Xamarin.Forms;
using SharedResources.AutomationIds;

namespace QuabeLio.CustomControls.DataTemplates
{
    public class FirmwareTemplateSelector : DataTemplateSelector
    {

        public FirmwareTemplateSelector(
            Command downloadCommand,
            Command removeCommand = null,
            Command performUpgradeCommand = null
            )
        {
            // The factory runs for every cell the list creates, so each cell gets its own layout
            // and its own click handlers.
            DownloadedFirmwareDataTemplate = new DataTemplate(() =>
            {
                var itemTemplate = SetupTemplate();
                itemTemplate.SetAutomationBindingWithName("Name", AutomationIds.HomeCare.Locksmith.FirmwarePage.DownloadedTemplate);

                if (performUpgradeCommand != null)
                {
                    itemTemplate.Command = performUpgradeCommand;
                    // Binding to "." makes the whole FirmwareFile the command parameter, not one
                    // of its properties.
                    itemTemplate.SetBinding(CommandGridLayout.CommandParameterProperty, ".");
                }

                // With no remove command the button is hidden, and the null-conditional call in
                // the handler makes a click do nothing.
                itemTemplate.RemoveButton.IsVisible = removeCommand != null;
                itemTemplate.RemoveButton.SetAutomationBindingWithName("Name", AutomationIds.HomeCare.Locksmith.HandleFirmwarePage.DeleteButton);
                itemTemplate.RemoveButton.Clicked += (o, data) =>
                {
                    // BindingContext is read at click time, so the command receives the item the
                    // cell shows when clicked, not when the cell was created.
                    removeCommand?.Execute(itemTemplate.BindingContext);
                };

                return itemTemplate;
            });

            FirmwareToDownloadDataTemplate = new DataTemplate(() =>
            {
                var itemTemplate = SetupTemplate();
                itemTemplate.SetAutomationBindingWithName("Name", AutomationIds.HomeCare.Locksmith.FirmwarePage.ToDownloadTemplate);
                itemTemplate.DownloadButton.IsVisible = true;
                itemTemplate.DownloadButton.SetAutomationBindingWithName("Name", AutomationIds.HomeCare.Locksmith.FirmwarePage.DownloadButton);
                itemTemplate.DownloadButton.Clicked += (o, data) =>
                {
                    // Here downloadCommand is called without a null check, so a selector that
                    // shows undownloaded files needs a real command.
                    downloadCommand.Execute(itemTemplate.BindingContext);
                };
                itemTemplate.SetBinding(CommandGridLayout.CommandParameterProperty, ".");
                return itemTemplate;
            });
        }

        private readonly DataTemplate DownloadedFirmwareDataTemplate;
        private readonly DataTemplate FirmwareToDownloadDataTemplate;

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is FirmwareFile firmware)
            {
                if (firmware.HasDownloadedContent)
                {
                    return DownloadedFirmwareDataTemplate;
                }
                return FirmwareToDownloadDataTemplate;
            }
            // Any item that is not a FirmwareFile gets an empty template.
            return new DataTemplate();
        }

        private FirmwareTemplate SetupTemplate()
        {
            var layout = new FirmwareTemplate();
            // Both version labels bind the same Name path; the category given to each converter
            // instance decides which version is shown.
            layout.Versions.ApplicationVersion.SetBinding(
                Label.TextProperty,
                new Binding("Name",
                converter: new FirmwareVersionValueConverter(FirmwareHelpers.FirmwareVersionCategory.Application), converterParameter: this));
            layout.Versions.BootloaderVersion.SetBinding(
                Label.TextProperty,
                new Binding("Name",
                converter: new FirmwareVersionValueConverter(FirmwareHelpers.FirmwareVersionCategory.Bootloader), converterParameter: this));
            layout.Name.SetBinding(Label.TextProperty, "Name");
            // Description and content type are joined on one line. For example, Description "Lock"
            // and ContentType "Full" show as "Lock (Full)".
            var bindings = new MultiBinding
            {
                Bindings =
                {
                    new Binding("Description"),
                    new Binding("ContentType")
                },
                StringFormat = "{0} ({1})"
            };
            layout.Description.SetBinding(Label.TextProperty, bindings);
            return layout;
        }
    }
}
