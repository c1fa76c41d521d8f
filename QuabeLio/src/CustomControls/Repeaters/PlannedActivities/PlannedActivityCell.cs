/*
 * Wraps a PlannedActivityTemplate as a list cell, binds its labels, service list and details
 * section to a PlannedActivityItem, and passes its binding context down to the template. TapObject
 * imitates a user tap. It runs the view's tap commands if there are any, and otherwise raises the
 * parent ListView's ItemTapped handlers through reflection, which is the event
 * PlannedActivityRepeater uses to toggle the details.
 */
using SharedUI.Interfaces;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using Xamarin.Forms;
using SharedUI.Helpers;
using SharedResources.Styles;
using SharedUI.Controls.Repeaters.RepeaterView;
using SharedUI.Controls.Repeaters.SimpleTextRepeater;

namespace QuabeLio.CustomControls.Repeaters.PlannedActivities
{
    internal class PlannedActivityCell : ViewCell, ITappable
    {
        public PlannedActivityCell()
        {
            PlannedActivityTemplate template = new PlannedActivityTemplate();

            template.ResourceName.SetBinding(Label.TextProperty, "ResourceName");
            template.ActivityTime.SetBinding(Label.TextProperty, "PlannedActivityTime");
            template.ActivityTime.TextColor = SharedStyles.BlueMonday;
            template.Services.SetBinding(RepeaterView<TextItem>.ItemsSourceProperty, "PlannedServices");
            template.Description.SetBinding(Label.TextProperty, "PlannedActivityDescription");
            template.Description.SetBinding(VisualElement.IsVisibleProperty, "ShowPlannedActivityDescription");
            // PlannedActivityRepeater flips ShowDetails on each tap, and this binding then shows
            // or hides the services and description.
            template.DetailsLayout.SetBinding(VisualElement.IsVisibleProperty, "ShowDetails");
            template.DetailsLayout.SetAutomationBinding("DetailsTestAutomationId");
            
            View = template;
            View.SetAutomationBinding("TestAutomationId");
        }
        protected override void OnBindingContextChanged()
        {
            View.BindingContext = BindingContext;
            base.OnBindingContextChanged();
        }

        public void TapObject()
        {
            IList<IGestureRecognizer> recognizers = View.GestureRecognizers;

            if (recognizers.Any())
            {
                foreach (var recognizer in recognizers)
                {
                    if (recognizer is TapGestureRecognizer tapGesture)
                    {
                        tapGesture.Command.Execute(BindingContext);
                    }
                }
            }
            else if (Parent is ListView parentView)
            {
                // Reads the delegate stored in ListView's non-public ItemTapped field. A null
                // value means no handler is attached, and then nothing runs.
                var mi = typeof(ListView).GetField("ItemTapped", BindingFlags.NonPublic | BindingFlags.Instance);
                var cbs = (MulticastDelegate)mi.GetValue(parentView);

                if (cbs != null)
                {
                    int index = 0;

                    // Finds the item's position by reference. For ItemsSource [A, B, C] with
                    // BindingContext B, the loop breaks at index 1. If the item is not found,
                    // index ends up equal to the item count.
                    foreach (var item in parentView.ItemsSource)
                    {
                        if (item == BindingContext) break;
                        index++;
                    }

                    // Because of the return after the first call, only the first handler in the
                    // invocation list is invoked.
                    foreach (var d in cbs.GetInvocationList())
                    {
                        d.Method.Invoke(d.Target, new object[]
                        {
                            parentView,
                            new ItemTappedEventArgs(parentView.ItemsSource, BindingContext, index)
                        });
                        return;
                    }
                }
            }
        }

        bool ITappable.IsEnabled { get => IsEnabled; }
    }
}
