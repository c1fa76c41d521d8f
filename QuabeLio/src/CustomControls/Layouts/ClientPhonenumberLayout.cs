/*
 * Builds a horizontal row for one client phone number, laid out like the address row. The left
 * column holds a localized title for the number type, the number itself and a small spacer, and
 * the right side holds a 48 by 48 icon. Tapping the icon raises OnClick with the phone number
 * object as the parameter.
 */
using SharedUI;
using SharedUI.Helpers;
using System;
using Xamarin.Forms;

namespace QuabeLio.CustomControls.Layouts
{
    internal class ClientPhonenumberLayout : StackLayout
    {
        internal Label Title { get; private set; }
        /// <summary>
        /// Assigning this after construction leaves the shown number and the tap parameter
        /// unchanged, because both were taken from the constructor argument.
        /// </summary>
        internal DalviDex.AssistedLiving.Model.ClientPhoneNumber Phonenumber { get; set; }
        internal Image Icon { get; private set; }
        public event EventHandler<TappedEventArgs> OnClick;

        public ClientPhonenumberLayout(DalviDex.AssistedLiving.Model.ClientPhoneNumber clientPhonenumber)
        {
            Phonenumber = clientPhonenumber;
            // clientPhonenumber is dereferenced here, so the constructor needs a non-null
            // instance.
            this.SetAutomationId(string.Format(SharedResources.AutomationIds.AutomationIds.HomeCare.CommonHomeCare.ClientPhoneNumberLayout.Layout, clientPhonenumber.Number));

            Orientation = StackOrientation.Horizontal;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            Padding = SharedResources.Styles.SharedStyles.GetThickness16(true, false, true, false);

            StackLayout phoneData = new StackLayout()
            {
                BackgroundColor = SharedResources.Styles.SharedStyles.BackgroundColor,
                Padding = SharedResources.Styles.SharedStyles.GetThickness08(false, false, true, false),
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // The key is "PhoneNumberType" plus the text of the number type; a missing key makes
            // GetString return null.
            string s = SharedResources.Resources.SharedResource.ResourceManager.GetString("PhoneNumberType" + Phonenumber.PhoneNumberType.ToString(), SharedResources.Resources.SharedResource.Culture);

            Title = SharedUI.SharedControls.GetLabel(s, NamedSize.Medium, 0, SharedResources.Styles.SharedStyles.RenritoBlue);
            Title.HorizontalOptions = LayoutOptions.FillAndExpand;
            phoneData.Children.Add(Title);

            // The number label is added even when the number is empty, unlike the optional lines
            // in the address row.
            phoneData.Children.Add(SharedUI.SharedControls.GetLabel(Phonenumber.Number, NamedSize.Small));
            phoneData.Children.Add(SharedUI.SharedControls.GetSpacerSmall());

            Children.Add(phoneData);
            
            Icon = new Image() { HeightRequest = 48, WidthRequest = 48, Source = SharedUI.SharedControls.LoadIconAsSource("\ue967", SharedResources.Styles.SharedStyles.RenritoBlue, 24.0) };
            Children.Add(Icon);

            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer()
            {
                Command = new Command(Tapped_Command),
                CommandParameter = Phonenumber
            };
            Icon.GestureRecognizers.Add(tapGestureRecognizer);
        }

        /// <summary>
        /// Forwards the command parameter, which is the phone number set at construction, and
        /// raises OnClick only if a handler is attached.
        /// </summary>
        private void Tapped_Command(object item)
        {
            OnClick?.Invoke(this, new TappedEventArgs(item));
        }
    }
}
