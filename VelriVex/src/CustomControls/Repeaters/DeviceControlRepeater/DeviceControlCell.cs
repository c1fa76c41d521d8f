/*
 * Builds a list cell that shows one DeviceControlItem: it creates a DeviceControlTemplate and
 * binds its labels, its battery, wake-up and door-information rows, its button visibility, enabled
 * state and grid columns to properties of the item. Button clicks go up to the owning
 * DeviceControlRepeater. Each click handler walks from the tapped button through its Grid and the
 * template to the repeater, and hands over the template and the item; if that chain or the context
 * doesn't match, it logs a warning. OnBindingContextChanged copies the cell's context onto the
 * template, and the bindings resolve against that context. Two converters turn a LockWakeUpType
 * into the icon and the text for the wake-up row.
 */
namespace VelriVex.CustomControls.Repeaters.DeviceControlRepeater
{
  using SharedResources.Styles;
  using System;
  using System.Globalization;
  using DalviDex.AssistedLiving.DigitalKey.Extensions;
  using DalviDex.AssistedLiving.DigitalKey.Model;
  using VelriVex.CustomControls.BindingConverters;
  using Xamarin.Forms;
  using SharedUI;
  using SharedUI.Helpers;
  using SharedCore.Logging;

  public class DeviceControlCell : ViewCell
  {
    /// <summary>
    /// Tag passed to Logger.Warn when a click can't be routed to the repeater.
    /// </summary>
    private const string DEBUG_TAG = nameof(DeviceControlCell);

    public DeviceControlCell()
    {
      // The template and its handlers are set up once per cell; later items reach it only through
      // binding context changes, so every value shown must come from a binding, not from code run
      // here.
      var view = new DeviceControlTemplate();
      view.UnlockButton.Clicked += this.UnlockButton_Clicked;
      view.LockButton.Clicked += this.LockButton_Clicked;
      view.ArrivalButton.Clicked += this.ArrivalButton_Clicked;
      view.DepartureButton.Clicked += this.DepartureButton_Clicked;

      // Automation test
      view.UnlockButton.SetAutomationBinding(new Binding(nameof(DeviceControlItem.UnlockButtonTestAutomationId), BindingMode.OneTime));
      // OneTime bindings take the automation id from the item when the context is applied and
      // ignore later property change notifications.
      view.LockButton.SetAutomationBinding(new Binding(nameof(DeviceControlItem.LockButtonTestAutomationId), BindingMode.OneTime));
      view.ArrivalButton.SetAutomationBinding(new Binding(nameof(DeviceControlItem.ArriveButtonTestAutomationId), BindingMode.OneTime));
      view.DepartureButton.SetAutomationBinding(new Binding(nameof(DeviceControlItem.DepartureButtonTestAutomationId), BindingMode.OneTime));
      
      view.HeaderLabel.SetBinding(Label.TextProperty, nameof(DeviceControlItem.Header));
      view.HeaderLabel.SetAutomationBinding(new Binding(nameof(DeviceControlItem.HeaderTestAutomationId), BindingMode.OneTime));
      view.DescriptionLabel.SetBinding(Label.TextProperty, nameof(DeviceControlItem.Description));
      view.DescriptionLabel.SetAutomationBinding(new Binding(nameof(DeviceControlItem.DescriptionTestAutomationId), BindingMode.OneTime));
      // Header, description and separator line are shown or hidden on their own, each by its own
      // flag on the item.
      view.HeaderLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(DeviceControlItem.HeaderVisible));
      view.DescriptionLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(DeviceControlItem.DescriptionVisible));
      view.HeaderLine.SetBinding(VisualElement.IsVisibleProperty, nameof(DeviceControlItem.HeaderLineVisible));

