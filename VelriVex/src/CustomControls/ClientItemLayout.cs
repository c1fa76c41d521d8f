/*
 * Builds one list row for a resident: a thin coloured strip on the left, then an information
 * segment with the name and a set of status icons. Everything is wired by binding, so the row
 * fills in from whatever ClientItem becomes its binding context. The constructor decides once,
 * from three permission objects, which icon groups exist, and each icon's visibility is bound to a
 * ClientItem flag. Tapping the segment runs the supplied command with the whole item as its
 * parameter.
 */
using Xamarin.Forms;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.DigitalKey.Authorization;
using DalviDex.AssistedLiving.TimeAndAttendance.Authorization;
using DalviDex.AssistedLiving.DigitalKey.Workspace;
using SharedResources.AutomationIds;
using VelriVex.CustomControls.Repeaters.ClientsRepeater;
using SharedUI;
using SharedUI.Controls;
using SharedUI.Controls.InformationSegments;
using SharedUI.Helpers;
using SharedResources.Styles;
using VelriVex.CustomControls.BindingConverters;

namespace VelriVex.CustomControls
{
    /// <summary>
    /// Horizontal row for one resident: a colored vertical strip followed by the name with status
    /// icons, bound to a ClientItem.
    /// </summary>
    public class ClientItemLayout : StackLayout
    {
        /// <summary>
        /// Permission flags are read only here, so a row keeps the icon set it was built with. Each
        /// authorization object is dereferenced, so a null one throws.
        /// </summary>
        public ClientItemLayout( Command OnClickCommand,
            IAssistedLivingAuthorization authorization, IDigitalKeyAuthorization digitalKeyAuthorization, ITimeAndAttendanceAuthorization timeAndAttendanceAuthorization)
        {            
            Orientation = StackOrientation.Horizontal;
            // Zero spacing makes the strip sit flush against the segment.
            Spacing = 0;

            // Starts with empty text and no icons. The name comes from the binding below, and each
            // permitted group appends its icons.
            var iconLayout = new InformationSegmentWithMultipleIcons(string.Empty, new Image[0])
            {
                Command = OnClickCommand
            };
            // The path "." binds the parameter to the binding context itself, so the command
            // receives the tapped row's ClientItem rather than one of its properties.
            iconLayout.SetBinding(CommandGridLayout.CommandParameterProperty, ".");
            iconLayout.SetAutomationBindingWithName("TestAutomationId");
            iconLayout.Information.SetBinding(Label.TextProperty, nameof(ClientItem.Name));

            // Transparent and 8 units wide at first; the binding below recolours it from the worst
            // lock battery status through the converter.
            var lineVertical = SharedControls.GetLineVertical(color: Color.Transparent, width: 8);
            lineVertical.SetBinding(BoxView.ColorProperty,nameof(ClientItem.WorstLockBatteryStatus), converter: new BatteryStatusFrameColorConverter());

            // Only an explicit true enables the group; any other value leaves these icons out of
            // the row entirely.
            if (digitalKeyAuthorization.Permissions.IsDigitalKeyManagementEnabled == true)
            {
                Image batteryStatusIcon = SharedControls.LoadIconAsImage("\uE90C", SharedStyles.TomatoRed, 24);
                batteryStatusIcon.SetAutomationBindingWithName("BatteryStatusIconTestAutomationId");
                // The battery icon has two bindings. Visibility follows ShowBatteryStatus, and the
                // converter replaces its image based on WorstLockBatteryStatus, in the same red
                // the icon was loaded with.
                batteryStatusIcon.SetBinding(VisualElement.IsVisibleProperty, nameof(ClientItem.ShowBatteryStatus));
                batteryStatusIcon.SetBinding(Image.SourceProperty, nameof(ClientItem.WorstLockBatteryStatus), converter: new BatteryStatusImageConverter(SharedStyles.TomatoRed));

                Image locationIcon = SharedControls.LoadIconAsImage("\uE902" ,SharedStyles.PidgeonGray, 24);
                locationIcon.SetBinding(VisualElement.IsVisibleProperty, nameof(ClientItem.HasLocation));
                Image lockIcon = SharedControls.LoadIconAsImage("\uE905", SharedStyles.PidgeonGray, 24);
                lockIcon.SetBinding(VisualElement.IsVisibleProperty, nameof(ClientItem.HasLock));
                Image keySafeIcon = SharedControls.LoadIconAsImage("\uE903", SharedStyles.PidgeonGray, 24);
                keySafeIcon.SetBinding(VisualElement.IsVisibleProperty, nameof(ClientItem.HasKeysafe));
                Image keySafeMedicalIcon = SharedControls.LoadIconAsImage("\uE907", SharedStyles.PidgeonGray, 24);
                keySafeMedicalIcon.SetBinding(VisualElement.IsVisibleProperty, nameof(ClientItem.HasMedicalCabinet));

                // Icons are handed to the segment in this sequence. The three permission blocks
                // run in a fixed order: digital key, then time and attendance, then messages.
                iconLayout.AddIcon(batteryStatusIcon);
                iconLayout.AddIcon(locationIcon);
                iconLayout.AddIcon(lockIcon);
                iconLayout.AddIcon(keySafeIcon);
                iconLayout.AddIcon(keySafeMedicalIcon);
            }
            // This check is independent of the block above, so any combination of groups can
            // appear, including none.
            if (timeAndAttendanceAuthorization.Permissions.IsTimeAndAttendanceEnabled == true)
            {
                Image nfcIcon = SharedControls.LoadIconAsImage("\uE904", SharedStyles.PidgeonGray, 24);
                nfcIcon.SetBinding(VisualElement.IsVisibleProperty, nameof(ClientItem.HasNfc));
                Image bluetoothIcon = SharedControls.LoadIconAsImage("\uE901", SharedStyles.PidgeonGray, 24);
                bluetoothIcon.SetBinding(VisualElement.IsVisibleProperty, nameof(ClientItem.HasBluetoothButton));
                Image qrIcon = SharedControls.LoadIconAsImage("\uE906", SharedStyles.PidgeonGray, 24);
                qrIcon.SetBinding(VisualElement.IsVisibleProperty, nameof(ClientItem.HasQRCode));

                iconLayout.AddIcon(nfcIcon);
                iconLayout.AddIcon(bluetoothIcon);
                iconLayout.AddIcon(qrIcon);
            }
            if (authorization.Permissions.EnableClientMessages == true)
            {
                Image messageIcon = SharedControls.LoadIconAsImage("\uE946", SharedStyles.PidgeonGray, 24);
                messageIcon.SetBinding(VisualElement.IsVisibleProperty, nameof(ClientItem.HasMessages));
                // Unlike the others, this icon's image changes with AnyMessageUnread through
                // MessageIconConverter, while HasMessages decides whether it shows at all.
                messageIcon.SetBinding(Image.SourceProperty, nameof(ClientItem.AnyMessageUnread), converter: new MessageIconConverter());
                messageIcon.SetAutomationBindingWithName("ClientMessageIconTestAutomationId");

                iconLayout.AddIcon(messageIcon);
            }

            // The strip is added first so it sits at the left edge of the horizontal row.
            Children.Add(lineVertical);
            Children.Add(iconLayout);
        }
    }
}
