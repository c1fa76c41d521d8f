/*
 * Four app states, ordered from initialisation to logged in.
 */
namespace SharedUI
{
    public enum AppState
    {
        Init,
        Unregistered,
        LoggedOut,
        LoggedIn
    }
}
