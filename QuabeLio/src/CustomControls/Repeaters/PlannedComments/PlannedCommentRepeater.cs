/*
 * Lists PlannedClientActivityComment items through RenritoRepeater, rendering each as a
 * PlannedCommentCell with 2 units of spacing between cells.
 */
using SharedUI.Controls.Repeaters;
using SharedUI.Interfaces;
using Xamarin.Forms;
using SharedUI.Controls;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace QuabeLio.CustomControls.Repeaters.PlannedComments
{
    public class PlannedCommentRepeater : RenritoRepeater<PlannedCommentCell, PlannedClientActivityComment>
    {
        public PlannedCommentRepeater() : base(0)
        {
            Spacing = 2;
        }
    }
}
