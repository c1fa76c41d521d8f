/*
 * Keeps the settings manager and a model event manager built over the given SQLite storage, so
 * subclasses share both from construction on.
 */
using SharedCore.Model.EventManager;
using SharedCore.Settings;
using SharedCore.Storage.BaseSQLite;

namespace DalviDex.AssistedLiving.Model
{
    public class AbstractModelManager
    {
        public IModelEventManager EventManager { get; private set; }

        protected readonly ISettingsManager settingsManager;

        public AbstractModelManager(IBaseSQLiteStorage baseSQLiteStorage, ISettingsManager settingsManager)
        {
            this.settingsManager = settingsManager;
            // Each instance builds its own event manager, and only this class can replace it
            // because the setter is private.
            this.EventManager = new ModelEventManager(baseSQLiteStorage);
        }
    }
}
