/*
 * Record of one lock parameter: file name, key, short value, an options number and a position, all
 * read and set only within the assembly.
 */
using SharedCore.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    public class LockParameter : BaseObject
    {
        internal string FileName { get; set; } = string.Empty;
        internal string Key { get; set; } = string.Empty;
        internal short Value { get; set; }
        internal int Options { get; set; }
        internal int Position { get; set; }
    }
}
