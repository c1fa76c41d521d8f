/*
 * Layouts that expose a bindable command together with its parameter.
 */
using System.Windows.Input;

namespace SharedUI.Controls
{
    public interface ICommandLayout
    {
        ICommand Command { get; set; }
        object CommandParameter { get; set; }
    }
}
