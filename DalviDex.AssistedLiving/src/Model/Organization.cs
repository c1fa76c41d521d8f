/*
 * An organization entity holding a name that starts empty rather than null, plus its collection
 * type.
 */
using System;
using SharedCore.Model;

namespace DalviDex.AssistedLiving.Model
{
    public class Organization : IdentifiableObject
    {
        public String Name { get; set; } = String.Empty;
    }

    public class OrganizationCollection : IdentifiableObjectCollection<Organization>
    {
    }
}
