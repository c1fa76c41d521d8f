namespace VelriVex.CustomControls.Repeaters.Locks
{
    using SharedUI.Controls.Repeaters;

    /// <inheritdoc />
    public class LockRepeater : RenritoRepeater<LockCell, LockItem>
    {
        /// <inheritdoc />
        public LockRepeater()
            : base(1)
        {
        }
    }
}
