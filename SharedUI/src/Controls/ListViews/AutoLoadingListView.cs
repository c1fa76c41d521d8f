/*
 * A recycling list view with a fixed row height whose rows are new instances of T. As rows appear,
 * it executes LoadMoreCommand, if set and executable, once a chosen item near the end of an IList
 * source becomes visible.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace SharedUI.Controls.ListViews
{
    public class AutoLoadingListView<T, O> : ListView where T : new()
    {
        public static readonly BindableProperty LoadMoreCommandProperty =
            BindableProperty.Create(
                "LoadMoreCommandProperty",
                typeof(ICommand),
                typeof(AutoLoadingListView<T, O>),
                null,
                BindingMode.OneWay);

        public AutoLoadingListView(int rowHeight = 50) : base(ListViewCachingStrategy.RecycleElement)
        {
            BackgroundColor = Color.Transparent;
            SelectionMode = ListViewSelectionMode.None;
            IsGroupingEnabled = false;
            RowHeight = rowHeight;
            HasUnevenRows = false;
            // The template builds a fresh T for each cell, which is why T is constrained to have a
            // parameterless constructor.
            ItemTemplate = new DataTemplate(() => new T());

            ItemAppearing += AutoLoadingListView_ItemAppearing;
        }

        public ICommand LoadMoreCommand
        {
            get
            {
                return (ICommand) GetValue(LoadMoreCommandProperty);
            }
            set
            {
                SetValue(LoadMoreCommandProperty, value);
            }
        }

        private void AutoLoadingListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (LoadMoreCommand != null)
            {
                if (ItemsSource is System.Collections.IList collection)
                {
                    if (LoadMoreCommand.CanExecute(null))
                    {
                        // The trigger item is third from the end when there are more than three
                        // items, otherwise the last. For example, 10 items trigger at index 7 and
                        // 3 items at index 2.
                        int index = collection.Count - 1;
                        if (collection.Count > 3)
                        {
                            index = collection.Count - 3;
                        }

                        // This is object reference equality, so the load fires when that same
                        // instance appears. A source that is not an IList never triggers loading.
                        if (e.Item == collection[index])
                        {
                            LoadMoreCommand.Execute(null);
                        }
                    }
                }
            }
        }
    }
}
