/*
 * Carries the message that the by-id request loads; Message starts as an empty
 * AdministrationMessage and is set only within this assembly.
 */
using SharedCore.Response;
using DalviDex.AssistedLiving.Communication.Model;

namespace DalviDex.AssistedLiving.Communication.Response
{
    public class GetAdministrationMessageByMessageIdResponse : AbstractResponse
    {
        public AdministrationMessage Message { get; internal set; } = new AdministrationMessage();
    }
}
