/*
 * Builds a page for editing one activity note: a toolbar with cancel, delete and save buttons
 * bound to view model commands, a type picker row, and a text editor bound two-way to the note
 * text. The editor's text changes and the picker's selection changes both report to the view model
 * whether the current value differs from the stored Note. The constructor builds the layout but
 * leaves the picker's change handler unattached. InitializePage attaches that handler and then
 * sets the starting selection, so the starting type is reported through the same handler.
 */
using System.Threading.Tasks;
using SharedCore.Logging;
using SharedUI;
using SharedUI.Controls;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Pages;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using VelriVex;
using QuabeLio.Viewmodels.TimeAndAttendance;
using Xamarin.Forms;
using SharedResources.AutomationIds;
using SharedResources.Styles;
using System.Linq;

namespace QuabeLio.Pages.TimeAndAttendance
{
    internal class ActivityCommentEditorPage : AbstractRenritoPage
    {
        const string DEBUG_TAG = nameof(ActivityCommentEditorPage);
        /// <summary>
        /// Kept so the event handlers can read NoteText, Note, Types and NoteTypeId after
        /// construction.
        /// </summary>
        readonly ActivityCommentEditorViewModel viewModel;

        readonly Editor notesEditor;
        readonly Picker noteTypePicker;

        public ActivityCommentEditorPage(INavigationService navigation, ActivityCommentEditorViewModel viewModel) : base(navigation, viewModel, enableBackButton: true)
        {
            this.viewModel = viewModel;
            this.SetAutomationId(AutomationIds.HomeCare.TimeAndAttendance.ActivityCommentEditorPage.Page);

            var saveButton = new ToolbarItem
            {
                IconImageSource = SharedControls.LoadIconAsSource("\uE970", SharedStyles.NavigationBarContentColor),
                Command = viewModel.DoneCommand,
                Text = AutomationIds.HomeCare.TimeAndAttendance.ActivityCommentEditorPage.SaveCommentButton,
            };
            saveButton.SetAutomationId(AutomationIds.HomeCare.TimeAndAttendance.ActivityCommentEditorPage.SaveCommentButton);

            var cancelButton = new ToolbarItem
            {
                IconImageSource = SharedControls.LoadIconAsSource("\uE911", SharedStyles.NavigationBarContentColor),
                Command = viewModel.CancelCommand,
                Text = AutomationIds.HomeCare.TimeAndAttendance.ActivityCommentEditorPage.CancelCommentButton,
            };
            cancelButton.SetAutomationId(AutomationIds.HomeCare.TimeAndAttendance.ActivityCommentEditorPage.CancelCommentButton);


            var deleteButton = new ToolbarItem
            {
                IconImageSource = SharedControls.LoadIconAsSource("\uE94B", SharedStyles.NavigationBarContentColor),
                Command = viewModel.DeleteCommand,
                Text = AutomationIds.HomeCare.TimeAndAttendance.ActivityCommentEditorPage.DeleteCommentButton,
            };
            deleteButton.SetAutomationId(AutomationIds.HomeCare.TimeAndAttendance.ActivityCommentEditorPage.DeleteCommentButton);

            // Items are added in cancel, delete, save order, which sets their order on the
            // toolbar.
            ToolbarItems.Add(cancelButton);
            ToolbarItems.Add(deleteButton);
            ToolbarItems.Add(saveButton);

            var grid = SharedControls.GetGrid();
            grid.Padding = SharedStyles.GetThickness16(true, true, true, true);
            // The Auto row sizes to the type row; the single star row takes all remaining height
            // for the editor.
            grid.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition {Height = new GridLength(0, GridUnitType.Auto)},
                new RowDefinition {Height = new GridLength(500, GridUnitType.Star)}
            };
            grid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition {Width = new GridLength(100, GridUnitType.Star)}
            };

