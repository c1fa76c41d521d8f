/*
 * Base for sessions bound to one Renrito object, identified by an id and an object type. It passes
 * its communicators to AbstractCommunicatorSession and keeps the ModelManager for subclasses. At
 * construction it logs each communicator with its protocol, so a session's wiring can be read back
 * from the log.
 */
using SharedCore.Analytics;
using SharedCore.Logging;
using SharedCore.Settings;
using DalviDex.AssistedLiving.DigitalKey.Communication.Communicators;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.Bluetooth.Interfaces;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions
{
    internal abstract class AbstractRenritoObjectCommunicatorSession : AbstractCommunicatorSession
    {
        /// <summary>
        /// Built in the constructor rather than at declaration because it embeds the object id, so
        /// log lines from sessions for different objects can be told apart.
        /// </summary>
        readonly string DEBUG_TAG;

        internal string RenritoObjectId { get; set; }
        internal RenritoObjectType RenritoObjectType { get; set; }
        protected readonly ModelManager modelManager;

        // ****************************************************
        // Session Connection / Setup
        // ****************************************************

        protected AbstractRenritoObjectCommunicatorSession(string renritoObjectId, RenritoObjectType renritoObjectType, ISettingsManager settings, IAnalytics analytics, ModelManager model, params ICommunicator<IProtocol>[] communicators) : base(settings, analytics, communicators)
        {
            DEBUG_TAG = $"{renritoObjectId} - {nameof(AbstractRenritoObjectCommunicatorSession)}";
            RenritoObjectId = renritoObjectId;
            RenritoObjectType = renritoObjectType;

            modelManager = model;

            // With no communicators passed, the params array is empty and nothing is logged;
            // otherwise there is one line per communicator, naming its type, id, protocol type and
            // protocol id.
            foreach (var c in communicators)
            {
                Logger.Debug(DEBUG_TAG, $"RenritoObjectId: {renritoObjectId} -> {c.GetType().Name} Id: {c.Id} -> {c.Protocol.GetType().Name} Id: {c.Protocol.Id}");
            }
        }
    }
}
