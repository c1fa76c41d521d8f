/*
 * A pausable and cancellable job whose Call returns a result of type T.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Transfer
{
    public interface ICallable<T>
    {
        T Call();

        void Pause();

        void Resume();

        void Cancel();
    }
}
