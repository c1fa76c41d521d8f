/*
 * Tests the lock communicators and the SMP transport against in-memory fakes. Each lock test
 * starts a command without awaiting it, reads the bytes it wrote through the fake lock's
 * NextWrite, then feeds a reply through Receive and checks how the command's task ends. A notice
 * received before a command sets the challenge that the command then answers. The Tyra and Gunhild
 * frames are checked byte by byte, up to their CRC-16 trailer. The SMP tests drive
 * DfuSessionTransport through a fake Bluetooth manager and characteristic: an unreachable device,
 * a late response after a timeout, and an unreadable payload.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Communication.Communicators.Gunhild;
using DalviDex.AssistedLiving.DigitalKey.Communication.Communicators.Harald;
using DalviDex.AssistedLiving.DigitalKey.Communication.Communicators.Tyra;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Response;
using DalviDex.AssistedLiving.DigitalKey.Communication.Transports;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.Settings;
using RalteVia.Tests.Bluetooth;
using RalteVia.Tests.SharedCore;
using SharedCore.Helpers;
using Xunit;

namespace RalteVia.Tests.DigitalKey
{
    /// <summary>
    /// The lock commands as 006 frames them (Tyra: 6-byte head, Gunhild: 10-byte head, both with a
    /// CRC-16 over head and payload, low byte first) and the lock's replies as 006 parses them.
    /// </summary>
    public class LockProtocolTests
    {
        [Fact]
        public async Task TyraLoginIsFramedWithLengthAnsweredChallengeAndCrcAndItsReplyIsRead()
        {
            var link = new TyraLink();
            using var communicator = new TyraLockCommunicator(link);

            // The lock speaks first (a lock-controlled notice) and so sets the challenge 11 22 33.
            link.Receive(LockLink.Packet(new byte[] { 0xA0, 9, 0, 0x11, 0x22, 0x33, 0x00 }));

            // The task is held rather than awaited, so the test can inspect the written frame
            // first and only then supply the reply that completes it.
            Task<int> login = communicator.Login(0x01020304, 0x0A0B, 3);
            byte[] sent = await link.Lock.NextWrite();

            // 21 bytes are 3 of command and little-endian length, 3 challenge bytes, 8 bytes of
            // arguments, a 4-byte timestamp, 1 byte for the last argument and a 2-byte CRC.
            Assert.Equal(21, sent.Length);
            Assert.Equal(new byte[] { 0x01, 21, 0 }, sent[..3]);
            // Each challenge byte is XORed with its own key byte, for example 0x11 ^ 9 = 0x18 and
            // 0x22 ^ 5 = 0x27.
            Assert.Equal(new byte[] { 0x11 ^ 9, 0x22 ^ 5, 0x33 ^ 8 }, sent[3..6]);
            // 0x01020304 is written low byte first as 04 03 02 01, then 0x0A0B as 0B 0A, followed
            // by two zero bytes.
            Assert.Equal(new byte[] { 4, 3, 2, 1, 0x0B, 0x0A, 0, 0 }, sent[6..14]);
            // The timestamp is read from offset 14 and must fall within the last minute or at most
            // one second ahead, which allows for the clock moving while the test runs.
            Assert.InRange(ByteHelper.ByteArrayToInt(sent, 14), DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60, DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 1);
            Assert.Equal(3, sent[18]);
            // The CRC covers the first 19 bytes, everything but itself, and is appended low byte
            // first.
            int crc = ByteHelper.CalculateCRC16(sent, 19);
            Assert.Equal(new byte[] { (byte)(crc & 0xFF), (byte)(crc >> 8) }, sent[19..]);

            // Reply: status OK, then the lock's one-byte answer.
            link.Receive(LockLink.Packet(new byte[] { 0x01, 10, 0, 0x44, 0x55, 0x66, 0x00 }, 42));
            // The login result is the byte that follows the reply's 7-byte head, here 42.
            Assert.Equal(42, await login);
        }

        [Fact]
        public async Task TyraReplyWithABadChecksumIsDroppedAndTheNextGoodReplyAnswers()
        {
            var link = new TyraLink();
            using var communicator = new TyraLockCommunicator(link);

            Task<int> login = communicator.Login(7, 9, 1);
            await link.Lock.NextWrite();

            byte[] corrupt = LockLink.Packet(new byte[] { 0x01, 10, 0, 1, 2, 3, 0x00 }, 1);
            // Flipping every bit of the last CRC byte makes the frame fail its check, so it must
            // be ignored without ending the login.
            corrupt[^1] ^= 0xFF;
            link.Receive(corrupt);
            Assert.False(login.IsCompleted);

            // Arrives in two pieces, as BLE notifications do.
            byte[] good = LockLink.Packet(new byte[] { 0x01, 10, 0, 1, 2, 3, 0x00 }, 2);
            // Splitting the frame after 4 bytes makes the communicator hold the partial frame
            // until the rest arrives.
            link.Receive(good[..4]);
            link.Receive(good[4..]);
            Assert.Equal(2, await login);
        }

        [Fact]
        public async Task TyraLockRefusingACommandFailsItWithTheMatchingError()
        {
            var link = new TyraLink();
            using var communicator = new TyraLockCommunicator(link);

            Task unlock = communicator.Unlock();
            byte[] sent = await link.Lock.NextWrite();
            // A length of 9 is the 6-byte head, one payload byte and the 2-byte CRC.
            Assert.Equal(new byte[] { 0x20, 9, 0 }, sent[..3]);
            Assert.Equal(1, sent[6]);

            // Status 8: invalid command.
            link.Receive(LockLink.Packet(new byte[] { 0x20, 9, 0, 1, 2, 3, 8 }));
            // Status byte 8 faults the unlock task with BluetoothInvalidCommand rather than
            // completing it.
            var refused = await Assert.ThrowsAsync<DigitalKeyException>(() => unlock);
            Assert.Equal(DigitalKeyErrorCode.BluetoothInvalidCommand, refused.GetEnumErrorCode());
        }

        [Fact]
        public async Task TyraAnswersALockRequestAfterARefusedCommandAndThenSendsTheNextCommand()
        {
            var link = new TyraLink();
            using var communicator = new TyraLockCommunicator(link);

            Task unlock = communicator.Unlock();
            await link.Lock.NextWrite();
            link.Receive(LockLink.Packet(new byte[] { 0x20, 9, 0, 1, 2, 3, 8 }));
            await Assert.ThrowsAsync<DigitalKeyException>(() => unlock);

            // The lock asks for firmware data (sync id, offset); the phone answers it.
            link.Receive(LockLink.Packet(new byte[] { 0xF2, 16, 0, 1, 2, 3 }, new byte[8]));
            // The answer's first byte, 0x72, is the request's 0xF2 with its high bit cleared.
            Assert.Equal(0x72, (await link.Lock.NextWrite())[0]);

            // A fresh unlock after the refusal and the firmware request must still be written and
            // complete on status 0.
            unlock = communicator.Unlock();
            Assert.Equal(0x20, (await link.Lock.NextWrite())[0]);
            link.Receive(LockLink.Packet(new byte[] { 0x20, 9, 0, 1, 2, 3, 0 }));
            await unlock;
        }

        [Fact]
        public async Task HaraldCommandAfterAFailedWriteIsSentAndAnswered()
        {
            using var folder = new TempFolder();
            var core = new TestCore(folder.File("core.db"), true);
            // The device's Bluetooth address is stored before the communicator is built from these
            // settings.
            await core.Settings.UpdateCoreSetting(AssistedLivingSettingTypes.DeviceBluetoothAddress, "C0:FF:EE:00:00:01");
            var link = new HaraldLink { FailNextWrite = true };
            using var communicator = new HaraldLockCommunicator(link, core.Settings);

            // The fake write fails once, and that failure reaches the caller as a
            // DigitalKeyException.
            await Assert.ThrowsAsync<DigitalKeyException>(() => communicator.Unlock());

            Task unlock = communicator.Unlock();
            Assert.Equal(0x46, (await link.Lock.NextWrite())[0]);
            // Ack: status, length 9, challenge, checksum of the seven bytes before it, command.
            byte[] ack = { 0x80, 9, 0, 1, 2, 3, 4, 0, 0x46 };
            // The checksum is the byte sum of the seven bytes before it: 0x80 + 9 + 1 + 2 + 3 + 4
            // = 147 (0x93).
            ack[7] = (byte)(0x80 + 9 + 1 + 2 + 3 + 4);
            link.Receive(ack);
            await unlock;
        }

        [Fact]
        public async Task GunhildUnlockIsFramedWithTenByteHeadAnsweredChallengeAndCrc()
        {
            var link = new GunhildLink();
            using var communicator = new GunhildLockCommunicator(link);

            // The lock's "unlocked" notice carries the challenge 1..6.
            link.Receive(LockLink.Packet(new byte[] { 0xC0, 0x00, 12, 0, 1, 2, 3, 4, 5, 6 }));

            Task unlock = communicator.Unlock();
            byte[] sent = await link.Lock.NextWrite();

            // 14 bytes are the 10-byte head, the 2-byte payload 01 00 and the 2-byte CRC; bytes 2
            // and 3 carry that length.
            Assert.Equal(14, sent.Length);
            Assert.Equal(new byte[] { 0x20, 0x00, 14, 0 }, sent[..4]);
            // Only three answered challenge bytes are checked: 6 ^ 0x55 = 0x53 at byte 4, 1 ^ 0xA5
            // = 0xA4 at byte 6, and 3 ^ 0x5A = 0x59 at byte 9.
            Assert.Equal(6 ^ 0x55, sent[4]);
            Assert.Equal(1 ^ 0xA5, sent[6]);
            Assert.Equal(3 ^ 0x5A, sent[9]);
            Assert.Equal(new byte[] { 0x01, 0x00 }, sent[10..12]);
            int crc = ByteHelper.CalculateCRC16(sent, 12);
            Assert.Equal(new byte[] { (byte)(crc & 0xFF), (byte)(crc >> 8) }, sent[12..]);

            // A reply whose checksum does not match is dropped; the good one ends the command.
            byte[] corrupt = LockLink.Packet(new byte[] { 0x20, 0x08, 12, 0, 9, 9, 9, 9, 9, 9 });
            // One flipped bit in the payload is enough for the CRC to no longer match.
            corrupt[5] ^= 0x01;
            link.Receive(corrupt);
            Assert.False(unlock.IsCompleted);
            link.Receive(LockLink.Packet(new byte[] { 0x20, 0x00, 12, 0, 9, 9, 9, 9, 9, 9 }));
            await unlock;
        }

        [Fact]
        public void GunhildLockControlNoticeGivesTheOutcomeAndTheBatteryReadings()
        {
            var link = new GunhildLink();
            using var communicator = new GunhildLockCommunicator(link);
            LockControlledFinishedEventArgs finished = null;
            // The handler only records the event's arguments, and the assertions right after
            // Receive show that the event is raised before Receive returns.
            communicator.LockControlledFinished += (sender, e) => finished = e;

            // Lock information: version 2, voltage 3000, voltage under load 2800.
            byte[] information = { 2, 0, 0xB8, 0x0B, 0xF0, 0x0A };
            // With 39 in the second head byte the notice reports failure and a bad battery; with
            // 0x00, as below, it reports success and no bad battery.
            link.Receive(LockLink.Packet(new byte[] { 0xA0, 39, 18, 0, 1, 2, 3, 4, 5, 6 }, information));

            Assert.NotNull(finished);
            Assert.False(finished.Success);
            Assert.True(finished.BadBattery);
            Assert.Equal(3000, finished.LockInformation.Voltage);
            Assert.Equal(2800, finished.LockInformation.VoltageWithLoad);

            finished = null;
            link.Receive(LockLink.Packet(new byte[] { 0xA0, 0x00, 18, 0, 1, 2, 3, 4, 5, 6 }, information));
            Assert.True(finished.Success);
            Assert.False(finished.BadBattery);
        }

        [Fact]
        public async Task SmpRequestToALockThatCannotBeFoundFailsAsDisconnected()
        {
            var transport = new DfuSessionTransport(new FakeBluetoothManager { Unreachable = true }, "KE0000001", "C0:FF:EE:00:00:01", string.Empty);

            // Send is run on the thread pool so that the test can bound how long it waits for it.
            Task send = Task.Run(() => transport.Send<McuMgrResponse>(SmpRequest, typeof(McuMgrResponse)));

            // Racing against a 20-second delay turns a hang into a failed assertion instead of a
            // stalled run.
            Assert.Same(send, await Task.WhenAny(send, Task.Delay(TimeSpan.FromSeconds(20))));
            await Assert.ThrowsAsync<McuMgrDisconnectedException>(() => send);
        }

        [Fact]
        public async Task SmpRequestAfterOneThatTimedOutGetsItsOwnResponseNotTheLateOne()
        {
            var smp = new SmpCharacteristic();
            var bluetooth = new FakeBluetoothManager();
            bluetooth.DeviceServices.Add(new SmpService(smp));
            var transport = new DfuSessionTransport(bluetooth, "KE0000001", "C0:FF:EE:00:00:01", string.Empty);

            Task first = Task.Run(() => transport.Send<McuMgrResponse>(SmpRequest, typeof(McuMgrResponse)));
            await smp.Lock.NextWrite();
            // No response is delivered, so the first request ends in McuMgrException.
            await Assert.ThrowsAsync<McuMgrException>(() => first);

            // The first request's response (rc 1) arrives after it has timed out.
            var delivered = new SemaphoreSlim(0);
            // The semaphore is released once the characteristic reports the data read, so the late
            // rc 1 response is consumed before the second request starts.
            smp.CharacteristicDataRead += (sender, e) => delivered.Release();
            smp.OnDataAvailable(SmpResponse(1));
            await delivered.WaitAsync();

            Task<McuMgrResponse> second = Task.Run(() => transport.Send<McuMgrResponse>(SmpRequest, typeof(McuMgrResponse)));
            await smp.Lock.NextWrite();
            smp.OnDataAvailable(SmpResponse(0));
            // The second request must see its own rc 0, not the stale rc 1.
            Assert.Equal(0, (await second).Rc);
        }

        [Fact]
        public async Task SmpRequestWhoseResponseCannotBeReadFailsItsCallback()
        {
            var smp = new SmpCharacteristic();
            var bluetooth = new FakeBluetoothManager();
            bluetooth.DeviceServices.Add(new SmpService(smp));
            var transport = new DfuSessionTransport(bluetooth, "KE0000001", "C0:FF:EE:00:00:01", string.Empty);
            var callback = new SmpCallback();

            transport.Send(SmpRequest, typeof(McuMgrResponse), callback);
            await smp.Lock.NextWrite();
            // The payload is a lone CBOR break byte, which is no CBOR item.
            smp.OnDataAvailable(new byte[] { 1, 0, 0, 1, 0, 1, 0, 0, 0xFF });

            Assert.Same(callback.Result, await Task.WhenAny(callback.Result, Task.Delay(TimeSpan.FromSeconds(20))));
            // The callback's Result yields the exception that the decoding failure produced.
            Assert.IsType<McuMgrException>(await callback.Result);
        }

        /// <summary>
        /// The 8-byte head gives a length of 0 in bytes 2 and 3, so the request carries no payload.
        /// </summary>
        private static readonly byte[] SmpRequest = { 0, 0, 0, 0, 0, 1, 0, 0 };

        /// <summary>
        /// An SMP response: the 8-byte head (read response, length 5) and the CBOR map {"rc": rc}.
        /// </summary>
        private static byte[] SmpResponse(byte rc) => new byte[] { 1, 0, 0, 5, 0, 1, 0, 0, 0xA1, 0x62, (byte)'r', (byte)'c', rc };
    }
}
