/*
 * Enumerates two provider choices with implicit values zero and one.
 */
namespace TellaRen.Request
{
    public enum FenrarenProvider
    {
        RenritoHomeCare,
        RenritoPI

    }
}
