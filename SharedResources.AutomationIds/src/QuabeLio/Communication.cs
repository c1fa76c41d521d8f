/*
 * Holds the automation ids for the communication screens. Communication builds one holder per page
 * and exposes each through a get-only property, and each page class returns fixed ids or templates
 * that take one or two values through string.Format.
 */
namespace SharedResources.AutomationIds.QuabeLio
{
    public class Communication 
    {
        public AdministrationInformationPage AdministrationInformationPage { get; } = new AdministrationInformationPage();
        public AdministrationMessagePage AdministrationMessagePage { get; } = new AdministrationMessagePage();
        public CommunicationPage CommunicationPage { get; } = new CommunicationPage();
        public ConversationsPage ConversationsPage { get; } = new ConversationsPage();
    }
    public class AdministrationInformationPage
    {
        public string Page => "com.renrito.Id.AdministrationInformationPage";
        /// <summary>
        /// This differs from ConversationsPage.EmptyState, whose id carries a Conversations part,
        /// so a search on either id does not match the other page's empty view.
        /// </summary>
        public string EmptyState => "com.renrito.Id.EmptyState";
        public string MessageList => "com.renrito.Id.MessageList";
        public string RefreshList => "com.renrito.Id.MessagesRefreshList";
        /// <summary>
        /// This takes two values, while AdministrationMessagePage.Message takes one.
        /// "com.renrito.Id.Message_1" is a prefix of "com.renrito.Id.Message_1_2", so only an
        /// exact match keeps the two apart.
        /// </summary>
        public string Message => "com.renrito.Id.Message_{0}_{1}";
        /// <summary>
        /// UnreadIcon and ReadIcon take the same two values as Message. Filling all three with the
        /// pair 2 and 5 gives ids that all end in _2_5.
        /// </summary>
        public string UnreadIcon => "com.renrito.Id.UnreadIcon_{0}_{1}";
        public string ReadIcon => "com.renrito.Id.ReadIcon_{0}_{1}";
    }
    public class AdministrationMessagePage
    {
        public string Page => "com.renrito.Id.AdministrationMessagePage";
        public string PrimarySender => "com.renrito.Id.PrimarySender_{0}";
        public string SecondarySender => "com.renrito.Id.SecondarySender_{0}";
        /// <summary>
        /// This takes two values, so string.Format(WrittenAtAndValidTo, 3, 1) ends in
        /// WrittenAtAndValidTo_3_1.
        /// </summary>
        public string WrittenAtAndValidTo => "com.renrito.Id.WrittenAtAndValidTo_{0}_{1}";
        public string Message => "com.renrito.Id.Message_{0}";
    }
    public class CommunicationPage
    {
        public string Page => "com.renrito.Id.CommunicationPage";
        public string RefreshToolbarButton => "com.renrito.Id.RefreshToolbarButton";
        /// <summary>
        /// This is the same string as CommonHomeCare.SegmentControlPage.SegmentControl.
        /// </summary>
        public string SegmentControl => "com.renrito.Id.SegmentControl";
    }
    public class ConversationsPage
    {
        public string Page => "com.renrito.Id.ConversationsPage";
        public string EmptyState => "com.renrito.Id.ConversationsEmptyState";
        public string ResourceList => "com.renrito.Id.ResourceList";
        public string RefreshList => "com.renrito.Id.ResourceRefreshList";
        public string SeachBar => "com.renrito.Id.ConversationsSeachBar";
        public string OfflineStatusLabel => "com.renrito.Id.OfflineStatusLabel";
        /// <summary>
        /// Each of these takes one value per list row. For example,
        /// string.Format(ResourceNameLabel, 12) gives "com.renrito.Id.ResourceNameLabel_12".
        /// </summary>
        public string ResourceListGroupHeader => "com.renrito.Id.ResourceListGroupHeader_{0}";
        public string ResourceNameLabel => "com.renrito.Id.ResourceNameLabel_{0}";
        public string ResourceIdLabel => "com.renrito.Id.ResourceIdLabel_{0}";
        public string ResourceCallButton => "com.renrito.Id.ResourceCallButton_{0}";
        public string ResourceOnlineStatusIcon => "com.renrito.Id.ResourceOnlineStatusIcon_{0}";
        public string PhoneNumberOption => "com.renrito.Id.PhoneNumberOption_{0}";
    }
}
