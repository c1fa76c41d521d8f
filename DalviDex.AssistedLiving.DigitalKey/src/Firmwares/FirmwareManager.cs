/*
 * Keeps two observable collections of firmware files, split by whether each file's content is
 * already downloaded, and keeps them in step with the model store. LoadFirmwares fills them from
 * the model manager. After that, insert, update, delete and clear events for FirmwareFile re-read
 * the changed file by its object id and put it in the right list, and losing digital-key
 * authorization empties both lists. Every add or remove goes through AddFirmware or
 * RemoveFirmware, which await WorkaroundHelpers.WaitForiOSBuffer after each single change, so a
 * bulk load proceeds one file at a time.
 */
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Authorization;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Model.Comparers;
using SharedCore.Authorization;
using SharedCore.Logging;
using SharedCore.Model;
using SharedCore.Model.EventManager;
using SharedCore.Helpers;
using DalviDex.AssistedLiving.Model;
using ModelManager = DalviDex.AssistedLiving.DigitalKey.Model.ModelManager;

namespace DalviDex.AssistedLiving.DigitalKey.Firmwares
{
    public class FirmwareManager
    {
        #region Fields

        private const string DEBUG_TAG = nameof(FirmwareManager);

        private readonly ModelManager modelManager;

        #endregion

        #region Constructors

        internal FirmwareManager(ModelManager modelManager, IDigitalKeyAuthorization digitalKeyAuthorization)
        {
            this.modelManager = modelManager;

            // AddFirmware puts a file into exactly one of these two lists. Both lists get the same
            // comparer type and a localized name from shared resources.
            this.DownloadedFirmwares = new ConcurrentObservableList<FirmwareFile>(new FirmwareFileNameComparer())
            {
                Name = SharedResources.Resources.SharedResource.TextDownloaded
            };

            this.FirmwaresToDownload = new ConcurrentObservableList<FirmwareFile>(new FirmwareFileNameComparer())
            {
                Name = SharedResources.Resources.SharedResource.TextAvailableForDownload
            };

            digitalKeyAuthorization.AuthorizationChanged += DigitalKeyAuthorization_AuthorizationChanged;

            // The four handlers receive only the object id of the changed FirmwareFile. Insert and
            // update then read the full record again from the model manager.
            modelManager.EventManager.ListenFor<FirmwareFile>(this, EventType.Inserted, string.Empty, OnFirmwareFileInsert, true);
            modelManager.EventManager.ListenFor<FirmwareFile>(this, EventType.Updated, string.Empty, OnFirmwareFileUpdate, true);
            modelManager.EventManager.ListenFor<FirmwareFile>(this, EventType.Deleted, string.Empty, OnFirmwareFileRemove, true);
            modelManager.EventManager.ListenFor<FirmwareFile>(this, EventType.Cleared, string.Empty, OnFirmwareFileCleared, true);
        }

        #endregion

        #region Properties

        public ConcurrentObservableList<FirmwareFile> DownloadedFirmwares { get; }
        public ConcurrentObservableList<FirmwareFile> FirmwaresToDownload { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Both lists are cleared first, so calling this again replaces the entries instead of
        /// duplicating them. Each file is then added in turn, with the per-change pause awaited
        /// every time.
        /// </summary>
        public async Task LoadFirmwares()
        {
            this.DownloadedFirmwares.Clear();
            this.FirmwaresToDownload.Clear();

            var firmwares = await this.modelManager.GetAllFirmwareFiles();

            foreach (var firmware in firmwares)
            {
                await this.AddFirmware(firmware);
            }

            Logger.Info(DEBUG_TAG, $"Preloaded {firmwares.Count} firmwares in total");
        }

        private async Task OnFirmwareFileInsert(System.Type modelType, EventType eventType, string objectId)
        {
            Logger.Debug(DEBUG_TAG, $"OnFirmwareFileInsert with id {objectId}");

            var firmwareFile = await this.modelManager.GetFirmwareFileByUUID(objectId);
            // If an insert event's id no longer resolves, the event is logged and ignored, and
            // both lists stay unchanged.
            if (firmwareFile == null)
            {
                Logger.Warn(DEBUG_TAG, $"Inserted firmware with id {objectId} could not be found");
                return;
            }

            await this.AddFirmware(firmwareFile);
        }

        private async Task OnFirmwareFileUpdate(System.Type modelType, EventType eventType, string objectId)
        {
            Logger.Debug(DEBUG_TAG, $"OnFirmwareFileUpdate with id {objectId}");

            var firmwareFile = await this.modelManager.GetFirmwareFileByUUID(objectId);
            if (firmwareFile == null)
            {
                Logger.Warn(DEBUG_TAG, $"Updated firmware with id {objectId} could not be found");
                return;
            }
            // Removing before adding lets a file whose HasDownloadedContent changed move from one
            // list to the other. If the lookup above misses, the method returns before this point,
            // so the old entry stays where it is.
            await this.RemoveFirmware(objectId);
            await this.AddFirmware(firmwareFile);
        }

        private async Task OnFirmwareFileRemove(System.Type modelType, EventType eventType, string objectId)
        {
            Logger.Debug(DEBUG_TAG, $"OnFirmwareFileRemove with id {objectId}");

            // RemoveFirmware returns the total removed from both lists, so zero means the id was
            // in neither list.
            var count = await this.RemoveFirmware(objectId);
            if (count == 0)
            {
                Logger.Warn(DEBUG_TAG, $"Removed firmware with id {objectId} could not be found");
            }
        }

        /// <summary>
        /// The lists are cleared synchronously, and a completed task is returned to fit the async
        /// handler signature.
        /// </summary>
        private Task OnFirmwareFileCleared(System.Type modelType, EventType eventType, string objectId)
        {
            Logger.Info(DEBUG_TAG, $"OnFirmwareFileCleared - Clearing firmwares");
            this.DownloadedFirmwares.Clear();
            this.FirmwaresToDownload.Clear();

            return Task.CompletedTask;
        }

        private async Task AddFirmware(FirmwareFile firmwareFile)
        {
            if (firmwareFile.HasDownloadedContent)
            {
                this.DownloadedFirmwares.Add(firmwareFile);
            }
            else
            {
                this.FirmwaresToDownload.Add(firmwareFile);
            }

            await WorkaroundHelpers.WaitForiOSBuffer();
        }

        private async Task<int> RemoveFirmware(string fileUUID)
        {
            // Removes by ObjectId from both lists and adds up the counts. For example, a file held
            // only in DownloadedFirmwares gives 1 + 0 = 1.
            int index = this.DownloadedFirmwares.RemoveAll(file => file.ObjectId == fileUUID);
            index += this.FirmwaresToDownload.RemoveAll(file => file.ObjectId == fileUUID);

            await WorkaroundHelpers.WaitForiOSBuffer();

            return index;
        }

        private Task DigitalKeyAuthorization_AuthorizationChanged(AuthorizationChangedEventArgs eventArgs)
        {
            // Only a change to unauthorized clears the lists. Regaining authorization does not
            // reload them here.
            if (!eventArgs.IsAuthorized)
            {
                Logger.Info(DEBUG_TAG, "Not authorized anymore. Clearing firmwares...");
                this.DownloadedFirmwares.Clear();
                this.FirmwaresToDownload.Clear();
            }

            return Task.CompletedTask;
        }

        #endregion
    }
}
