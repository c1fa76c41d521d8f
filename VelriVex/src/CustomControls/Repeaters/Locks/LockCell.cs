/*
 * Builds a list cell that stacks three labels, bound by property name to the cell's binding
 * context, and lets code simulate a tap on it. TapObject runs the commands of any tap gesture
 * recognizers on the view with the binding context. When the view has no recognizers, it finds the
 * item's position in the parent ListView's ItemsSource and calls that list's first ItemTapped
 * handler through reflection. OnBindingContextChanged passes the context down to the view so the
 * bindings resolve against the item.
 */
namespace VelriVex.CustomControls.Repeaters.Locks
{
    using System;
    using System.Linq;
    using System.Reflection;
    using SharedResources.AutomationIds;
    using SharedResources.Styles;
    using SharedUI.Helpers;
    using SharedUI.Interfaces;
    using Xamarin.Forms;

    /// <inheritdoc />
    public class LockCell : ViewCell, ITappable
    {
        /// <inheritdoc />
        public LockCell()
        {
            var view = new StackLayout { Padding = new Thickness(16, 8, 16, 8), Orientation = StackOrientation.Vertical, BackgroundColor = SharedStyles.BackgroundColor };

            var titleLabel = new Label { TextColor = SharedStyles.PrimaryTextColor, FontSize = SharedStyles.GetFontSize(NamedSize.Medium, typeof(Label)), BackgroundColor = Color.Transparent };
            titleLabel.SetBinding(Label.TextProperty, "Title");
            view.Children.Add(titleLabel);

            var descriptionLabel = new Label { TextColor = SharedStyles.PrimaryTextColor, FontSize = SharedStyles.GetFontSize(NamedSize.Small, typeof(Label)), BackgroundColor = Color.Transparent };
            // With a LockItem as context, this label is hidden whenever Description is null or
            // empty.
            descriptionLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowDescription");
            descriptionLabel.SetBinding(Label.TextProperty, "Description");
            view.Children.Add(descriptionLabel);

            var extraInformationLabel = new Label { TextColor = SharedStyles.PrimaryTextColor, FontSize = SharedStyles.GetFontSize(NamedSize.Small, typeof(Label)), BackgroundColor = Color.Transparent };
            extraInformationLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowExtraInformation");
            extraInformationLabel.SetBinding(Label.TextProperty, "ExtraInformation");
            view.Children.Add(extraInformationLabel);

            // The automation id comes from the context's TestAutomationId property, such as
            // LockItem's id built from the serial number.
            view.SetAutomationBinding("TestAutomationId");

            this.View = view;
        }

        /// <inheritdoc />
        public void TapObject()
        {
            var gestureRecognizers = this.View.GestureRecognizers;
            // Any recognizer at all selects this branch, so the ListView path is skipped even when
            // none of them is a TapGestureRecognizer.
            if (gestureRecognizers.Any())
            {
                foreach (var gestureRecognizer in gestureRecognizers)
                {
                    if (gestureRecognizer is TapGestureRecognizer tapGestureRecognizer)
                    {
                        tapGestureRecognizer.Command.Execute(this.BindingContext);
                    }
                }
            }
            else
            {
                if (this.Parent is ListView listView)
                {
                    // Until tappable is fixed via refactoring you have to manually call ItemTapped
                    var fieldInfo = typeof(ListView).GetField("ItemTapped", BindingFlags.NonPublic | BindingFlags.Instance);
                    // An event can only be raised from inside its class, so its private backing
                    // delegate is read to call the subscribers directly.
                    var eventHandler = (Delegate)fieldInfo.GetValue(listView);
                    if (eventHandler != null)
                    {
                        int index = 0;
                        // The comparison uses reference equality: a context that is the third item
                        // gives index 2, and a missing one gives the item count.
                        foreach (var item in listView.ItemsSource)
                        {
                            if (item == this.BindingContext)
                            {
                                break;
                            }

                            index++;
                        }

                        // Only the first subscriber in the invocation list is called.
                        var singleCastDelegate = eventHandler.GetInvocationList().FirstOrDefault();
                        singleCastDelegate?.Method.Invoke(singleCastDelegate.Target, new object[] { listView, new ItemTappedEventArgs(listView.ItemsSource, this.BindingContext, index) });
                    }
                }
            }
        }

        /// <inheritdoc />
        protected override void OnBindingContextChanged()
        {
            // This runs before the base call so the labels rebind to the new item.
            this.View.BindingContext = this.BindingContext;
            base.OnBindingContextChanged();
        }

        bool ITappable.IsEnabled => this.IsEnabled;
    }
}
