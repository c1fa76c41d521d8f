using System.ComponentModel;
using DalviDex.AssistedLiving.DigitalKey.Model;

namespace QuabeLio.Pages.Common
{
    /// <summary>
    /// A lock in the lock testinator lists: whether it is ticked for a test run and the result text
    /// of its run, both raised through PropertyChanged for the bound rows.
    /// </summary>
    internal class CheckableLock : INotifyPropertyChanged
    {
        private bool isChecked;
        private string resultText = string.Empty;

        public CheckableLock(Lock lockObject)
        {
            Lock = lockObject;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Lock Lock { get; }

        public string SerialNumber => Lock.SerialNumber;

        public LockProtocolType Protocol => Lock.Protocol;

        public bool IsChecked
        {
            get => isChecked;
            set
            {
                if (isChecked != value)
                {
                    isChecked = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));
                }
            }
        }

        public string ResultText
        {
            get => resultText;
            set
            {
                if (resultText != value)
                {
                    resultText = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ResultText)));
                }
            }
        }
    }
}
