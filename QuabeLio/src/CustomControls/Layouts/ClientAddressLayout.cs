/*
 * Builds a horizontal row for one client address, with a column of text lines on the left and a 48
 * by 48 icon on the right. The constructor reads the given address once. It adds a localized title
 * looked up from the address type, then one small label for each address part that is present.
 * Only the icon responds to taps; a tap runs the command, which raises OnClick with the address as
 * the parameter, so listeners must subscribe to OnClick to react.
 */
using SharedUI;
using SharedUI.Helpers;
using DalviDex.AssistedLiving.Model;
using System;
using Xamarin.Forms;

namespace QuabeLio.CustomControls.Layouts
{
    public class ClientAddressLayout: StackLayout
    {
        internal Label Title { get; private set; }
        /// <summary>
        /// Assigning Address after construction changes neither the labels nor the tap parameter,
        /// because both were built from the object passed to the constructor.
        /// </summary>
        internal ClientAddress Address { get; set; }
        internal Image Icon { get; private set; }
        public event EventHandler<TappedEventArgs> OnClick;

        public ClientAddressLayout(ClientAddress clientAddress)
        {
            Address = clientAddress;
            // The constructor reads members of clientAddress from here on, so it must not be null;
            // a null MainAddress is replaced by an empty string before it is formatted into the
            // automation id.
            this.SetAutomationId(string.Format(SharedResources.AutomationIds.AutomationIds.HomeCare.CommonHomeCare.ClientAddressLayout.Layout, Address.MainAddress ?? string.Empty));

            Orientation = StackOrientation.Horizontal;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            Padding = SharedResources.Styles.SharedStyles.GetThickness16(true, false, true, false);

            StackLayout addressData = new StackLayout()
            {
                BackgroundColor = SharedResources.Styles.SharedStyles.BackgroundColor,
                Padding = SharedResources.Styles.SharedStyles.GetThickness08(false, false, true, false),
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // The resource key is "AddressType" plus the text of the address type, so a type whose
            // text is "Home" looks up "AddressTypeHome"; ResourceManager.GetString returns null
            // when the key is absent.
            string s = SharedResources.Resources.SharedResource.ResourceManager.GetString("AddressType" + Address.AddressType.ToString(), SharedResources.Resources.SharedResource.Culture);

            Title = SharedControls.GetLabel(s, NamedSize.Medium, 0, SharedResources.Styles.SharedStyles.RenritoBlue);
            Title.HorizontalOptions = LayoutOptions.FillAndExpand;
            addressData.Children.Add(Title);

            if (!string.IsNullOrEmpty(Address.CareOf))
            {
                addressData.Children.Add(SharedControls.GetLabel(string.Format("c/o {0}", Address.CareOf), NamedSize.Small));
            }
            if (!string.IsNullOrEmpty(Address.MainAddress))
            { 
                addressData.Children.Add(SharedControls.GetLabel(Address.MainAddress, NamedSize.Small)); 
            }

            // Zip code and city share one line, so if only one is set the line keeps a stray
            // space; for example, zip "12345" with a null city gives "12345 ".
            if (!string.IsNullOrEmpty(Address.ZipCode) || !string.IsNullOrEmpty(Address.City))
            { 
                addressData.Children.Add(SharedControls.GetLabel($"{Address.ZipCode} {Address.City}", NamedSize.Small));
            }

            if (!string.IsNullOrEmpty(Address.DoorCode))
            { 
                addressData.Children.Add(SharedControls.GetLabel($"{SharedResources.Resources.SharedResource.TextDoorCode}: {Address.DoorCode}", NamedSize.Small));
            }

            addressData.Children.Add(SharedControls.GetSpacerSmall());
            Children.Add(addressData);
            
            // The gesture recognizer below is attached only to this icon, so taps on the text
            // column do not raise OnClick.
            Icon = new Image() { HeightRequest = 48, WidthRequest = 48, Source = SharedControls.LoadIconAsSource("\ue96c", SharedResources.Styles.SharedStyles.RenritoBlue, 24.0) };
            Children.Add(Icon);

            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer()
            {
                Command = new Command(Tapped_Command),
                CommandParameter = Address
            };
            Icon.GestureRecognizers.Add(tapGestureRecognizer);
        }

        /// <summary>
        /// The item is the command parameter fixed at construction, and the null-conditional call
        /// skips the event when no handler is attached.
        /// </summary>
        private void Tapped_Command(object item)
        {
            OnClick?.Invoke(this, new TappedEventArgs(item));
        }
    }
}
