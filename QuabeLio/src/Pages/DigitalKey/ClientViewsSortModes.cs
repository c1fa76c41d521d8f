namespace QuabeLio.Pages.DigitalKey
{
    /// <summary>
    /// The segments of the clients page, valued by their position in the segment control.
    /// </summary>
    internal enum ClientViewsSortModes
    {
        All = 0,
        Latest = 1,
        Search = 2,
    }
}
