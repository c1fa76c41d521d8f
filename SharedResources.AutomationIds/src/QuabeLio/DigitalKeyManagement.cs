/*
 * Bundles one instance each of the client detail, clients list and location detail id classes,
 * created once per DigitalKeyManagement.
 */
namespace SharedResources.AutomationIds.QuabeLio
{
    public class DigitalKeyManagement
    {
        public ClientDetailPage ClientDetailPage { get; } = new ClientDetailPage();
        public ClientsPage ClientsPage { get; } = new ClientsPage();
        public LocationDetailPage LocationDetailPage { get; } = new LocationDetailPage();
    }
}
