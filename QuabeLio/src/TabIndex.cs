namespace QuabeLio
{
    /// <summary>
    /// Positions of the main tabs as RenritoViews.PushMainView adds them: with time and attendance
    /// enabled its page is the first tab.
    /// </summary>
    public static class TabIndex
    {
        public const int TimeAndAttendanceTab = 0;
    }
}
