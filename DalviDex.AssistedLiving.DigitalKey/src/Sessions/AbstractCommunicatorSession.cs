/*
 * Keeps a session's communicators keyed by each one's concrete runtime type and ties them into the
 * lifecycle inherited from AbstractSession. Setup, Cancel and Cleanup each run the base step first
 * and touch the communicators only if it succeeds. Every communicator added is subscribed to
 * OnDisconnected, and any disconnect starts a background Cleanup of the whole session. Dispose
 * unsubscribes and disposes each communicator, then disposes the base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SharedCore.Analytics;
using SharedCore.Logging;
using SharedCore.Settings;
using DalviDex.AssistedLiving.DigitalKey.Communication.Communicators;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions
{
    internal abstract class AbstractCommunicatorSession : AbstractSession
    {
        private readonly string DEBUG_TAG = nameof(AbstractCommunicatorSession);

        /// <summary>
        /// Timeout given to each communicator's AwaitCleanup during a graceful Cleanup; the waits
        /// run one after another, so with two communicators each gets its own 10 seconds in
        /// sequence.
        /// </summary>
        internal int AwaitDisconnectTimeoutSeconds { get; private set; } = 10;

        /// <summary>
        /// At most one communicator per concrete type, because the key is communicator.GetType().
        /// </summary>
        private readonly Dictionary<Type, ICommunicator<IProtocol>> communicators = new();

        protected AbstractCommunicatorSession(ISettingsManager settings, IAnalytics analytics, params ICommunicator<IProtocol>[] communicators) : base(settings, analytics)
        {
            if (!communicators.Any())
            {
                throw new ArgumentException("Atleast one Communicator must be supplied", nameof(communicators));
            }

            foreach (ICommunicator<IProtocol> communicator in communicators)
            {
                AddCommunicator(communicator);
            }
        }

        /// <summary>
        /// Get Communcator If One Exists
        /// throws <see cref="KeyNotFoundException"/>
        /// </summary>
        /// <returns>Communcator</returns>
        protected Q GetCommunicator<Q>() where Q : ICommunicator<IProtocol>
        {
            // Looked up by typeof(Q), so Q must be the exact concrete type that was added; an
            // interface or base type throws KeyNotFoundException.
            return (Q)communicators[typeof(Q)];
        }

        protected override async Task<bool> Setup()
        {
            Logger.Debug(tag: DEBUG_TAG, cargo: $"Setup time - connect communicator!");
            bool baseResult = await base.Setup();

            if (baseResult)
            {
                bool result = true;

                foreach (ICommunicator<IProtocol> communicator in communicators.Values)
                {
                    if (communicator != null && communicator.Connected == false)
                    {
                        // Connecting stops at the first failure, so the remaining communicators
                        // stay unconnected and false is returned.
                        result &= await communicator.Connect(timeout: SetupAttemptTimeout);

                        if (!result)
                        {
                            break;
                        }
                    }
                }

                return result;
            }

            return false;
        }

        public override bool Cancel()
        {
            if (base.Cancel())
            {
                bool result = true;
                foreach (ICommunicator<IProtocol> communicator in communicators.Values)
                {
                    // The &= still calls Cancel on every communicator after one returns false; the
                    // result is true only if all of them succeed.
                    result &= communicator.Cancel();
                }
                return result;
            }

            return false;
        }

        protected override async Task<bool> Cleanup(SessionCleanupBehaviour behavior = SessionCleanupBehaviour.Gracefully)
        {
            Logger.Debug(tag: DEBUG_TAG, cargo: $"CleanUp time - cleanup communicator!");
            bool result = await base.Cleanup(behavior);

            if (result)
            {
                foreach (ICommunicator<IProtocol> communicator in communicators.Values)
                {
                    // A failed communicator Cleanup only skips that communicator's wait; the
                    // method still returns true once the base cleanup succeeded.
                    bool communicatorResult = await communicator.Cleanup();

                    if (communicatorResult && behavior == SessionCleanupBehaviour.Gracefully)
                    {
                        // Only a graceful cleanup waits for the communicator to finish; any other
                        // behaviour moves straight on to the next one.
                        await communicator.AwaitCleanup(TimeSpan.FromSeconds(AwaitDisconnectTimeoutSeconds));
                    }
                }

                return true;
            }

            return false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (ICommunicator<IProtocol> communicator in communicators.Values)
                {
                    // Unsubscribing first means a disconnect raised by the disposed communicator
                    // no longer schedules a session Cleanup.
                    communicator.OnDisconnected -= Communicator_OnDisconnected;
                    communicator.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Called when communicator disconnectes
        /// </summary>
        protected virtual void OnConnectionDisconnected()
        {
            // Ignore
        }

        /// <summary>
        /// Callback for when communicator disconnected!
        /// </summary>
        private void Communicator_OnDisconnected(object sender, CommunicatorDisconnectedEventArgs e)
        {
            Logger.Debug(tag: DEBUG_TAG, cargo: $"Communicator disconnected!");

            // The subclass hook runs synchronously on the raising thread, before cleanup is
            // scheduled.
            OnConnectionDisconnected();

            // Cleanup session
            _ = Task.Run(async () =>
            {
                // Runs on the thread pool with the default graceful behaviour; the handler does
                // not wait for it, and its result is discarded.
                _ = await Cleanup();
            });
        }

        private void AddCommunicator(ICommunicator<IProtocol> communicator)
        {
            communicator.OnDisconnected += Communicator_OnDisconnected;
            // A second communicator of the same concrete type makes Dictionary.Add throw
            // ArgumentException.
            communicators.Add(communicator.GetType(), communicator);
        }        
    }
}