            // The two star columns split the width 90:10, so on a 400-unit-wide row the picker
            // gets 360 and the icon 40.
            var typeGrid = new Grid
            {
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition {Height = new GridLength(50, GridUnitType.Absolute)}
                },
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition {Width = new GridLength(90, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(10, GridUnitType.Star)}
                }
            };

            notesEditor = new Editor();
            notesEditor.SetAutomationId(AutomationIds.HomeCare.TimeAndAttendance.ActivityCommentEditorPage.CommentEditior);
            // Runs on every change of Text, whether from typing or from the binding applying
            // NoteText.
            notesEditor.TextChanged += NotesEditor_TextChanged;
            // Two-way, so typing writes back into NoteText, which NotesEditor_TextChanged compares
            // with Note.Text.
            notesEditor.SetBinding(Editor.TextProperty, new Binding(nameof(viewModel.NoteText), BindingMode.TwoWay));

            noteTypePicker = new Picker
            {
                BackgroundColor = SharedStyles.BackgroundColor,
                ItemsSource = viewModel.TypeNames,
                Title = string.Empty
            };
            noteTypePicker.SetAutomationId(AutomationIds.HomeCare.TimeAndAttendance.ActivityCommentEditorPage.CommentTypePicker);

            var typeIcon = SharedControls.LoadIconAsImage("\uE915", SharedStyles.PidgeonGray);
            typeIcon.Aspect = Aspect.AspectFit;
            typeIcon.HorizontalOptions = LayoutOptions.Center;
            typeIcon.VerticalOptions = LayoutOptions.Center;

            typeGrid.Children.Add(noteTypePicker, 0, 0);
            typeGrid.Children.Add(typeIcon, 1, 0);

            // A tap anywhere on the type row, including the icon, focuses the picker so it opens.
            var tapRecognizer = new TapGestureRecognizer();
            typeGrid.GestureRecognizers.Add(tapRecognizer);
            tapRecognizer.Tapped += ItemTrigger_Tapped;

            grid.Children.Add(typeGrid, 0, 0);
            grid.Children.Add(notesEditor, 0, 1);

            Content = grid;

            // Set last, after the binding is declared, so the editor's Text binding resolves
            // against viewModel.
            BindingContext = viewModel;
        }

        void ItemTrigger_Tapped(object sender, System.EventArgs e)
        {
            noteTypePicker.Focus();
        }

        void NotesEditor_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Flags unsaved changes while the edited text differs from the saved text: with saved
            // "abc", typing "abcd" passes true, and deleting back to "abc" passes false.
            viewModel.UpdateUnsavedTextChanges(viewModel.NoteText != viewModel.Note.Text);
        }


        /// <summary>
        /// Walks the picker entries in order and maps each name to the first Type with that name.
        /// It selects the first entry whose ObjectId equals NoteTypeId. If nothing matches, the
        /// selection is left as it was.
        /// </summary>
        void SelectPickerIndex()
        {
            for (var i = 0; i < noteTypePicker.Items.Count; i++)
            {
                var t = viewModel.Types.FirstOrDefault(type => type.Name == noteTypePicker.Items[i]);
                if (t.ObjectId == viewModel.NoteTypeId)
                {
                    noteTypePicker.SelectedIndex = i;
                    return;
                }
            }
        }

        /// <summary>
        /// Only fires after InitializePage attaches it. Returns early when there is no Note to
        /// compare against.
        /// </summary>
        void Picker_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (viewModel.Note == null)
            {
                return;
            }
            var stringType = noteTypePicker.Items[noteTypePicker.SelectedIndex];
            var type = viewModel.Types.FirstOrDefault(t => t.Name == stringType);

            // Sends the chosen type id together with a flag that is true when it differs from the
            // note's stored NoteTypeId.
            viewModel.UpdateNoteTypeId(type.ObjectId, type.ObjectId != viewModel.Note.NoteTypeId);
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Puts the cursor in the editor each time the page appears.
            notesEditor.Focus();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the hardware back press as handled, so the default back
            // navigation does not run.
            return true;
        }

        public override Task InitializePage()
        {
            Logger.Info(DEBUG_TAG, $"Page is initializing", nameof(InitializePage));
            // Attached before the starting selection is set, so setting SelectedIndex below runs
            // Picker_SelectedIndexChanged and reports that type to the view model.
            noteTypePicker.SelectedIndexChanged += Picker_SelectedIndexChanged;

            // With no type id, the first listed type is selected; otherwise the entry matching
            // NoteTypeId is selected.
            if (string.IsNullOrWhiteSpace(viewModel.NoteTypeId))
                noteTypePicker.SelectedIndex = 0;
            else
                SelectPickerIndex();

            return Task.CompletedTask;
        }
    }
}
