/*
 * Drives the page for editing a note on a client activity. The constructor copies the note's type
 * id and text into editable state, and Init loads the note types from the core API to fill Types
 * and TypeNames. The page reports edits through the two Update methods, which keep UnsavedChanges
 * current. Done, Cancel and Delete set IsBusy while they run, and OnIsBusyChanged re-evaluates
 * their canExecute so all three are disabled meanwhile. Each closes the editor by popping the
 * topmost ActivityCommentEditorPage on the navigation stack, and a successful save or delete is
 * recorded as an analytics event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using SharedCore.Logging;
using SharedResources.Resources;
using SharedUI.Navigation;
using TellaRen;
using SharedUI.Popup;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Request;
using QuabeLio.Pages.TimeAndAttendance;
using SharedCore.Helpers;
using SharedCore.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;
using SharedCore;

namespace QuabeLio.Viewmodels.TimeAndAttendance
{
    /// <summary>
    /// Handles the Activity Note Editing Tool.
    /// </summary>
    class ActivityCommentEditorViewModel : HomeCareViewModel
    {
        private const string DEBUG_TAG = nameof(ActivityCommentEditorViewModel);

        private string noteText = "";

        // COMMANDS
        public Command CancelCommand { get; }
        public AsyncCommand DeleteCommand { get; }
        public Command DoneCommand { get; }

        public ActivityNote Note { get; }
        public ActivityNoteTypeCollection Types { get; }
        public List<string> TypeNames { get; private set; }

        public string ClientActivityId { get; }
        public string NoteTypeId { get; private set; }

        /// <summary>
        /// Always the OR of the two flags below. Only the Update methods change those flags, and
        /// Done and Cancel read this value to decide whether to save or ask before closing.
        /// </summary>
        public bool UnsavedChanges { get; private set; }
        public bool UnsavedNoteTypeChanges { get; private set; }
        public bool UnsavedTextChanges { get; private set; }

        /// <summary>
        /// Setting NoteText does not touch UnsavedTextChanges. The page must call
        /// UpdateUnsavedTextChanges, or Done closes without saving.
        /// </summary>
        public string NoteText { get => noteText; set => SetProperty(ref noteText, value); }

        public ActivityCommentEditorViewModel(ActivityNote note, ClientActivity clientActivity, INavigationService navigation, RenritoPhoneCoreApi core, string coreToken = "") : base(navigation, core, coreToken)
        {
            Note = note;
            // Edits go into these copies, so Note itself only changes when DoneEditor saves.
            // Cancelling leaves it as it was.
            NoteTypeId = Note.NoteTypeId;
            NoteText = Note.Text;
            ClientActivityId = clientActivity.ObjectId;
            Types = new ActivityNoteTypeCollection();
            TypeNames = new List<string>();

            // Command takes a synchronous action, so the task is handed to ForgetOrThrow. Delete
            // uses AsyncCommand, which accepts the task directly.
            DoneCommand = new Command(
                execute: () => SharedCore.Helpers.TaskExtensions.ForgetOrThrow(DoneEditor()),
                canExecute: () => !IsBusy
            );

            CancelCommand = new Command(
                execute: () => SharedCore.Helpers.TaskExtensions.ForgetOrThrow(CancelEditor()),
                canExecute: () => !IsBusy
            );

            DeleteCommand = new AsyncCommand(
                execute: DeleteEditor,
                canExecute: () => !IsBusy
            );
        }

        public override async Task Init()
        {
            await base.Init();
            Logger.Info(DEBUG_TAG, "Initializing ViewModel");

            var response = await core.ProcessRequest(new GetActivityNoteTypesRequest() { Token = coreToken });

            // Types is appended to, not cleared, and is ordered by SortOrder before the names are
            // taken.
            Types.AddRange(response.CommentTypes.OrderBy(t => t.SortOrder));

            // Built from the same sorted sequence, so index i in TypeNames names Types[i]. A
            // picker index can be mapped back to a type this way.
            TypeNames = Types.Select(type => type.Name).ToList();
        }

        public void UpdateNoteTypeId(string id, bool update)
        {
            NoteTypeId = id;
            UnsavedNoteTypeChanges = update;
            // For example, if the type is reset with update false while UnsavedTextChanges is
            // true, UnsavedChanges stays true.
            UnsavedChanges = UnsavedNoteTypeChanges || UnsavedTextChanges;
        }

        public void UpdateUnsavedTextChanges(bool update)
        {
            UnsavedTextChanges = update;
            UnsavedChanges = UnsavedNoteTypeChanges || UnsavedTextChanges;
        }

        protected override async Task OnIsBusyChanged()
        {
            await base.OnIsBusyChanged();
            DoneCommand.ChangeCanExecute();
            CancelCommand.ChangeCanExecute();
            // AsyncCommand raises its change through RaiseCanExecuteChanged rather than
            // ChangeCanExecute.
            DeleteCommand.RaiseCanExecuteChanged();
        }

        private async Task CancelEditor()
        {
            IsBusy = true;

            if (!UnsavedChanges)
            {
                // If no editor page is on the stack, nothing is popped, but IsBusy is still
                // cleared.
                if (navigation.NavigationStack.LastOrDefault(page => page is ActivityCommentEditorPage) is ActivityCommentEditorPage page)
                {
                    await navigation.PopPage(page);
                }

                IsBusy = false;
                return;
            }


            if (navigation.NavigationStack.LastOrDefault(page => page is ActivityCommentEditorPage) is ActivityCommentEditorPage editorPage)
            {
                // The user is asked only when the editor page is found. Declining keeps the page
                // open with its edits.
                var exit = await navigation.AskQuestion(SharedResource.TextExit, SharedResource.TextExitInfo);

                if (exit)
                {
                    await navigation.PopPage(editorPage);
                }
            }

            IsBusy = false;
        }


        private async Task DeleteEditor()
        {
            IsBusy = true;

            // Deletion needs confirmation. If the user declines, only IsBusy is reset.
            var delete = await navigation.AskQuestion(SharedResource.TextDelete, SharedResource.TextDeleteNote);

            if (delete)
            {
                await DeleteComment();
            }

            IsBusy = false;
        }

        private async Task DeleteComment()
        {
            // A note without an ObjectId has nothing stored to delete, so the page is just closed
            // and no event is tracked.
            if (string.IsNullOrEmpty(Note.ObjectId))
            {
                if (navigation.NavigationStack.LastOrDefault(page => page is ActivityCommentEditorPage) is ActivityCommentEditorPage editorPage)
                {
                    await navigation.PopPage(editorPage);
                    return;
                }
                return;
            }

            // If the request throws, the error is shown, the page stays open and no event is
            // tracked; DeleteEditor then clears IsBusy.
            try
            {
                await core.ProcessRequest(new DeleteActivityCommentsRequest(Note)
                {
                    Token = coreToken
                });
            }
            catch (Exception e)
            {
                Logger.Error(DEBUG_TAG, $"Exception during deleting note: {e}", e);
                await navigation.ShowErrorAlert(e);
                return;
            }

            if (navigation.NavigationStack.LastOrDefault(page => page is ActivityCommentEditorPage) is ActivityCommentEditorPage page)
            {
                await navigation.PopPage(page);
            }
            // Reached only after the request succeeds. The event is tracked even if no editor page
            // was found to pop.
            TrackCommentUse(operation: "Removed");
        }

        private async Task DoneEditor()
        {
            IsBusy = true;

            if (!UnsavedChanges)
            {
                if (navigation.NavigationStack.LastOrDefault(page => page is ActivityCommentEditorPage) is ActivityCommentEditorPage page)
                {
                    await navigation.PopPage(page);
                }
                IsBusy = false;
                return;
            }


            try
            {
                // The edits are written into Note before the request. If it fails, Note keeps the
                // edited values anyway.
                Note.NoteTypeId = NoteTypeId;
                Note.Text = NoteText;


                var response = await core.ProcessRequest(new SaveActivityCommentRequest(Note)
                {
                    ClientActivityId = ClientActivityId,
                    Token = coreToken
                });
                // Tracked inside the try, so a failed save records nothing. The page is popped
                // only after this step.
                TrackCommentUse(operation: "Saved");
            }
            catch (Exception e)
            {
                Logger.Error(nameof(ActiveWorkshiftPage), $"Exception during saving note: {e}", e);
                // After the error alert the editor stays open, so the user can retry.
                await navigation.ShowErrorAlert(e);
                IsBusy = false;
                return;
            }

            if (navigation.NavigationStack.LastOrDefault(page => page is ActivityCommentEditorPage) is ActivityCommentEditorPage editorPage)
            {
                await navigation.PopPage(editorPage);
            }

            IsBusy = false;
        }

        private void TrackCommentUse(string operation)
        {
            // Sends one "Notes Manage" event with a single property whose value is "Saved" or
            // "Removed".
            core.Analytics.TrackEvent(
                "Notes Manage",
                new Dictionary<string, string>
                {
                    {
                        "Saved/Removed",
                        operation
                    }
                }
            );
        }
    }
}
