/*
 * Holds one organisation's identifier together with the communication permission granted for it,
 * as a settable data object.
 */
using System;
using DalviDex.AssistedLiving.Common.Enums;

namespace DalviDex.AssistedLiving.Communication.Authorization
{
    public class GrantedCommunicationPermissions
    {
        public Guid OrganisationId { get; set; }
        public CommunicationPermission Permission { get; set; }
    }
}
