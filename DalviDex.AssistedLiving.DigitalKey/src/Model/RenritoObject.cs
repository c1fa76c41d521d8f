/*
 * Base for identifiable objects with an address, serial number and description; each subclass
 * supplies its object type, which takes part in both equality and hashing.
 */
using System;
using Newtonsoft.Json;
using SharedCore.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    public abstract class RenritoObject : IdentifiableObject
    {
        public abstract RenritoObjectType GetRenritoObjectType();

        public bool Disconnected { get; set; }

        public string DeviceAddress { get; set; } = string.Empty;

        public string SerialNumber { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public override int GetHashCode()
        {
            // The hash mixes ObjectId with the type name, matching Equals, which also compares the
            // type.
            return (ObjectId + GetRenritoObjectType().ToString()).GetHashCode();
        }

        public override bool Equals(object obj)
        {
            RenritoObject typedObj = obj as RenritoObject;

            // Equal only when the base identity check passes and both sides report the same type,
            // so equal ids of different types differ.
            return (typedObj != null) && base.Equals(obj) && typedObj.GetRenritoObjectType().Equals(GetRenritoObjectType());
        }
    }
}
