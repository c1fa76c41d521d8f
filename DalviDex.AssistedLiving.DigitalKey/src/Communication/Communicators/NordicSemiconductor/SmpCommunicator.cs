/*
 * Front end for firmware upgrades over an SmpProtocol built on a DfuSessionTransport. Each
 * image-related call parses the raw firmware bytes with McuMgrImage.FromBytes and hands the image
 * to the matching protocol operation, returning that task unchanged. Progress events from the
 * protocol are re-raised with this communicator as sender; the handler is attached in the
 * constructor and detached in Dispose.
 */
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.NordicSemiconductor;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Images;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Communication.Transports;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Communicators.NordicSemiconductor
{
    internal class SmpCommunicator : AbstractCommunicator<SmpProtocol>
    {
        /// <summary>
        /// Raised whenever the protocol reports upgrade progress, with the protocol's own event
        /// args.
        /// </summary>
        internal event System.EventHandler<FirmwareUpgradeProgressChangedEventArgs> FirmwareUpgradeProgressChanged;

        public SmpCommunicator(DfuSessionTransport transport) : base(new SmpProtocol(transport))
        {
            Protocol.FirmwareUpgradeProgressChanged += Protocol_FirmwareUpgradeProgressChanged;
        }

        public override Task<bool> Cleanup(bool forced = false)
        {
            return base.Cleanup(forced);
        }

        public Task<SmpFirmwareState> ReadCurrentFirmwareState(byte[] firmwareToUpload)
        {
            // The bytes are parsed again on every call, so no image is kept between reading state,
            // uploading, testing and confirming.
            var image = McuMgrImage.FromBytes(firmwareToUpload);

            return Protocol.ReadCurrentFirmwareState(image);
        }

        public Task<bool> UploadFirmware(byte[] firmwareToUpload)
        {
            var image = McuMgrImage.FromBytes(firmwareToUpload);

            return Protocol.Upload(image);
        }

        public Task<bool> CancelUploadFirmware()
        {
            return Protocol.CancelFirmwareUpgrade();
        }

        public Task TestFirmware(byte[] firmwareToTest)
        {
            var image = McuMgrImage.FromBytes(firmwareToTest);

            return Protocol.TestFirmware(image);
        }

        public Task ConfirmFirmware(byte[] firmwareToTest)
        {
            var image = McuMgrImage.FromBytes(firmwareToTest);

            return Protocol.ConfirmFirmware(image);
        }

        internal Task RebootDevice()
        {
            return Protocol.Reboot();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaching the handler stops the protocol from calling back into a disposed
                // communicator.
                Protocol.FirmwareUpgradeProgressChanged -= Protocol_FirmwareUpgradeProgressChanged;
            }

            base.Dispose(disposing);
        }

        private void Protocol_FirmwareUpgradeProgressChanged(object sender, FirmwareUpgradeProgressChangedEventArgs e)
        {
            // Only the sender changes to this communicator; the args object is passed on as
            // received.
            FirmwareUpgradeProgressChanged?.Invoke(this, e);
        }
    }
}
