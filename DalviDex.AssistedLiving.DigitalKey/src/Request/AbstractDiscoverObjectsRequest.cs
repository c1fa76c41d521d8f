/*
 * Runs one Bluetooth scan for devices advertising either of two fixed service UUIDs and turns each
 * reported device into an object of type T. ProcessRequest subscribes OnDeviceDiscovered to the
 * manager's device-found event and awaits the scan. It then unsubscribes and returns the collected
 * objects wrapped in R. Each callback runs DidDiscoveredDevice under a one-slot semaphore, so one
 * handler at a time touches the identifier list and result set, and the final copy waits for that
 * same slot. Subclasses supply the lookup from advertised name and address to T, and may set the
 * timeout and scan type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SharedCore.Device;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Request;
using SharedCore.Request.Dependency;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.Request;
using DalviDex.Bluetooth;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    public abstract class AbstractDiscoverObjectsRequest<T, R> : AbstractLoggedInRequest<R, IDigitalKeySupportedCore> where T:RenritoObject where R: AbstractDiscoverObjectsResponse<T>, new()
    {
        private readonly string DEBUG_TAG = "AbstractDiscoverObjectsRequest";

        /// <summary>
        /// One slot serializes device handlers with each other and with the final result copy in
        /// ProcessRequest.
        /// </summary>
        private readonly SemaphoreSlim discoveredDeviceSemaphoreSlim = new SemaphoreSlim(1);
        /// <summary>
        /// Replaced at the start of every ProcessRequest, so a cancel from an earlier run doesn't
        /// abort the handlers of a new one.
        /// </summary>
        private CancellationTokenSource discoveredDeviceCancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Repeats are filtered by the identifier list before the lookup; this set only adds T's
        /// own equality on top.
        /// </summary>
        private readonly HashSet<T> discoveredObjects;
        /// <summary>
        /// Holds the serial numbers, names and addresses already handled in this run; blank values
        /// are never added.
        /// </summary>
        private readonly List<string> UniqueDeviceIdentifiers = new List<string>();

        /// <summary>
        /// When set, this wins over DiscoveryTimeout and is written into it, so the value persists
        /// for later runs of this instance.
        /// </summary>
        public TimeSpan? OverrideDiscoveryDuration { get; set; }
        protected TimeSpan DiscoveryTimeout { get; set; }
        protected BluetoothDiscoveryType DiscoveryType { get; set; }

        protected AbstractDiscoverObjectsRequest()
        {
            discoveredObjects = new HashSet<T>();
        }

        public override RequestDependency[] GetRequestDependencies()
        {
            return new[] { new RequestDependency(RequestDependencyType.WithoutDependencies) };
        }

        /// <summary>
        /// Base checks run first, and a disabled adapter fails with DeviceBluetoothIsDisabled
        /// before any permission prompt.
        /// </summary>
        protected override async Task VerifyPreconditions()
        {
            await base.VerifyPreconditions();

            if (!Core.BluetoothManager.IsBluetoothEnabled)
                throw new SharedCoreException(SharedCoreErrorCode.DeviceBluetoothIsDisabled);

            await DevicePermissions.CheckAndRequestBluetoothPermissionAsync();
        }

        protected override async Task<R> ProcessRequest()
        {
            // Clearing both collections lets the same instance be processed again without carrying
            // over earlier results.
            discoveredObjects.Clear();
            UniqueDeviceIdentifiers.Clear();

            Logger.Debug(DEBUG_TAG, "Time to discover!", "ProcessRequest", 69);
            UpdateStatus(null, true);
            discoveredDeviceCancellationTokenSource = new CancellationTokenSource();

            // Subscribed before the scan starts so devices reported during the scan are not
            // missed.
            Core.BluetoothManager.BluetoothDeviceFound += OnDeviceDiscovered;

            // A zero timeout counts as unset. A subclass that never assigned it scans for 10 s,
            // and those 10 s stay stored for later runs. A configured 30 s with a 5 s override
            // scans for 5 s.
            if (DiscoveryTimeout.TotalSeconds == 0)
            {
                Logger.Debug(DEBUG_TAG, "Missing timeout for discovery -- using 10 seconds as default value", "ProcessRequest", 78);
                DiscoveryTimeout = TimeSpan.FromSeconds(10);
            }
            else
            {
                Logger.Debug(DEBUG_TAG, $"Using {DiscoveryTimeout.TotalSeconds} seconds as timeout, due to configuration.", "ProcessRequest", 82);
            }

            if (OverrideDiscoveryDuration != null)
            {
                Logger.Debug(DEBUG_TAG, $"Discovery timeout has been overridded using {OverrideDiscoveryDuration.Value.TotalSeconds} seconds as timeout instead.", "ProcessRequest", 86);
                DiscoveryTimeout = OverrideDiscoveryDuration.Value;
            }

            try
            {
                // Handed to the manager to limit the scan to devices carrying these service UUIDs.
                var selectUUID = new List<Guid>
                {
                    Guid.Parse("1fc73f30-3c4c-4867-ab73-8c4f8363e873"),
                    Guid.Parse("0877ABA4-806F-4067-98D5-07419D2CF010")
                };
                                          
                await Core.BluetoothManager.DiscoverBluetoothDevice(DiscoveryType, DiscoveryTimeout, selectUUID);
            }
            catch (Exception e)
            {
                // Scan failures are logged and swallowed, so the request still returns whatever
                // was collected before the failure, possibly an empty array.
                Logger.Error(DEBUG_TAG, $"Exception discovering objects; {e}", e, "ProcessRequest", 97);
            }

            Logger.Debug(DEBUG_TAG, "Done discovering", "ProcessRequest", 100);
            // Unsubscribing here stops later callbacks from adding to the result set after it has
            // been copied. A handler already past the semaphore may still finish, so the copy
            // below waits for the semaphore first.
            Core.BluetoothManager.BluetoothDeviceFound -= OnDeviceDiscovered;
            // Drops every subscriber of DiscoveredObject, so handlers still running after this
            // raise no event, and listeners must subscribe again before the next run.
            DiscoveredObject = null;

            // Unlike the handlers, this wait takes no token, so the copy still happens after
            // Cancel.
            await discoveredDeviceSemaphoreSlim.WaitAsync();
            try
            {
                // ToArray takes a snapshot, so later changes to the set don't reach the returned
                // response.
                return new R { DiscoveredObjects = discoveredObjects.ToArray() };
            }
            finally
            {
                discoveredDeviceSemaphoreSlim.Release();
            }
        }

        /// <summary>
        /// A null result means no known object matched, and the device is then reported with its
        /// raw name and address.
        /// </summary>
        protected abstract Task<T> FindMatchingObjectForDiscoveredProperties(string name, string macAddress);

        public override bool IsCancellable()
        {
            return true;
        }

        /// <summary>
        /// Only when the base cancel succeeds: cancelling the token makes handlers still waiting
        /// for the semaphore give up, and the scan is stopped.
        /// </summary>
        public override bool Cancel()
        {
            if (base.Cancel())
            {
                discoveredDeviceCancellationTokenSource.Cancel();

                Core.BluetoothManager.StopDiscoverBluetoothDevices();
                return true;
            }

            return false;
        }

        private void OnDeviceDiscovered(object sender, DiscoveredDeviceEventArgs e)
        {
            // Starts the async handler without awaiting it, so the manager's event returns at
            // once; the semaphore decides the order in which devices are processed.
            DidDiscoveredDevice(e).ForgetOrThrow("OnDeviceDiscovered");
        }
        private async Task DidDiscoveredDevice(DiscoveredDeviceEventArgs e)
        {
            var semaphoreAcquired = false;
            try
            {
                // Throws OperationCanceledException once Cancel has run, leaving semaphoreAcquired
                // false so the finally doesn't release a slot it never took.
                await discoveredDeviceSemaphoreSlim.WaitAsync(discoveredDeviceCancellationTokenSource.Token);
                semaphoreAcquired = true;
                // A device is skipped if either its name or its address was recorded earlier. For
                // matched devices the recorded values are the object's serial and address, which
                // may differ from the advertised ones.
                if(UniqueDeviceIdentifiers.Contains(e.Name) || UniqueDeviceIdentifiers.Contains(e.DeviceAddress))
                {
                    Logger.Info(DEBUG_TAG, $"Device already discovered this request, ignoring it! Name: {e.Name}. Address: {e.DeviceAddress}.", "DidDiscoveredDevice", 147);
                    return;
                }

                // Skips only when both name and address are blank; one of them is enough to
                // attempt a lookup.
                if(!string.IsNullOrWhiteSpace(e.Name) == false && string.IsNullOrWhiteSpace(e.DeviceAddress)) 
                {
                    Logger.Info(DEBUG_TAG, "Decive has no Serial or no Address. Ignoring!", "DidDiscoveredDevice", 152);
                       return;
                }

                T discoveredObject = await FindMatchingObjectForDiscoveredProperties(e.Name, e.DeviceAddress);

                var args = new DiscoveredObjectEventArgs<T>
                {
                    Object = discoveredObject,
                    RSSI = e.RSSI
                };

                // Both branches record identifiers, so later reports of the same device, known or
                // unknown, are ignored; only known devices enter the result set.
                if (discoveredObject != null)
                {
                    Logger.Info(DEBUG_TAG, $"Matching object found! Name: {discoveredObject.SerialNumber}. Address: {discoveredObject.DeviceAddress}.", "DidDiscoveredDevice", 168);
                    discoveredObjects.Add(discoveredObject);
                    args.SerialNumber = discoveredObject.SerialNumber;
                    args.Address = discoveredObject.DeviceAddress;
                    if (!string.IsNullOrWhiteSpace(discoveredObject.SerialNumber))
                    {
                        UniqueDeviceIdentifiers.Add(discoveredObject.SerialNumber);
                    }
                    if (!string.IsNullOrWhiteSpace(discoveredObject.DeviceAddress))
                    {
                        UniqueDeviceIdentifiers.Add(discoveredObject.DeviceAddress);
                    }
                }
                else
                {
                    Logger.Info(DEBUG_TAG, $"Device found, but it is unknown! Name: {e.Name}. Address: {e.DeviceAddress}.", "DidDiscoveredDevice", 182);
                    args.SerialNumber = e.Name;
                    args.Address = e.DeviceAddress;
                    if (!string.IsNullOrWhiteSpace(e.Name))
                    {
                        UniqueDeviceIdentifiers.Add(e.Name);
                    }
                    if (!string.IsNullOrWhiteSpace(e.DeviceAddress))
                    {
                        UniqueDeviceIdentifiers.Add(e.DeviceAddress);
                    }
                }
                // Also raised for unknown devices, with a null Object and the raw name and
                // address.
                DiscoveredObject?.Invoke(this, args);

            }
            catch (OperationCanceledException)
            {
                Logger.Info(DEBUG_TAG, "Discovery of devices cancelled, before proccessing DeviceName: " + e.Name + " (" + e.DeviceAddress + ").", "DidDiscoveredDevice", 198);
            }
            finally
            {
                if (semaphoreAcquired)
                {
                    discoveredDeviceSemaphoreSlim.Release();
                }
            }

        }

        public event EventHandler<DiscoveredObjectEventArgs<T>> DiscoveredObject;
    }
}
