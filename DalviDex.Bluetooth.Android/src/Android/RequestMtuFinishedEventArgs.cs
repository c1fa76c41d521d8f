using Android.Bluetooth;

namespace DalviDex.Bluetooth.Android
{
    /// <summary>
    ///     This holds details about the request MTU finished event.
    /// </summary>
    internal class RequestMtuFinishedEventArgs : GattCentralEventArgs
    { 
        #region Properties

        /// <summary>
        ///     The new Mtu of the connection if successful.
        /// </summary>
        internal int? Mtu { get; }

        #endregion

        #region Constructors

        /// <summary>
        ///     Constructor for <see cref="RequestMtuFinishedEventArgs" />.
        /// </summary>
        /// <param name="status">The <see cref="GattStatus" />.</param>
        /// <param name="mtu">The new MTU.</param>
        public RequestMtuFinishedEventArgs(GattStatus status, int mtu) 
            : base(status)
        {
            // The int is stored in a nullable property, so in this constructor it always has a
            // value, even when the status is not success.
            Mtu = mtu;
        }
        #endregion
    }
}
