/*
 * Internal enum that separates reading a parameter from writing one, fixed at 0 and 1.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    enum ParameterOperationType
    {
        Get = 0,
        Set = 1
    }
}
