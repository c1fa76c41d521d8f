using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace SharedUI.Controls.Repeaters.RepeaterView
{
    /// <summary>
    /// Provides style and a type identifies for the <see cref="RepeaterView"/>
    /// </summary>
    /// <typeparam name="T">Type of the object.</typeparam>
    /// <seealso cref="BindableObject" />
    /// <seealso cref="IDataTemplateWrapper" />
    [Xamarin.Forms.ContentProperty(nameof(WrappedTemplate))]
    public class DataTemplateWrapper<T> : BindableObject, IDataTemplateWrapper
    {
        /// <summary>
        /// Bindable property that represents the wrapped template <see cref="WrappedTemplate"/>.
        /// </summary>
        public static readonly BindableProperty WrappedTemplateProperty = BindableProperty.Create(nameof(WrappedTemplate), typeof(DataTemplate), typeof(DataTemplateWrapper<T>), default(DataTemplate));
        /// <summary>
        /// Bindable property that represents whether or not this should be the default template. <see cref="IsDefault"/>
        /// </summary>
        public static readonly BindableProperty IsDefaultProperty = BindableProperty.Create(nameof(IsDefault), typeof(bool), typeof(DataTemplateWrapper<T>), false);
        /// <summary>
        /// Gets or sets a value indicating whether this instance is default.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is default; otherwise, <c>false</c>.
        /// </value>
        public bool IsDefault
        {
            // The flag is held in IsDefaultProperty, so XAML and bindings can set it; it is false
            // until set.
            get => (bool)GetValue(IsDefaultProperty);
            set => SetValue(IsDefaultProperty, value);
        }
        /// <summary>
        /// Gets or sets the wrapped template.
        /// </summary>
        /// <value>
        /// The wrapped template.
        /// </value>
        public DataTemplate WrappedTemplate
        {
            // ContentProperty names WrappedTemplate, so a DataTemplate written directly inside the
            // wrapper element in XAML is stored here. It stays null until a template is given.
            // Type always reports the closed generic argument T, whatever the template inflates
            // to.
            get => (DataTemplate)GetValue(WrappedTemplateProperty);
            set => SetValue(WrappedTemplateProperty, value);
        }
        /// <summary>
        /// Gets a value indicating the type of <see cref="DataTemplateWrapper{T}"/>
        /// This is used by the <see cref="RepeaterView"/> to match <see cref="DataTemplate"/>'s to objects in a collection.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public Type Type { get => typeof(T); }
    }
    /// <summary>
    /// Collection that holds instances of <see cref="DataTemplateWrapper{T}"/> that are used/inflated
    /// By the <see cref="RepeaterView"/> when it iterates over it's item collection.
    /// </summary>
    /// <seealso cref="ObservableCollection{IDataTemplateWrapper}" />
    public class DataTemplateCollection : ObservableCollection<IDataTemplateWrapper>
    {
    }
}
