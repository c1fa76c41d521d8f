/*
 * Base for modal pages that draws a horizontal navigation bar, with a bound title label and a
 * close button, above the page content, and reports when the page is pushed or popped. The
 * constructor adds the bar to TopLayout before any content is set, so views passed through the
 * hidden Content property are added after it. Modal push and pop events from SharedAppUI.Current
 * are filtered to this instance. On pop, the page raises PageCompletedTask carrying TaskCompleted,
 * which a subclass sets before closing.
 */
using System;
using System.Linq;
using SharedCore.Logging;
using SharedResources.AutomationIds;
using SharedResources.Styles;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.ViewModels;
using Xamarin.Forms;
using AutomationIds = SharedResources.AutomationIds.AutomationIds;


namespace SharedUI.Pages
{
    public abstract class AbstractRenritoModalPage : AbstractRenritoPage
    {
        /// <summary>
        /// Created on the first Content assignment and reused after that, so TopLayout receives at
        /// most one content container.
        /// </summary>
        private StackLayout modalContent;
        
        /// <summary>
        /// Passed to PageCompletedTask subscribers when this page is popped; it stays false unless
        /// a subclass sets it before the pop.
        /// </summary>
        protected bool TaskCompleted;
        
        private const string DEBUG_TAG = "AbstractRenritoModalPage";

        protected AbstractRenritoModalPage(INavigationService navigation, IRenritoViewModel<SharedCore.ISharedCore> viewModel, 
            bool enableCloseButton = true, bool enableNavigationBar = true ) : base(navigation, viewModel, false, false)
        {
            // Both handlers see every modal push and pop in the app and act only when the event's
            // modal is this page.
            SharedAppUI.Current.ModalPopped += AbstractRenritoPage_ModalPopped;
            SharedAppUI.Current.ModalPushed += AbstractRenritoPage_ModalPushed;
            AllowNavigationBar = true;

            StackLayout navigationBar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = SharedStyles.NavigationBarBackgroundColor,
                Padding = SharedStyles.GetThickness16(),
                IsVisible = enableNavigationBar
            };

            Label title = new Label
            {
                BackgroundColor = Color.Transparent,
                FontSize = SharedStyles.GetFontSize(NamedSize.Large, typeof(Label)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            title.Text = Title;
            title.TextColor = SharedStyles.NavigationBarTextColor;
            // The direct assignment covers only the initial text; the binding to this page's Title
            // updates the label when Title changes later.
            title.SetBinding(Label.TextProperty, "Title");
            title.BindingContext = this;

            ImageButton modalButtonClose = new ImageButton
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Source = SharedControls.LoadIconAsSource("\uE911", SharedStyles.NavigationBarTextColor, 24),
                IsVisible = enableCloseButton
            };
            modalButtonClose.SetAutomationId(AutomationIds.Shared.AbstractRenritoModalPage.ModalBackButton);
            // Adding the bar to TopLayout here, before any Content is set, places it ahead of the
            // content container.
            modalButtonClose.Clicked += ModalCloseButton_Clicked;

            navigationBar.Children.Add(title);
            navigationBar.Children.Add(modalButtonClose);
            TopLayout.Children.Add(navigationBar);
        }

        /// <summary>
        /// Raised once, on the pop of this page, with TaskCompleted as its argument.
        /// </summary>
        public event EventHandler<bool> PageCompletedTask;

        /// <summary>
        /// Hides the page's Content so a subclass's view goes into a stack after the navigation bar
        /// instead of replacing the whole page. The first set creates that stack and appends it to
        /// TopLayout; each later set clears the stack first, so only the latest view is shown.
        /// </summary>
        public new View Content
        {
            get => base.Content;
            set
            {
                if (modalContent == null)
                {
                    modalContent = new StackLayout
                    {
                         VerticalOptions = LayoutOptions.FillAndExpand,
                         HorizontalOptions = LayoutOptions.FillAndExpand,
                         Spacing = 0
                    };
                    TopLayout.Children.Add(modalContent);
                }
                else
                    modalContent.Children.Clear();
                
                modalContent.Children.Add(value);
            }
        }

        private void AbstractRenritoPage_ModalPushed(object sender, ModalPushedEventArgs e)
        {
            if (e.Modal == this)
            {
                Application.Current.ModalPushed -= AbstractRenritoPage_ModalPushed;
                Logger.Debug(DEBUG_TAG, $"Modal {e.Modal} as been pushed!");
                PagePushed();
            }
        }

        private void AbstractRenritoPage_ModalPopped(object sender, ModalPoppedEventArgs e)
        {
            if (e.Modal == this)
            {
                Application.Current.ModalPopped -= AbstractRenritoPage_ModalPopped;
                Logger.Debug(DEBUG_TAG, $"Modal {e.Modal} as been popped!");
                // PagePopped runs before PageCompletedTask is raised, so subscribers are notified
                // after the page's own pop handling.
                PagePopped();
                PageCompletedTask?.Invoke(this, TaskCompleted); 
            }
        }

        /// <summary>
        /// Pops only while this page is on the modal stack, so a click after the page has left the
        /// stack does nothing. A subclass can override it, for example to set TaskCompleted before
        /// calling the base.
        /// </summary>
        protected virtual async void ModalCloseButton_Clicked(object sender, EventArgs e)
        {
            if (navigation.ModalStack.Contains(this))
                await navigation.PopModalAsync();
        }
    }
}
