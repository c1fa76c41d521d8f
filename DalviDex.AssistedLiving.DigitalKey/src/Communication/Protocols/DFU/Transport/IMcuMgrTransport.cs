using System;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Response;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Transport
{
    /// <summary>
    /// Carries McuMgr messages to a device. Send has a form that returns the response directly and
    /// a form that reports through IMcuMgrCallback. Both forms take the response class as a runtime
    /// Type as well as T.
    /// </summary>
    public interface IMcuMgrTransport
    {
        /// <summary>
        /// Tells callers which framing this transport uses: plain BLE, or CoAP over BLE or UDP.
        /// </summary>
        McuMgrScheme GetScheme();

        /// <summary>
        ///     Send data to the device.
        /// </summary>
        /// <param name="payload">data to be sent.</param>
        /// <typeparam name="T">Response type.</typeparam>
        /// <returns>Returns response.</returns>
        /// <exception cref="McuMgrException">if sending bytes and fetching response failed.</exception>
        T Send<T>(byte[] payload,Type responseType) where T : McuMgrResponse;

        /// <summary>
        ///     Send data to the device.
        /// </summary>
        /// <typeparam name="T">Response type.</typeparam>
        /// <param name="payload">McuMgr mesage bytes.</param>
        /// <param name="callback">call back to be used when we receive result of sent data.</param>
        /// <exception cref="McuMgrException">if sending request or fetching response fails.</exception>
        void Send<T>(byte[] payload, Type responseType, IMcuMgrCallback<T> callback) where T : McuMgrResponse;

        /// <summary>
        ///     Connect to peripheral.
        /// </summary>
        /// <param name="callback">Connection state callback. notifies if connection was successful or if there was an error
        ///     .</param>
        void Connect(IConnectionCallback callback);

        /// <summary>
        /// This is the counterpart of Connect; no callback reports when it finishes.
        /// </summary>
        void Release();

        /// <summary>
        ///     Add observer to notify about event > connected/disconnected and errors.
        /// </summary>
        /// <param name="observer">observer.</param>
        void AddObserver(IConnectionObserver observer);

        /// <summary>
        ///     Remove an observeer from the list.
        /// </summary>
        /// <param name="observer">observer.</param>
        void RemoveObserver(IConnectionObserver observer);

        /// <summary>
        /// Reports the result of one Connect call: OnConnected, OnDeferred while still connecting,
        /// or OnError with the cause.
        /// </summary>
        public interface IConnectionCallback
        {
            /// <summary>
            ///     previously established connection.
            /// </summary>
            void OnConnected();

            /// <summary>
            ///     if device is connecting.
            /// </summary>
            void OnDeferred();

            /// <summary>
            ///     Throws error.
            /// </summary>
            /// <param name="t">Error</param>
            void OnError(Exception t);
        }

        /// <summary>
        /// A long-lived listener added with AddObserver. Unlike IConnectionCallback, it hears every
        /// connect and disconnect rather than one result.
        /// </summary>
        public interface IConnectionObserver
        {
            void OnConnected();

            void OnDisconnected();
        }
    }
}
