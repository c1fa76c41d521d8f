namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    /**
     * A ProvidedService is a service that has been provided to the client.
     * 
     * The ProvidedService model only holds foreign keys to the service.
     * Services are retrieved from involved ClientActivities
     */
    public class ProvidedService : Service
    {
        /// <summary>
        /// Id of the service this record was copied from; the object's own ObjectId is not set by
        /// the copy constructor.
        /// </summary>
        public string ServiceId { get; set; } = string.Empty;
        public ServiceStatus Status { get; set; }
        public string ClientActivityId { get; set; } = string.Empty;
        public int? Quantity { get; set; }
        public int? EstimatedTime { get; set; }

        public ProvidedService()
        {

        }
        public ProvidedService(Service service)
        {
            ServiceId = service.ObjectId;
            Abbreviation = service.Abbreviation;
            Name = service.Name;
            ServiceCategoryId = service.ServiceCategoryId;
            SortOrder = service.SortOrder;
            Type = service.Type;
            Usage = service.Usage;
        }
    }
}
