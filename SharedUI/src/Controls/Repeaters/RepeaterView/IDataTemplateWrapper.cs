using System;
using Xamarin.Forms;

namespace SharedUI.Controls.Repeaters.RepeaterView
{
    /// <summary>
    /// Pairs a DataTemplate with the item type it renders, so the matching template can be chosen
    /// per item.
    /// </summary>
    public interface IDataTemplateWrapper
    {
        /// <summary>
        /// Defines if the given type should be used as the default one
        /// </summary>
        bool IsDefault { get; set; }

        /// <summary>
        /// The original Xamarin.Forms.DataTemplate
        /// </summary>
        DataTemplate WrappedTemplate { get; set; }

        /// <summary>
        /// The type of the DataTemplate
        /// </summary>
        Type Type { get; }
    }
}
