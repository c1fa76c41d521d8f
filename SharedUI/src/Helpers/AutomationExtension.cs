/*
 * Extension methods that set an element's AutomationId, either directly or through bindings, and
 * its accessible name through AutomationProperties.Name. Every AutomationId binding gets an
 * AutomationIdValueConverter, which wraps any converter the binding already had. The name bindings
 * use no such converter.
 */
using Xamarin.Forms;
using SharedUI.ValueConveters;

namespace SharedUI.Helpers
{
    public static class AutomationExtension
    {
        public static void SetAutomationBinding(this Element self, Binding binding)
        {
            if (binding.Converter == null)
            {
                binding.Converter = new AutomationIdValueConverter(null);
            }
            else
            {
                binding.Converter = new AutomationIdValueConverter(binding.Converter);
            }

            self.SetBinding(Element.AutomationIdProperty, binding);
        }

        /// <summary>
        /// The converter is given the fixed automationId, together with the existing multi-binding
        /// converter when there is one.
        /// </summary>
        public static void SetAutomationBinding(this Element self, MultiBinding multiBinding, string automationId)
        {
            if (multiBinding.Converter == null)
            {
                multiBinding.Converter = new AutomationIdValueConverter(automationId);
            }
            else
            {
                multiBinding.Converter = new AutomationIdValueConverter(multiBinding.Converter, automationId);
            }

            self.SetBinding(Element.AutomationIdProperty, multiBinding);
        }

        public static void SetAutomationBinding(this Element self, string path, string stringFormat = null)
        {
            // A one-way binding is enough here, because the AutomationId only follows the source
            // value.
            self.SetBinding(Element.AutomationIdProperty, path, BindingMode.OneWay,
                new AutomationIdValueConverter(null), stringFormat);
        }

        public static void SetAutomationId(this Element self, string automationId)
        {
            // Spaces become hyphens, so "Save button" yields "Save-button"; automationId must not
            // be null.
            self.AutomationId = automationId.Replace(" ", "-");
        }

        public static void SetAutomationBindingWithName(this Element self, string path, string stringFormat = null)
        {
            self.SetBinding(AutomationProperties.NameProperty, path, BindingMode.Default, null, stringFormat);
        }
        
        public static void SetAutomationBindingWithName(this Element self, System.Collections.ObjectModel.Collection<BindingBase> bindings, string stringFormat)
        {
            // StringFormat joins the bound values into one name, for example "{0} {1}" for two
            // bindings.
            self.SetBinding(AutomationProperties.NameProperty, new MultiBinding { Bindings = bindings,
                StringFormat = stringFormat });
        }
    }
}
