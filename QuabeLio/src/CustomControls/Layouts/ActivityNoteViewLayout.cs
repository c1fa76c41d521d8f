/*
 * Renders one saved activity note as a card: a grey outer layout wrapping a padded grid that has
 * three auto-height rows holding the note's type name, a horizontal divider and the note text. The
 * constructor looks up the type name by matching the note's NoteTypeId against the supplied
 * collection. If the note has no type yet, it assigns the first type in the collection, so
 * building this view can change the ActivityNote the caller passed in. The note stays available
 * through Note.
 */
using System;
using System.Linq;
using SharedResources.AutomationIds;
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI;
using SharedUI.Controls;
using SharedUI.Helpers;
using Xamarin.Forms;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using static SharedUI.SharedControls;

namespace QuabeLio.CustomControls.Layouts
{
    class ActivityNoteViewLayout : CommandStackLayout
    {
        #region Constructors

        public ActivityNoteViewLayout(ActivityNote activityNote, ActivityNoteTypeCollection activityNoteTypes)
        {
            // The automation id embeds the note's ObjectId, so each saved note on a page gets its
            // own id.
            this.SetAutomationId(string.Format(AutomationIds.HomeCare.TimeAndAttendance.ActivityCommentPage.SavedActivityNote, activityNote.ObjectId));
            Padding = SharedStyles.GetThicknessNone();
            BackgroundColor = SharedStyles.BackgroundGrayColor;
            Label labelType = new Label
            {
                FontSize = SharedStyles.GetFontSize(NamedSize.Default, typeof(Label)),
                TextColor = SharedStyles.PrimaryTextColor
            };
            Label labelDescription = new Label
            {
                FontSize = SharedStyles.GetFontSize(NamedSize.Default, typeof(Label)),
                TextColor = SharedStyles.PrimaryTextColor
            };
            Note = activityNote;

            // A null type collection is rejected with MissingMemberException instead of failing
            // later inside Any or Find.
            if (activityNote == null || activityNoteTypes == null)
            {
                throw new MissingMemberException();
            }

            // Untyped notes are given the first type's ObjectId, and this writes to the caller's
            // object. With an empty collection the id stays empty and the label falls through to
            // the unknown text.
            if (string.IsNullOrEmpty(Note.NoteTypeId) && activityNoteTypes.Any())
            {
                Note.NoteTypeId = activityNoteTypes[0].ObjectId;
            }

            // The unknown text stays unless a type with exactly this ObjectId is found. An id that
            // is absent from the collection therefore still shows as unknown.
            labelType.Text = SharedResource.TextUnknown;
            if (!string.IsNullOrEmpty(Note.NoteTypeId))
            {
                ActivityNoteType type = activityNoteTypes.Find((type) => type.ObjectId == Note.NoteTypeId);
                if (type != null)
                {
                    labelType.Text = type.Name;
                }
            }

            labelDescription.Text = Note.Text;

            Grid grid = new Grid() { HorizontalOptions = LayoutOptions.FillAndExpand };
            grid.BackgroundColor = SharedStyles.BackgroundColor;
            grid.Padding = SharedStyles.GetThickness16();
            // Auto rows size to their content, so a long note text makes the card taller. The
            // single star column below stretches the labels across the full width.
            grid.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition{ Height = new GridLength(1, GridUnitType.Auto) }, // type
                new RowDefinition{ Height = new GridLength(1, GridUnitType.Auto) }, // line
                new RowDefinition{ Height = new GridLength(1, GridUnitType.Auto) } // comment
            };
            grid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) }
            };

            // Grid.Children.Add takes column then row: the type goes in row 0, the divider in row
            // 1 and the text in row 2.
            grid.Children.Add(labelType, 0, 0);
            grid.Children.Add(GetLineHorizontal(), 0, 1);
            grid.Children.Add(labelDescription, 0, 2);
            Children.Add(grid);
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// This is the same instance that was passed in, including any NoteTypeId the constructor
        /// assigned.
        /// </summary>
        public ActivityNote Note { get; }

        #endregion Public Properties
    }
}
