using SharedCore.Logging;
using SharedCore.Time;
using SharedResources.AutomationIds;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.Model;
using static VelriVex.AbstractVelriVex;

namespace QuabeLio.CustomControls.Repeaters.MessageRepeaters
{
    /// <summary>
    /// List entry for one message to a resident. Text, time and read state are computed from the
    /// message each time they are read.
    /// </summary>
    public class ClientMessageItem : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        private ClientMessageItem(ClientMessage message)
        {
            item = message;
        }

        /// <summary>
        /// Completes synchronously, since nothing is looked up. It only wraps the new item in a
        /// finished task.
        /// </summary>
        public static Task<ClientMessageItem> CreateClientMessageItem(ClientMessage message)
        {
            var retVal = new ClientMessageItem(message);
            return Task.FromResult(retVal);
        }

        ///<summary>Concern this item is for</summary>
        private ClientMessage item;
        public ClientMessage Item
        {
            get => item;
            private set
            {
                item = value;

                // The three properties derive from item, so all are announced together. The
                // constructor writes the field directly, so no events fire at creation.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("DefaultMessageText"));
                    PropertyChanged(this, new PropertyChangedEventArgs("WrittenAt"));
                    PropertyChanged(this, new PropertyChangedEventArgs("IsRead"));
                }
            }
        }


        ///<summary>Automation test id for this item</summary>
        public string TestAutomationId
        {
            get
            {
                if (String.IsNullOrWhiteSpace(DefaultMessageText))
                {
                    return AutomationIds.HomeCare.CommonHomeCare.ClientMessageLayout.EmptyClientMessageItem;
                }

                // The id carries at most the first five characters of the text. "Hi" gives "Hi",
                // and "Hello world" gives "Hello".
                int cutoff = 5;
                if (DefaultMessageText.Length < cutoff)
                {
                    cutoff = DefaultMessageText.Length;
                }
                return string.Format(AutomationIds.HomeCare.CommonHomeCare.ClientMessageLayout.ClientMessageItem,
                    DefaultMessageText.Substring(0, cutoff));
            }
        }

        /// <summary> Text that to be visible in the message list</summary>
        public string DefaultMessageText
        {
            get { return item.Message; }
        }

        /// <summary>Time when message was written</summary>
        public string WrittenAt
        {
            get
            {
                // Today and yesterday are decided on WrittenAt's local date against the UTC clock's
                // local date. The displayed text is also converted to local time.
                if (item.WrittenAt.ToLocalTime().Date == TimeManager.GetTimeUTC().ToLocalTime().Date)
                {
                    // Written today so say what time it was written
                    return item.WrittenAt.ToLocalTime().ToString("HH:mm");
                }

                if (item.WrittenAt.ToLocalTime().Date == TimeManager.GetTimeUTC().ToLocalTime().AddDays(-1).Date)
                {

                    // Written yesterday... we should say so.
                    return SharedResources.Resources.SharedResource.TextYesterday;
                }

                //Just say the date in local time
                return item.WrittenAt.ToLocalTime().ToString("d MMM");
            }
        }

        /// <summary>If current user has read the message</summary>
        public bool IsRead
        {
            // Read only if some ReadBy entry matches both this message and the current user. An
            // empty ReadBy means unread.
            get => item.ReadBy.FirstOrDefault(x => x.ClientMessageId == item.ObjectId 
                                                    && x.ResourceId == Core.AssistedLivingManager.Authorization.CurrentUserId) != null;
        }

    }
}
