/*
 * Represents a client with its identifying fields and per-instance caches of its messages,
 * comments, addresses and phone numbers. On first use, each accessor asks the passed ModelManager
 * for the collection keyed by this client's ObjectId and keeps the result in a private field.
 * Later calls return that same collection until doRefresh is true. The cache is not tied to one
 * ModelManager, so passing a different manager later still returns the earlier result.
 */
using System.Threading.Tasks;

namespace DalviDex.AssistedLiving.Model
{
    public class Client : RenritoObjectHolder
    {
        public string Firstname { get; set; } = string.Empty;
        public string Lastname { get; set; } = string.Empty;
        public string NationalIdNumber { get; set; } = string.Empty;
        public string ExternalId { get; set; } = string.Empty;
        public string SyncId { get; set; } = string.Empty;
        public string ClientNumber { get; set; } = string.Empty;
        public string QRCode { get; set; } = string.Empty;
        public bool IsConfidentialityFlagged { get; set; }

        public Client() : base()
        {

        }

        public override RenritoObjectHolderType GetRenritoObjectHolderType()
        {
            return RenritoObjectHolderType.Client;
        }

        private ClientMessageCollection clientMessages;
        public async Task<ClientMessageCollection> GetClientMessages(ModelManager modelManager, bool doRefresh = false)
        {
            // A null field means nothing is loaded yet, so a null result from the manager is
            // fetched again on the next call. Calls that overlap before the first load finishes
            // each fetch, and the later assignment wins.
            if(this.clientMessages == null || doRefresh)
            {
                this.clientMessages = await modelManager.GetClientMessagesByClientId(this.ObjectId);
            }

            return this.clientMessages;
        }

        private ClientCommentCollection clientComments;
        public async Task<ClientCommentCollection> ClientComments(ModelManager modelManager, bool doRefresh = false)
        {
            if (this.clientComments == null || doRefresh)
            {
                this.clientComments = await modelManager.GetClientCommentsForClient(this.ObjectId);
            }

            return this.clientComments;
        }

        private ClientAddressCollection clientAddresses;
        public async Task<ClientAddressCollection> ClientAddresses(ModelManager modelManager, bool doRefresh = false)
        {
            if (this.clientAddresses == null || doRefresh)
            {
                this.clientAddresses = await modelManager.GetClientAddressesForClient(this.ObjectId);
            }

            return this.clientAddresses;
        }

        private ClientPhoneNumberCollection clientPhonenumbers;
        public async Task<ClientPhoneNumberCollection> ClientPhonenumbers(ModelManager modelManager, bool doRefresh = false)
        {
            if (this.clientPhonenumbers == null || doRefresh)
            {
                this.clientPhonenumbers = await modelManager.GetClientPhoneNumbersForClient(this.ObjectId);
            }

            return this.clientPhonenumbers;
        }
    }
}
