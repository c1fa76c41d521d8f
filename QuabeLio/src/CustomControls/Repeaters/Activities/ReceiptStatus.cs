/*
 * Receipt states for activity repeaters: None (the default, 0), Arrival, Departure, All.
 */
namespace QuabeLio.CustomControls.Repeaters.Activities;

public enum ReceiptStatus
{
    None,
    Arrival,
    Departure,
    All,
}
