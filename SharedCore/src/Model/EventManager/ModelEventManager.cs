using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SharedCore.Logging;
using SharedCore.Storage.BaseSQLite;

namespace SharedCore.Model.EventManager
{
    /// <summary>
    /// Tells listeners when model objects of a type are stored, changed or removed.
    /// </summary>
    public interface IModelEventManager
    {
        /// <summary>
        /// Calls handler(modelType, eventType, objectId) for each such event on a T; an empty
        /// objectId listens to every object of the type, otherwise to that object only. With
        /// invokeOnMainThread the handler runs on the UI thread.
        /// </summary>
        void ListenFor<T>(object owner, EventType eventType, string objectId, Func<Type, EventType, string, Task> handler, bool invokeOnMainThread = false);

        /// <summary>
        /// Removes what owner registered for this type, event and object id.
        /// </summary>
        void StopListen<T>(object owner, EventType eventType, string objectId);

        /// <summary>
        /// Tells the listeners of T about an event on the object with objectId.
        /// </summary>
        Task Send<T>(EventType eventType, string objectId);
    }

    /// <summary>
    /// The model event manager of one storage: every object the storage stores, changes or removes
    /// is reported to the listeners of its model type.
    /// </summary>
    public class ModelEventManager : IModelEventManager
    {
        private const string DEBUG_TAG = nameof(ModelEventManager);

        private class Listener
        {
            public object Owner;
            public Type ModelType;
            public EventType EventType;
            public string ObjectId;
            public Func<Type, EventType, string, Task> Handler;
            public bool InvokeOnMainThread;
        }

        private readonly object listenersLock = new object();
        private readonly List<Listener> listeners = new List<Listener>();

        public ModelEventManager(IBaseSQLiteStorage baseSQLiteStorage)
        {
            if (baseSQLiteStorage is BaseSQLiteStorage storage)
            {
                storage.ModelChanged += (modelType, eventType, objectId) => Send(modelType, eventType, objectId);
            }
        }

        public void ListenFor<T>(object owner, EventType eventType, string objectId, Func<Type, EventType, string, Task> handler, bool invokeOnMainThread = false)
        {
            lock (listenersLock)
            {
                listeners.Add(new Listener
                {
                    Owner = owner,
                    ModelType = typeof(T),
                    EventType = eventType,
                    ObjectId = objectId ?? string.Empty,
                    Handler = handler,
                    InvokeOnMainThread = invokeOnMainThread
                });
            }
        }

        public void StopListen<T>(object owner, EventType eventType, string objectId)
        {
            lock (listenersLock)
            {
                listeners.RemoveAll(l => ReferenceEquals(l.Owner, owner)
                                         && l.ModelType == typeof(T)
                                         && l.EventType == eventType
                                         && l.ObjectId == (objectId ?? string.Empty));
            }
        }

        public Task Send<T>(EventType eventType, string objectId)
        {
            return Send(typeof(T), eventType, objectId);
        }

        /// <summary>
        /// Calls the matching handlers one after another; a failing handler is logged and does not
        /// stop the others.
        /// </summary>
        internal async Task Send(Type modelType, EventType eventType, string objectId)
        {
            List<Listener> matching;
            lock (listenersLock)
            {
                matching = listeners.Where(l => l.ModelType.IsAssignableFrom(modelType)
                                                && l.EventType == eventType
                                                && (string.IsNullOrEmpty(l.ObjectId) || l.ObjectId == objectId)).ToList();
            }

            foreach (Listener listener in matching)
            {
                try
                {
                    if (listener.InvokeOnMainThread)
                    {
                        await Xamarin.Forms.Device.InvokeOnMainThreadAsync(() => listener.Handler(modelType, eventType, objectId));
                    }
                    else
                    {
                        await listener.Handler(modelType, eventType, objectId);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(DEBUG_TAG, $"Listener {listener.Owner?.GetType().Name} failed on {eventType} of {modelType.Name} {objectId}: {e}", e);
                }
            }
        }
    }
}
