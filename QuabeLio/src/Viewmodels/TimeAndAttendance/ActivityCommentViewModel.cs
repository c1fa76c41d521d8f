/*
 * Backs a notes screen for one client activity. Init loads the activity's notes from the core API,
 * sorted newest first, and then loads the list of note types. Both commands set IsBusy while they
 * work, and OnIsBusyChanged re-queries their can-execute state, so neither can start a second
 * navigation while one is running. Adding a note, or opening one when AllowEdit is set, builds an
 * ActivityCommentEditorViewModel, initializes it and its page, and then pushes that page.
 */
using System;
using System.Threading.Tasks;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedResources.Resources;
using SharedUI.Navigation;
using SharedUI.ViewModels;
using DalviDex.AssistedLiving.TimeAndAttendance;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;
using TellaRen;
using QuabeLio.Pages.TimeAndAttendance;
using Xamarin.Forms;

namespace QuabeLio.Viewmodels.TimeAndAttendance
{
    internal class ActivityCommentViewModel : HomeCareViewModel
    {
        private const string DEBUG_TAG = "ActivityCommentViewModel";
        
        public ActivityCommentViewModel(ClientActivity clientActivity, 
                                        bool allowEdit,
                                        INavigationService navigation, 
                                        RenritoPhoneCoreApi core,
                                        string coreToken = "") :
            base(navigation, core, coreToken)
        {
            ClientActivity = clientActivity;
            // The id is read once from the passed activity, so a null clientActivity throws here
            // with a NullReferenceException.
            ClientActivityId = ClientActivity.ObjectId;
            AllowEdit = allowEdit;

            Title = SharedResource.TextNotes;
            // Empty collections stand in until Init replaces them, so code that reads them before
            // loading finishes sees a count of zero, not null.
            Comments = new ActivityNoteCollection();
            CommentTypes = new ActivityNoteTypeCollection();

            AddCommentCommand = new Command(
                execute: () =>
                {
                    AddComment().ForgetOrThrow();
                },
                canExecute: () =>
                {
                    return !IsBusy;
                });

            OpenNoteCommand = new Command(
                execute: (parameter) =>
                {
                    OpenNote(parameter).ForgetOrThrow();
                },
                canExecute: (parameter) =>
                {
                    return !IsBusy;
                });
        }

        #region Properties

        public ActivityNoteCollection Comments { get; private set; }
        public ActivityNoteTypeCollection CommentTypes { get; private set; }
        public ClientActivity ClientActivity { get; }
        public Command AddCommentCommand { get; }
        public Command OpenNoteCommand { get; }
        public bool AllowEdit { get; set; }
        public string ClientActivityId { get; }
        #endregion

        #region Methods
        public override async Task Init()
        {
            await base.Init();

            Logger.Info(DEBUG_TAG, "Initializing ViewModel");

            var commentResponse = await core.ProcessRequest<GetActivityCommentsRequest, GetActivityCommentsResponse>(new GetActivityCommentsRequest() { ActivityId = ClientActivityId, Token = coreToken });
            Comments = commentResponse.Comments;
            
            await RefreshNotes();

            var commentTypesResponse = await core.ProcessRequest<GetActivityNoteTypesRequest, GetActivityNoteTypesResponse>(new GetActivityNoteTypesRequest() { Token = coreToken });

            CommentTypes = commentTypesResponse.CommentTypes;
        }

        /// <summary>
        /// Fetches the activity's notes again and swaps in the returned collection, not merging it
        /// with the one already held.
        /// </summary>
        public async Task RefreshNotes()
        {
            var commentResponse = await core.ProcessRequest<GetActivityCommentsRequest, GetActivityCommentsResponse>(new GetActivityCommentsRequest() { ActivityId = ClientActivityId, Token = coreToken });

            Comments = commentResponse.Comments;
            // Arguments are swapped (y, x) to give descending order: notes written at 09:00 and
            // 11:00 end up with 11:00 first.
            Comments.Sort((x, y) => DateTime.Compare(y.WrittenAt, x.WrittenAt));
        }
                
        protected override async Task OnIsBusyChanged()
        {
            await base.OnIsBusyChanged();
            // Without these calls, buttons bound to the commands would keep the can-execute value
            // they had before IsBusy changed.
            AddCommentCommand.ChangeCanExecute();
            OpenNoteCommand.ChangeCanExecute();
        }

        private async Task AddComment()
        {
            try
            {
                IsBusy = true;

                // Also true if Init has not finished loading types, because the constructor's
                // empty collection has a count of zero. The user then sees the alert and no editor
                // opens.
                if(CommentTypes == null || CommentTypes.Count == 0)
                {
                    await navigation.ShowErrorAlert("ActivityCommentPage", SharedResource.TextNoteTypesIsRequierdForNotes);

                    return;
                }                

                // A fresh note is tied to this activity only through ActivityId; the editor gets
                // the ClientActivity as well.
                var viewModel = new ActivityCommentEditorViewModel(new ActivityNote() { ActivityId = ClientActivityId }, ClientActivity, navigation, core, coreToken);
                // The editor view model and its page are each initialized before the push, so the
                // page is ready when it appears.
                await viewModel.Init();
                var editNotePage = new ActivityCommentEditorPage(navigation, viewModel);
                await editNotePage.InitializePage();
                await navigation.PushAsync(editNotePage);
            }
            finally
            {
                // Runs on the early return and on exceptions too, so the commands are re-enabled
                // in every case.
                IsBusy = false;
            }
        }

        private async Task OpenNote(object parameter)
        {
            try
            {
                IsBusy = true;

                // Any parameter that is not an ActivityNote, null included, throws, but the
                // finally block still clears IsBusy.
                if (!(parameter is ActivityNote note))
                {
                    throw new InvalidCastException();
                }

                // Without edit rights, a tap on a note does nothing beyond briefly setting IsBusy.
                if(AllowEdit)
                {
                    var viewModel = new ActivityCommentEditorViewModel(note, ClientActivity, navigation, core, coreToken);
                    await viewModel.Init();
                    var noteEditorPage = new ActivityCommentEditorPage(navigation, viewModel);
                    await noteEditorPage.InitializePage();
                    await navigation.PushAsync(noteEditorPage);
                }
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion
    }
}
