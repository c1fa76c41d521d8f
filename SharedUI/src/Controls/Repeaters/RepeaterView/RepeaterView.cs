using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using SharedUI.Controls.Repeaters.RepeaterView.Exceptions;
using Xamarin.Forms;

namespace SharedUI.Controls.Repeaters.RepeaterView
{
    /// <summary>
    /// A stack that shows one view per item of its ItemsSource, each made by the ItemTemplate and
    /// bound to its item. The template may make a View or a ViewCell (whose View is shown). When
    /// the source is an observable collection, the views follow its changes. Tapping an item's view
    /// raises ItemTapped and runs ItemClickCommand with the item.
    /// </summary>
    public class RepeaterView<T> : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable<T>), typeof(RepeaterView<T>), null, propertyChanged: OnItemsSourceChanged);

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(RepeaterView<T>), null, propertyChanged: OnItemTemplateChanged);

        public static readonly BindableProperty ItemClickCommandProperty =
            BindableProperty.Create(nameof(ItemClickCommand), typeof(ICommand), typeof(RepeaterView<T>), null);

        private readonly Command<object> itemTappedCommand;

        public RepeaterView()
        {
            this.Spacing = 0;
            this.itemTappedCommand = new Command<object>(this.OnItemTapped);
        }

        /// <summary>
        /// Raised with the item (and its index in ItemsSource) whose view was tapped.
        /// </summary>
        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public IEnumerable<T> ItemsSource
        {
            get => (IEnumerable<T>)this.GetValue(ItemsSourceProperty);
            set => this.SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)this.GetValue(ItemTemplateProperty);
            set => this.SetValue(ItemTemplateProperty, value);
        }

        /// <summary>
        /// Run with the tapped item as parameter, when it can execute.
        /// </summary>
        public ICommand ItemClickCommand
        {
            get => (ICommand)this.GetValue(ItemClickCommandProperty);
            set => this.SetValue(ItemClickCommandProperty, value);
        }

        /// <summary>
        /// Makes the view of one item from the template, bound to the item.
        /// </summary>
        protected virtual View CreateItemView(T item)
        {
            DataTemplate template = this.ItemTemplate;
            if (template is DataTemplateSelector selector)
            {
                template = selector.SelectTemplate(item, this);
            }

            object content = template?.CreateContent();

            View view;
            if (content is ViewCell cell)
            {
                cell.BindingContext = item;
                view = cell.View;
                if (view == null)
                {
                    throw new InvalidVisualObjectException(content.GetType());
                }
            }
            else if (content is View contentView)
            {
                view = contentView;
            }
            else
            {
                throw new InvalidVisualObjectException(content?.GetType() ?? typeof(object));
            }

            // Set on the view itself, so it keeps its item when the repeater becomes its parent.
            view.BindingContext = item;

            view.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = this.itemTappedCommand,
                CommandParameter = item
            });

            return view;
        }

        /// <summary>
        /// Replaces the shown views by one per item of ItemsSource, in its order.
        /// </summary>
        protected void Populate()
        {
            this.Children.Clear();

            if (this.ItemsSource == null || this.ItemTemplate == null)
            {
                return;
            }

            foreach (T item in this.ItemsSource.ToList())
            {
                this.Children.Add(this.CreateItemView(item));
            }
        }

        private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var repeater = (RepeaterView<T>)bindable;

            if (oldValue is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= repeater.ItemsSource_CollectionChanged;
            }

            if (newValue is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += repeater.ItemsSource_CollectionChanged;
            }

            repeater.Populate();
        }

        private static void OnItemTemplateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((RepeaterView<T>)bindable).Populate();
        }

        /// <summary>
        /// Collections may change on any thread; the views are rebuilt on the main thread from the
        /// items the source holds then.
        /// </summary>
        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (Device.IsInvokeRequired)
            {
                Device.BeginInvokeOnMainThread(this.Populate);
            }
            else
            {
                this.Populate();
            }
        }

        private void OnItemTapped(object parameter)
        {
            if (!(parameter is T item))
            {
                return;
            }

            int index = this.ItemsSource?.ToList().IndexOf(item) ?? -1;
            this.ItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item, index));

            ICommand command = this.ItemClickCommand;
            if (command != null && command.CanExecute(item))
            {
                command.Execute(item);
            }
        }
    }
}
