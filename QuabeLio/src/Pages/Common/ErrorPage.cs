using System;
using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedResources.Resources;
using SharedResources.Styles;
using TellaRen;
using Xamarin.Forms;

namespace QuabeLio.Pages.Common
{
    /// <summary>
    /// Full page showing why an operation failed: the user-facing message of a library exception,
    /// or the raw message of any other, with a button that closes the page.
    /// </summary>
    public class ErrorPage : ContentPage
    {
        private const string DEBUG_TAG = nameof(ErrorPage);

        public ErrorPage(Exception exception, RenritoPhoneCoreApi core, string coreToken)
        {
            Logger.Info(DEBUG_TAG, $"Showing error page for exception: {exception}");

            Title = SharedResource.TextError;
            BackgroundColor = SharedStyles.BackgroundColor;

            var messageLabel = new Label
            {
                Text = exception is AbstractException libraryException ? libraryException.ResolveErrorMessage() : exception.Message,
                TextColor = SharedStyles.PrimaryTextColor,
                LineBreakMode = LineBreakMode.WordWrap,
                Margin = new Thickness(16),
            };

            var closeButton = new Button
            {
                Text = SharedResource.ButtonClose,
                Margin = new Thickness(16),
                Command = new Command(async () => await Navigation.PopAsync()),
            };

            Content = new StackLayout
            {
                Children = { messageLabel, closeButton },
            };
        }
    }
}
