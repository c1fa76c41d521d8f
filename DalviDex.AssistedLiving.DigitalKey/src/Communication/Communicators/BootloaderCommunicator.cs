/*
 * Drives a bootloader session over a Bluetooth transport by sending BootloaderProtocol commands
 * and reading their short replies. GetBootloaderSize asks for a two-byte size, InitBoot sends the
 * start command, and SendLine sends one payload; each waits for a reply of the stated length.
 * InitBoot and SendLine judge a reply by scanning every byte for acknowledgement letters rather
 * than by checking a fixed position.
 */
using System;
using System.Threading.Tasks;

using SharedCore.Logging;
using SharedCore.Helpers;

using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols;
using DalviDex.Bluetooth.Transport;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Communicators {
    internal class BootloaderCommunicator : AbstractCommunicator<BootloaderProtocol> {

        private readonly String DEBUG_TAG;

        public BootloaderCommunicator(AbstractTransport transport) : base(new BootloaderProtocol(transport)) {
            // Id comes from the base communicator, and a field initializer cannot read instance
            // members, so the tag is built here in the constructor body.
            DEBUG_TAG = $"{Id} - {nameof(BootloaderCommunicator)}";
        }

        public async Task<Int32> GetBootloaderSize() {
            Logger.Debug(DEBUG_TAG, "Query bootloader size");

            var size = 0;
            try {
                var respBootloaderSize = await Protocol.Inquire(BootloaderProtocolCommand.CMD_READ_SIZE, 2);
                Logger.Debug(DEBUG_TAG, $"-> bootloader size resp: {ByteHelper.ByteArrayToString(respBootloaderSize, respBootloaderSize.Length)}");
                // The reply is big-endian: byte 0 is the high byte and byte 1 the low byte, so the
                // reply 0x01 0x2C gives 0x012C = 300.
                size |= respBootloaderSize[1]; // low bits
                size |= respBootloaderSize[0] << 8; // high bits
            } catch (Exception e) {
                Logger.Error(DEBUG_TAG, $"Failed fetching boot-loader size (reason: {e.Message}) -- let's fallback on code-default value!", e);
                // Any failure, including a null reply or one shorter than two bytes, lands here,
                // so callers always get a number and never an exception.
                size = 584;
            }

            Logger.Debug(DEBUG_TAG, $"--> bootloaderSize :{size}");

            return size;
        }

        public async Task<Boolean> InitBoot() {
            Logger.Debug(DEBUG_TAG, $"InitBoot request");
            var initBootResp = await Protocol.Inquire(BootloaderProtocolCommand.CMD_START, 1);
            Logger.Debug(DEBUG_TAG, $"-> init boot resp: {ByteHelper.ByteArrayToString(initBootResp, initBootResp.Length)}");

            // A byte equal to K or O in either case counts as success, so "ok", "OK" or a lone "O"
            // passes; an empty reply returns false.
            for (var i = 0; i < initBootResp.Length; i++) {
                if (Char.ToUpper((char)initBootResp[i]) == 'K' || Char.ToUpper((char)initBootResp[i]) == 'O') {
                    return true;
                }
            }

            return false;
        }


        public async Task<Boolean> SendLine(Byte[] payload) {
            var respSendLine = await Protocol.Inquire(BootloaderProtocolCommand.CMD_SEND, payload, 1);
            Logger.Debug(DEBUG_TAG, $"-> init boot resp: {ByteHelper.ByteArrayToString(respSendLine, respSendLine.Length)}");

            // Only K in either case counts here; unlike InitBoot, a reply holding only O returns
            // false.
            for (var i = 0; i < respSendLine.Length; i++) {
                if (Char.ToUpper((char)respSendLine[i]) == 'K') {
                    return true;
                }
            }

            return false;
        }
    }
}
