/*
 * Holds the two list view models of the communication tab. The selected segment index is compared
 * with the two page indexes set by the page to pick which child's refresh command runs on a
 * segment change or a toolbar refresh. IsRefreshing is true while either child refreshes, and the
 * children's IsRefreshing changes are raised again here so that bindings to this model update.
 * Dispose unsubscribes from both children and disposes them.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using SharedCore.Logging;
using SharedUI.Navigation;
using Xamarin.Forms;
using TellaRen;

namespace QuabeLio.Viewmodels.Communication
{
    /// <summary>
    /// The communication tab when both conversations and administration messages are enabled: a
    /// segment per list, each backed by its own view model. The page stores the segment indexes
    /// when it adds the segments.
    /// </summary>
    public class CommunicationViewModel : HomeCareViewModel
    {
        private const string DEBUG_TAG = nameof(CommunicationViewModel);

        private int selectedSegmentIndex;

        public CommunicationViewModel(INavigationService navigation, RenritoPhoneCoreApi core, string coreToken) : base(navigation, core, coreToken)
        {
            ConversationsViewModel = new ConversationsViewModel(navigation, core, coreToken);
            AdministrationInformationViewModel = new AdministrationInformationViewModel(navigation, core, coreToken);

            // The toolbar button refreshes the list of the segment that is shown.
            RefreshCommand = new Command(RefreshSelectedList);

            // Both children share one handler, which forwards only their IsRefreshing changes.
            ConversationsViewModel.PropertyChanged += SubViewModel_PropertyChanged;
            AdministrationInformationViewModel.PropertyChanged += SubViewModel_PropertyChanged;
        }

        public ConversationsViewModel ConversationsViewModel { get; }

        public AdministrationInformationViewModel AdministrationInformationViewModel { get; }

        public Command RefreshCommand { get; }

        /// <summary>
        /// Stays -1 until the page sets it; until both indexes are set, no segment index matches
        /// and refreshing does nothing.
        /// </summary>
        public int ConversationsPageIndex { get; set; } = -1;

        public int AdministrationInformationPageIndex { get; set; } = -1;

        public int SelectedSegmentIndex
        {
            get => selectedSegmentIndex;
            set => SetProperty(ref selectedSegmentIndex, value);
        }

        public bool IsRefreshing => ConversationsViewModel.IsRefreshing || AdministrationInformationViewModel.IsRefreshing;

        public override async Task Init()
        {
            await base.Init();

            Logger.Info(DEBUG_TAG, "Initializing ViewModel");

            // The children are initialised one after the other, conversations first, after this
            // model's own base Init.
            await ConversationsViewModel.Init();
            await AdministrationInformationViewModel.Init();
        }

        /// <summary>
        /// Switching segment refreshes the list that becomes visible.
        /// </summary>
        public Task SegmentControl_SelectedSegmentIndexChanged(object sender, int index)
        {
            // The index is stored first because RefreshSelectedList reads SelectedSegmentIndex to
            // choose the list.
            SelectedSegmentIndex = index;
            RefreshSelectedList();
            return Task.CompletedTask;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Handlers are removed before the children are disposed, so no later change from
                // them reaches this model.
                ConversationsViewModel.PropertyChanged -= SubViewModel_PropertyChanged;
                AdministrationInformationViewModel.PropertyChanged -= SubViewModel_PropertyChanged;
                ConversationsViewModel.Dispose();
                AdministrationInformationViewModel.Dispose();
            }

            base.Dispose(disposing);
        }

        private void RefreshSelectedList()
        {
            // A list that is already refreshing or busy is left alone.
            var command = SelectedSegmentIndex == ConversationsPageIndex ? ConversationsViewModel.RefreshCommand
                : SelectedSegmentIndex == AdministrationInformationPageIndex ? AdministrationInformationViewModel.RefreshCommand
                : null;
            // For example, with ConversationsPageIndex 0 and AdministrationInformationPageIndex 1,
            // index 1 runs the administration refresh and any index other than 0 or 1 runs
            // nothing.
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
        }

        private void SubViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // nameof gives "IsRefreshing", the same name as the children's property, so only that
            // change is raised again and any other is ignored.
            if (e.PropertyName == nameof(IsRefreshing))
            {
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }
    }
}
