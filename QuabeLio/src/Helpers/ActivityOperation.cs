/*
 * Operations on an activity: Start (the default, 0), End, Decline.
 */
namespace QuabeLio.Helpers;

public enum ActivityOperation
{
    Start,
    End,
    Decline,
}