      view.BatteryStatusLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(DeviceControlItem.ShowBatteryStatus));
      view.BatteryStatusLayout.SetAutomationBinding(new Binding(nameof(DeviceControlItem.ShowBatteryStatusTestAutomationId), BindingMode.OneTime));
      // The battery image and the battery label both read LastKnownBatteryStatus, each through its
      // own converter, so a single property change updates both.
      view.BatteryStatusImage.SetBinding(
        Image.SourceProperty,
        new Binding(
          nameof(DeviceControlItem.LastKnownBatteryStatus),
          converter: new BatteryStatusImageConverter(SharedStyles.SnowWhite)));
      view.BatteryStatusLabel.SetBinding(
        Label.TextProperty,
        new Binding(
          nameof(DeviceControlItem.LastKnownBatteryStatus),
          converter: new BatteryStatusTextConverter(BatteryStatusTextConverter.TextMode.Lock)));

      view.WakeUpLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(DeviceControlItem.ShowWakeUpInformation));
      view.WakeUpLayout.SetAutomationBinding(new Binding(nameof(DeviceControlItem.WakeUpTestAutomationId), BindingMode.OneTime));
      // WakeUpTypeTextConverter and WakeUpTypeImageConverter, defined below, turn the same
      // WakeUpType value into the label text and the icon.
      view.WakeUpLabel.SetBinding(
        Label.TextProperty,
        nameof(DeviceControlItem.WakeUpType),
        converter: new WakeUpTypeTextConverter());
      view.WakeUpImage.SetBinding(
        Image.SourceProperty,
        nameof(DeviceControlItem.WakeUpType),
        converter: new WakeUpTypeImageConverter());

      view.LiftHandleBeforeLockingLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(DeviceControlItem.ShowLiftDoorHandleBeforeLockingInformation));
      view.LiftHandleBeforeLockingLayout.SetAutomationBinding(new Binding(nameof(DeviceControlItem.LiftHandleBeforeLockingTestAutomationId), BindingMode.OneTime));

      view.SluggishDoorLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(DeviceControlItem.ShowSluggishDoorInformation));
      view.SluggishDoorLayout.SetAutomationBinding(nameof(DeviceControlItem.SluggishDoorTestAutomationId), null);

      view.UnlockButton.SetBinding(VisualElement.IsVisibleProperty, nameof(DeviceControlItem.UnlockButtonVisible));
      // nameof only supplies the string "IsEnabled"; the path resolves against the button's
      // inherited binding context, the DeviceControlItem, not against the cell.
      view.UnlockButton.SetBinding(RenritoImageButton.IsEnabledProperty, nameof(this.IsEnabled));
      view.LockButton.SetBinding(VisualElement.IsVisibleProperty, nameof(DeviceControlItem.LockButtonVisible));
      view.LockButton.SetBinding(RenritoImageButton.IsEnabledProperty, nameof(this.IsEnabled));
      view.ArrivalButton.SetBinding(VisualElement.IsVisibleProperty, nameof(DeviceControlItem.AllowArrivalRegistration));
      view.ArrivalButton.SetBinding(RenritoImageButton.IsEnabledProperty, nameof(this.IsEnabled));
      view.DepartureButton.SetBinding(VisualElement.IsVisibleProperty, nameof(DeviceControlItem.AllowDepartureRegistration));
      view.DepartureButton.SetBinding(RenritoImageButton.IsEnabledProperty, nameof(this.IsEnabled));

      // The item supplies the column definitions for both button grids, and the column spans that
      // follow, so the item decides how the visible buttons share each row.
      view.LayoutClientLockButtons.SetBinding(
        Grid.ColumnDefinitionsProperty,
        new Binding(nameof(DeviceControlItem.LockControlColumnDefinitions)));
      view.RegisterButtonsLayout.SetBinding(
        Grid.ColumnDefinitionsProperty,
        new Binding(nameof(DeviceControlItem.RegistrationColumnDefinitions)));
      view.ArrivalButton.SetBinding(
        Grid.ColumnSpanProperty,
        nameof(DeviceControlItem.ArrivalRegistrationButtonSpan));
      view.DepartureButton.SetBinding(
        Grid.ColumnSpanProperty,
        nameof(DeviceControlItem.DepartureRegistrationButtonSpan));
      view.UnlockButton.SetBinding(
        Grid.ColumnSpanProperty,
        nameof(DeviceControlItem.UnlockButtonSpan));
      view.LockButton.SetBinding(
        Grid.ColumnSpanProperty,
        nameof(DeviceControlItem.LockButtonSpan));
      view.RegisterButtonsLayout.SetBinding(
        VisualElement.IsVisibleProperty,
        nameof(DeviceControlItem.RegistrationButtonsLayoutVisible));
      // View is assigned before its own automation binding is set, because that binding is applied
      // to the assigned View.
      this.View = view;
      this.View.SetAutomationBinding(new Binding(nameof(DeviceControlItem.TestAutomationId), BindingMode.OneTime));
    }

    /// <summary>
    /// Called when [unlock button clicked].
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="data">The data.</param>
    private void UnlockButton_Clicked(object sender, object data)
    {
      // Routing needs this exact tree: the button sits directly in a Grid, that Grid directly in
      // the template, and the template directly in the repeater, with a DeviceControlItem as the
      // template's context. If any level has another type, the whole condition is false.
      if (sender is RenritoImageButton button &&
          button.Parent is Grid buttonLayout &&
          buttonLayout.Parent is DeviceControlTemplate view &&
          view.Parent is DeviceControlRepeater parent &&
          view.BindingContext is DeviceControlItem item)
      {
        // The repeater gets both the template and the item, so it knows which row was tapped and
        // what data belongs to it.
        parent.OnUnlockEvent(view, item);
      }
      else
      {
        // The click is dropped; only this warning records that it happened.
        Logger.Warn(DEBUG_TAG, "Tapping unlock button failed!", null);
      }
    }

    /// <summary>
    /// Called when [lock button clicked].
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="data">The data.</param>
    private void LockButton_Clicked(object sender, object data)
    {
      // Same parent-chain walk as the unlock handler, ending in the repeater's lock handling.
      if (sender is RenritoImageButton button &&
          button.Parent is Grid buttonLayout &&
          buttonLayout.Parent is DeviceControlTemplate view &&
          view.Parent is DeviceControlRepeater parent &&
          view.BindingContext is DeviceControlItem item)
      {
        // Forwards to the repeater with the row's template and item.
        parent.OnLockEvent(view, item);
      }
      else
      {
        Logger.Warn(DEBUG_TAG, "Tapping lock button failed!", null);
      }
    }

    /// <summary>
    /// Called when [arrival button clicked].
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="data">The data.</param>
    private void ArrivalButton_Clicked(object sender, object data)
    {
      // Same parent-chain walk, used for arrival registration.
      if (sender is RenritoImageButton button &&
          button.Parent is Grid buttonLayout &&
          buttonLayout.Parent is DeviceControlTemplate view &&
          view.Parent is DeviceControlRepeater parent &&
          view.BindingContext is DeviceControlItem item)
      {
        // Forwards to the repeater with the row's template and item.
        parent.OnArrivalEvent(view, item);
      }
      else
      {
        Logger.Warn(DEBUG_TAG, "Tapping arrival button failed!", null);
      }
    }

    /// <summary>
    /// Called when [departure button clicked].
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="data">The data.</param>
    private void DepartureButton_Clicked(object sender, object data)
    {
      // Same parent-chain walk, used for departure registration.
      if (sender is RenritoImageButton button &&
          button.Parent is Grid buttonLayout &&
          buttonLayout.Parent is DeviceControlTemplate view &&
          view.Parent is DeviceControlRepeater parent &&
          view.BindingContext is DeviceControlItem item)
      {
        // Forwards to the repeater with the row's template and item.
        parent.OnDepartureEvent(view, item);
      }
      else
      {
        Logger.Warn(DEBUG_TAG, "Tapping departure button failed!", null);
      }
    }

    /// <summary>
    /// Called when [binding context changed].
    /// </summary>
    protected override void OnBindingContextChanged()
    {
      // The template's context is assigned before the base call, which raises
      // BindingContextChanged. Subscribers to that event therefore already find the new item on
      // the template, which the click handlers also read.
      this.View.BindingContext = this.BindingContext;
      base.OnBindingContextChanged();
    }
  }

  /// <summary>
  /// <see cref="IValueConverter"/> implementation for converting Wake Up Type (raw value) into
  /// display image.
  /// </summary>
  /// <seealso cref="IValueConverter" />
  internal class WakeUpTypeImageConverter : IValueConverter
  {
    /// <summary>
    /// Converts the specified value.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="targetType">Type of the target.</param>
    /// <param name="parameter">The parameter.</param>
    /// <param name="culture">The culture.</param>
    /// <returns></returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // A missing value gives no image, and the wake-up icon stays empty.
      if (value is null)
      {
        return null;
      }

      // The direct cast expects a boxed LockWakeUpType; a value of another type throws here,
      // whereas the text converter falls back to an empty string.
      LockWakeUpType lockWakeUpType = (LockWakeUpType)value;
      switch (lockWakeUpType)
      {
        // None and any value not listed below both give null, so only Knock and Push show an icon.
        case LockWakeUpType.None:
          return null;
        case LockWakeUpType.Knock:
          // Knock and Push each load their own glyph at icon size 24 through SharedControls.
          return SharedControls.LoadIconAsSource("\uE959", iconSize: 24);
        case LockWakeUpType.Push:
          return SharedControls.LoadIconAsSource("\uE95A", iconSize: 24);
        default:
          return null;
      }
    }

    /// <summary>
    /// Converts the back.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="targetType">Type of the target.</param>
    /// <param name="parameter">The parameter.</param>
    /// <param name="culture">The culture.</param>
    /// <returns></returns>
    /// <exception cref="NotImplementedException"></exception>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Only one-way conversion is supported; any binding that writes back through this converter
      // gets this exception.
      throw new NotImplementedException();
    }
  }

  /// <summary>
  /// <see cref="IValueConverter"/> implementation for converting Wake Up Type (raw value) into
  /// display text.
  /// </summary>
  /// <seealso cref="IValueConverter" />
  internal class WakeUpTypeTextConverter : IValueConverter
  {
    /// <summary>
    /// Converts the specified value.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="targetType">Type of the target.</param>
    /// <param name="parameter">The parameter.</param>
    /// <param name="culture">The culture.</param>
    /// <returns></returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // The pattern match also covers null and values of other types, which go to the else branch.
      if (value is LockWakeUpType type)
      {
        // The description text comes from the GetWakeUpDescription extension on LockWakeUpType.
        return type.GetWakeUpDescription();
      }
      else
      {
        // An empty string gives a blank label instead of null.
        return string.Empty;
      }
    }

    /// <summary>
    /// Converts the back.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="targetType">Type of the target.</param>
    /// <param name="parameter">The parameter.</param>
    /// <param name="culture">The culture.</param>
    /// <returns></returns>
    /// <exception cref="NotImplementedException"></exception>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // As with the image converter, the text can't be converted back into a wake-up type.
      throw new NotImplementedException();
    }
  }
}
