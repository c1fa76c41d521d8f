/*
 * A comment with a subject and body, tied to a client through the internal ClientId.
 */
using SharedCore.Model;

namespace DalviDex.AssistedLiving.Model
{
    public class ClientComment : BaseObject
    {
        public string Subject { get; set; } = string.Empty;
        public string Body { get; set; } = string.Empty;

        #region Relations
        internal string ClientId { get; set; } = string.Empty;
        #endregion
    }
}
