/*
 * Disposable view-model contract, covariant in its core type, that exposes an NFC manager and an
 * NFC visibility flag.
 */
using System;
using SharedCore;
using SharedCore.Model;
using SharedCore.NFC;

namespace SharedUI.ViewModels
{
    public interface IRenritoViewModel<out C> : IDisposable
        where C : ISharedCore
    {
        NfcManager NfcManager { get; }

        bool ShowNfc { get; }
    }
}
