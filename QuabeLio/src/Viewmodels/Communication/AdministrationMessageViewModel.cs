/*
 * Builds every display string of one message once, in the constructor: the sender lines, the local
 * written and valid-to dates, and the message text with null shown as empty. Init only runs the
 * base Init and logs.
 */
using System.Linq;
using System.Threading.Tasks;
using SharedCore.Logging;
using SharedResources.Resources;
using SharedUI.Navigation;
using DalviDex.AssistedLiving.Communication.Model;
using TellaRen;

namespace QuabeLio.Viewmodels.Communication
{
    /// <summary>
    /// Shows one administration message. The sender is the first non-empty of resource name, role
    /// and organization, as in the message list; the remaining ones form the second line.
    /// </summary>
    public class AdministrationMessageViewModel : HomeCareViewModel
    {
        private const string DEBUG_TAG = nameof(AdministrationMessageViewModel);

        public AdministrationMessageViewModel(AdministrationMessage message, INavigationService navigation, RenritoPhoneCoreApi core, string coreToken) : base(navigation, core, coreToken)
        {
            Message = message;
            Title = SharedResource.Communication;

            // Null and empty names are removed first; for example, an empty resource name with
            // role "Nurse" and organization "North" gives primary "Nurse" and secondary "North".
            var senders = new[] { message.ResourceName, message.RoleTypeName, message.OrganizationName }.Where(name => !string.IsNullOrEmpty(name)).ToList();
            // When all three are empty, FirstOrDefault gives null and the sender falls back to an
            // empty string; the secondary is also empty then, which hides its line.
            PrimarySender = senders.FirstOrDefault() ?? string.Empty;
            SecondarySender = string.Join(", ", senders.Skip(1));

            // Dates are shown in local time.
            WrittenAt = message.WrittenAt.ToLocalTime().ToString("yyyy-MM-dd HH:mm");
            // Validity is shown as a date only, without the time of day.
            ValidTo = message.ValidTo.ToLocalTime().ToString("yyyy-MM-dd");
        }

        public AdministrationMessage Message { get; }

        public string MessageText => Message.Message ?? string.Empty;

        public string PrimarySender { get; }

        public string SecondarySender { get; }

        public bool ShowSecondarySender => !string.IsNullOrEmpty(SecondarySender);

        public string WrittenAt { get; }

        public string ValidTo { get; }

        /// <summary>
        /// Joins the written date and time with the valid-to date, separated by " - ".
        /// </summary>
        public string SentAndValidTo => $"{WrittenAt} - {ValidTo}";

        public override async Task Init()
        {
            await base.Init();

            Logger.Info(DEBUG_TAG, "Initializing ViewModel");
        }
    }
}
