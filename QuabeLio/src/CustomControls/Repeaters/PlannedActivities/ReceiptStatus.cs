/*
 * Same members as the Activities ReceiptStatus, but a separate type; converting between them needs
 * a cast.
 */
namespace QuabeLio.CustomControls.Repeaters.PlannedActivities;

public enum ReceiptStatus
{
    None,
    Arrival,
    Departure,
    All,
}
