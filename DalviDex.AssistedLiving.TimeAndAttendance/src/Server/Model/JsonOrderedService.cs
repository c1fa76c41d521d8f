/*
 * Adds no members to the base identifiable JSON object and serves only as a distinct type.
 */
using DalviDex.AssistedLiving.Server.Objects;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Model
{
    internal class JsonOrderedService : JsonIdentifiableObject
    {
    }
}
