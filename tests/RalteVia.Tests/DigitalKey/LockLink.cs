using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Response;
using DalviDex.AssistedLiving.DigitalKey.Communication.Transports;
using DalviDex.Bluetooth;
using DalviDex.Bluetooth.Transport;
using SharedCore.Helpers;

namespace RalteVia.Tests.DigitalKey
{
    /// <summary>
    /// The lock's end of a link: what the app writes is queued for the test, and the test hands
    /// the app the lock's bytes.
    /// </summary>
    internal sealed class LockLink
    {
        private readonly BlockingCollection<byte[]> written = new BlockingCollection<byte[]>();

        public void Wrote(byte[] data) => written.Add(data);

        public Task<byte[]> NextWrite() => Task.Run(() =>
        {
            if (!written.TryTake(out byte[] data, TimeSpan.FromSeconds(5)))
            {
                throw new TimeoutException("the app wrote nothing to the lock");
            }
            return data;
        });

        /// <summary>
        /// A lock packet: the head, the payload and the CRC-16 of both, low byte first (framed as the
        /// host's simulated lock frames it).
        /// </summary>
        public static byte[] Packet(byte[] head, params byte[] payload) => AndroidHost.LockPackets.Packet(head, payload);
    }

    /// <summary>
    /// A link to a Tyra lock (any transport serves the Tyra protocol).
    /// </summary>
    internal sealed class TyraLink : AbstractTransport
    {
        public TyraLink()
        {
            Connected = true;
        }

        public LockLink Lock { get; } = new LockLink();

        public override TransportType TransportType => TransportType.Ble;

        public void Receive(byte[] data) => ReceivedTransportData(data);

        protected override Task<bool> SetupTransport(TimeSpan timeout, CancellationToken cancellationToken) => Task.FromResult(true);

        protected override Task<bool> WriteTransportData(byte[] data)
        {
            Lock.Wrote(data);
            return Task.FromResult(true);
        }
    }

    /// <summary>
    /// A BLE central link to a Gunhild lock, already set up.
    /// </summary>
    internal sealed class GunhildLink : BleCentralSessionTransport
    {
        public GunhildLink() : base(null, "KE0000001", "C0:FF:EE:00:00:01", string.Empty)
        {
            Connected = true;
        }

        public LockLink Lock { get; } = new LockLink();

        public void Receive(byte[] data) => ReceivedTransportData(data);

        protected override bool SetupServices() => true;

        protected override Task<bool> SetupCharacteristics() => Task.FromResult(true);

        protected override Task<bool> WriteTransportData(byte[] data)
        {
            Lock.Wrote(data);
            return Task.FromResult(true);
        }
    }

    /// <summary>
    /// A serial-port link to a Harald lock, already set up; a write can be made to fail once, as
    /// on a flaky link.
    /// </summary>
    internal sealed class HaraldLink : AbstractTransport
    {
        public HaraldLink()
        {
            Connected = true;
        }

        public LockLink Lock { get; } = new LockLink();

        public bool FailNextWrite { get; set; }

        public override TransportType TransportType => TransportType.Rfcomm;

        public override string GetRemoteAddress() => "C0:FF:EE:00:00:02";

        public void Receive(byte[] data) => ReceivedTransportData(data);

        protected override Task<bool> SetupTransport(TimeSpan timeout, CancellationToken cancellationToken) => Task.FromResult(true);

        protected override Task<bool> WriteTransportData(byte[] data)
        {
            if (FailNextWrite)
            {
                FailNextWrite = false;
                return Task.FromResult(false);
            }
            Lock.Wrote(data);
            return Task.FromResult(true);
        }
    }

    /// <summary>
    /// A Gunhild lock's SMP service, for FakeBluetoothManager's devices to offer.
    /// </summary>
    internal sealed class SmpService : AbstractService
    {
        public SmpService(SmpCharacteristic smp)
        {
            Uuid = new Guid("8d53dc1d-1db7-4cd3-868b-8a527460aa84");
            characteristics.Add(smp);
        }
    }

    /// <summary>
    /// The SMP characteristic: what the app writes to it is queued for the test.
    /// </summary>
    internal sealed class SmpCharacteristic : AbstractCharacteristic
    {
        public SmpCharacteristic()
        {
            Uuid = new Guid("da2e7828-fbce-4e01-ae9e-261174997c48");
        }

        public LockLink Lock { get; } = new LockLink();

        public override Task SetNotificationEnabled(bool enabledNotify, bool enableIndicate) => Task.CompletedTask;
        public override Task<byte[]> Read() => Task.FromResult(Value);

        public override Task Write(byte[] data, CharacteristicWriteType characteristicWriteType = CharacteristicWriteType.WithResponse)
        {
            Lock.Wrote(data);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// An SMP request's callback: Result is the response or the error it was given.
    /// </summary>
    internal sealed class SmpCallback : IMcuMgrCallback<McuMgrResponse>
    {
        private readonly TaskCompletionSource<object> result = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public Task<object> Result => result.Task;

        public void OnResponse(McuMgrResponse response) => result.TrySetResult(response);
        public void OnError(McuMgrException error) => result.TrySetResult(error);
    }
}
