using DalviDex.AssistedLiving.DigitalKey.Model;
namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    /// <summary>
    /// Tag record linked to a single client through ClientId.
    /// </summary>
    public class NfcTag : RenritoObject
    {
        #region Variables
        /// <summary>
        /// Id of the client to whom the nfc tag (e.g. metal key plate for a safe) is assigned.
        /// </summary>
        public string ClientId { get; internal set; } = string.Empty;
        #endregion

        #region Constructors
        public NfcTag() : base()
        {

        }
        #endregion
        #region Public functions
        /// <summary>
        /// Identifies this object to shared code as an NFC tag.
        /// </summary>
        public override RenritoObjectType GetRenritoObjectType()
        {
            return RenritoObjectType.NFC;
        }
        #endregion
    }
}
