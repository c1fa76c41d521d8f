using Xamarin.Forms;

namespace SharedUI.Helpers
{
    /// <summary>
    /// Short forms for placing and wrapping views and for binding them.
    /// </summary>
    public static class ViewExtensions
    {
        /// <summary>
        /// Places the view in the grid at row and column, spanning rowSpan rows and columnSpan
        /// columns.
        /// </summary>
        public static void AddChild(this Grid grid, View view, int row, int column = 0, int rowSpan = 1, int columnSpan = 1)
        {
            grid.Children.Add(view, column, column + columnSpan, row, row + rowSpan);
        }

        /// <summary>
        /// Wraps the view in the shared rounded card (SharedControls.GetFrame).
        /// </summary>
        public static Frame GetFrame(this View view)
        {
            return SharedControls.GetFrame(view);
        }

        /// <summary>
        /// Binds the property to path on the binding context and returns the object, so views can
        /// be built and bound in one expression.
        /// </summary>
        public static TBindable Bind<TBindable>(this TBindable bindable, BindableProperty targetProperty, string path, IValueConverter converter = null) where TBindable : BindableObject
        {
            bindable.SetBinding(targetProperty, new Binding(path, BindingMode.Default, converter));
            return bindable;
        }
    }
}
