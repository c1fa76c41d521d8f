/*
 * Objects that can be tapped from code and report whether tapping is enabled.
 */
namespace SharedUI.Interfaces
{
    public interface ITappable
    {
        bool IsEnabled { get; }

        void TapObject();
    }
}
