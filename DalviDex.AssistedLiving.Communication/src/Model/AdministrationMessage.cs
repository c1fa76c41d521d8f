/*
 * Holds one administration message: its text, time fields, and the resource, role type and
 * organization names, plus internal receiver and read-by mapping collections. Most setters are
 * internal, so only this assembly fills them, while LastChangedAt and IsReadByLoggedInResource
 * stay publicly settable.
 */
using System;
using SharedCore.Model;

namespace DalviDex.AssistedLiving.Communication.Model
{
    public class AdministrationMessage : IdentifiableObject
    {
        public string Message { get; internal set; } = string.Empty;

        public DateTime WrittenAt { get; internal set; }

        public DateTime ValidTo { get; internal set; }

        public DateTime LastChangedAt { get; set; }

        public string ResourceName { get; internal set; } = string.Empty;

        public string RoleTypeName { get; internal set; } = string.Empty;

        public string OrganizationName { get; internal set; } = string.Empty;

        internal MappingObjectCollection<AdministrationMessageReceiverMapping> Receivers { get; set; } = new MappingObjectCollection<AdministrationMessageReceiverMapping>();

        internal MappingObjectCollection<AdministrationMessageReadByMapping> ReadBy { get; set; } = new MappingObjectCollection<AdministrationMessageReadByMapping>();

        public bool IsReadByLoggedInResource { get; set; }

        /// <summary>
        /// Hashes on ObjectId alone, so changing the text or times leaves a message's hash
        /// unchanged.
        /// </summary>
        public override int GetHashCode()
        {
            return ObjectId.GetHashCode();
        }

        public override bool Equals(object? obj)
        {
            // Null and objects of any other type compare unequal.
            if (!(obj is AdministrationMessage adminMsg))
            {
                return false;
            }

            // Besides the base comparison, every scalar field must match; the Receivers and ReadBy
            // collections are not compared.
            return base.Equals(adminMsg) &&
                adminMsg.Message == Message &&
                adminMsg.WrittenAt == WrittenAt &&
                adminMsg.ValidTo == ValidTo &&
                adminMsg.LastChangedAt == LastChangedAt &&
                adminMsg.ResourceName == ResourceName &&
                adminMsg.RoleTypeName == RoleTypeName &&
                adminMsg.OrganizationName == OrganizationName &&
                adminMsg.IsReadByLoggedInResource == IsReadByLoggedInResource;
        }
    }
}
