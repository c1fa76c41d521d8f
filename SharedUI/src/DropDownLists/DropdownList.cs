/*
 * Collapsible section made of a header template above a content area that stays hidden until the
 * header is tapped. Subscribing to the header's OnClick both enables the header's tap handling and
 * routes each tap to HeaderView_OnClick. That handler awaits the optional Before and After
 * handlers around showing or hiding the content. TapObject starts the same path from code through
 * the header's own recognizers.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SharedResources.Styles;
using SharedUI.Interfaces;
using Xamarin.Forms;

namespace SharedUI.DropDownLists
{
    public class DropdownList : Grid, ITappable
    {
        public delegate Task AsyncEventHandler(object sender, System.EventArgs e);

        public event AsyncEventHandler BeforeExpanding;
        public event AsyncEventHandler AfterExpanding;

        public event AsyncEventHandler BeforeCollapsing;
        public event AsyncEventHandler AfterCollapsing;

        /// <summary>
        /// Tracks content visibility on its own; the header keeps its separate IsToggled flag, and
        /// both flip once on every tap.
        /// </summary>
        private bool isExpanded;
        private readonly StackLayout expandableView;
        private readonly AbstractDropDownTemplate header;

        public DropdownList(AbstractDropDownTemplate header, View expandedView, bool useIndentation = true)
        {
            expandableView = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = SharedStyles.PidgeonGray
            };
            // Indentation shifts the content 8 units to the right of the header, leaving a strip
            // of the gray background visible on the left.
            if (useIndentation)
            {
                expandableView.Padding = new Thickness(8, 0, 0, 0);
            }
            else
            {
                expandableView.Padding = new Thickness(0, 0, 0, 0);
            }

            expandableView.Children.Add(SharedControls.GetLineHorizontal());
            expandableView.Children.Add(expandedView);
            expandableView.IsVisible = false;

            this.header = header;
            header.OnClick += HeaderView_OnClick;
            // Measuring with unbounded width and height gives the header's natural height, which
            // becomes its minimum so the row does not shrink below its content.
            header.MinimumHeightRequest = header.Measure(double.PositiveInfinity, double.PositiveInfinity).Request.Height;

            var stackLayout = SharedControls.GetStackLayout();
            stackLayout.Children.Add(header);
            stackLayout.Children.Add(expandableView);
            Children.Add(stackLayout);
        }

        public async void HeaderView_OnClick(object sender, EventArgs e)
        {
            // The state flag changes only after the Before handler has finished, so that handler
            // still sees the old state; the After handler runs once the content is already shown
            // or hidden.
            if (isExpanded == false)
            {
                if (BeforeExpanding != null)
                {
                    await BeforeExpanding(this, EventArgs.Empty);
                }

                expandableView.IsVisible = true;
                isExpanded = true;

                if (AfterExpanding != null)
                {
                    await AfterExpanding(this, EventArgs.Empty);
                }
            }
            else
            {
                if (BeforeCollapsing != null)
                {
                    await BeforeCollapsing(this, EventArgs.Empty);
                }

                expandableView.IsVisible = false;
                isExpanded = false;

                if (AfterCollapsing != null)
                {
                    await AfterCollapsing(this, EventArgs.Empty);
                }
            }
        }

        public void TapObject()
        {
            // Taps the header, so its toggle state and status icons change with the content.
            foreach (TapGestureRecognizer recognizer in header.GestureRecognizers.OfType<TapGestureRecognizer>())
            {
                recognizer.SendTapped(header);
            }
        }

        bool ITappable.IsEnabled => IsEnabled;
    }
}
