/*
 * Defines the sqlite-net row classes for clients, client addresses, comments, phone numbers,
 * convenience-list mappings, messages, message read marks and groups. Column, MaxLength and
 * Indexed attributes describe each table, and each class carries string constants that repeat its
 * column names. Every class has two mirrored methods. MapFromModel copies a model object's fields
 * into the row, and MapToModel copies them back into a model. Both defer to the base class first
 * and return false, without setting this class's own fields, if the base fails or the object is
 * not the expected model type.
 */
using System;
using SQLite;
using SharedCore.Storage.BaseSQLite.Model;
using DalviDex.AssistedLiving.Model;

namespace DalviDex.AssistedLiving.Storage.SQLite.Model
{
    /// <summary>
    /// Client row. Unlike most classes here it declares no TABLE_NAME constant, and its SyncId and
    /// IsConfidentialityFlagged columns have no COLUMN_ constant.
    /// </summary>
    internal class SQLiteClient : SQLiteRenritoObjectHolder
    {
        /// <summary>
        /// Each constant holds the same string as the matching Column attribute below, so renaming
        /// a column means changing both to keep them naming the same column.
        /// </summary>
        internal static readonly string COLUMN_FIRST_NAME = "FirstName";
        internal static readonly string COLUMN_LAST_NAME = "LastName";
        internal static readonly string COLUMN_NATIONAL_ID_NUMBER = "NationalIdNumber";
        internal static readonly string COLUMN_EXTERNAL_ID = "ExternalId";
        internal static readonly string COLUMN_CLIENT_NUMBER = "ClientNumber";
        internal static readonly string COLUMN_QRCODE = "QRCode";

        /// <summary>
        /// In sqlite-net's generated schema MaxLength becomes the declared varchar size. SQLite
        /// does not enforce declared lengths, so a longer value is stored as given rather than
        /// truncated or rejected.
        /// </summary>
        [Column("FirstName")]
        [MaxLength(32)]
        public string Firstname { get; set; } = string.Empty;

        [Column("LastName")]
        [MaxLength(32)]
        public string Lastname { get; set; } = string.Empty;

        [Column("NationalIdNumber")]
        [MaxLength(32)]
        public string NationalIdNumber { get; set; } = string.Empty;

        [Column("ExternalId")]
        [MaxLength(32)]
        public string ExternalId { get; set; } = string.Empty;

        [Column("SyncId")]
        [MaxLength(32)]
        public string SyncId { get; set; } = string.Empty;

        /// <summary>
        /// No MaxLength here or on QRCode, so these text columns are declared without a size.
        /// </summary>
        [Column("ClientNumber")]
        public string ClientNumber { get; set; } = string.Empty;

        [Column("IsConfidentialityFlagged")]
        public bool IsConfidentialityFlagged { get; set; }

        [Column("QRCode")]
        public string QRCode { get; set; } = string.Empty;

        /// <summary>
        /// The base mapping runs first so its inherited columns are filled before the client
        /// fields. Example: passing a ClientAddress returns false and leaves every client field
        /// here unchanged, keeping whatever the base set.
        /// </summary>
        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;

            if (modelObject is Client client)
            {
                // Values are assigned straight from the model, so the string.Empty initializers
                // only cover rows never mapped; a null on the model becomes null here.
                Firstname = client.Firstname;
                Lastname = client.Lastname;
                NationalIdNumber = client.NationalIdNumber;
                ExternalId = client.ExternalId;
                SyncId = client.SyncId;
                QRCode = client.QRCode;
                ClientNumber = client.ClientNumber;
                IsConfidentialityFlagged = client.IsConfidentialityFlagged;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Mirror of MapFromModel over the same eight fields. A field added to one method must be
        /// added to the other, or it will not survive a save-and-load round trip.
        /// </summary>
        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;

            if (modelObject is Client client)
            {
                client.Firstname = Firstname;
                client.Lastname = Lastname;
                client.NationalIdNumber = NationalIdNumber;
                client.ExternalId = ExternalId;
                client.SyncId = SyncId;
                client.QRCode = QRCode;
                client.ClientNumber = ClientNumber;
                client.IsConfidentialityFlagged = IsConfidentialityFlagged;

                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Address row tied to its client by ClientId. The Indexed attribute makes sqlite-net create an
    /// index on that column, so a client's addresses can be found without scanning the table.
    /// </summary>
    internal class SQLiteClientAddress : SQLiteBaseObject
    {

        internal static readonly string TABLE_NAME = "ClientAddresss";
        internal static readonly string COLUMN_CLIENT_ID = "ClientId";
        internal static readonly string COLUMN_MAIN_ADDRESS = "MainAddress";
        internal static readonly string COLUMN_CARE_OF = "CareOf";
        internal static readonly string COLUMN_ZIP_CODE = "ZipCode";
        internal static readonly string COLUMN_CITY = "City";
        internal static readonly string COLUMN_DOOR_CODE = "DoorCode";
        internal static readonly string COLUMN_IS_SECRET = "IsSecret";
        internal static readonly string COLUMN_TYPE = "AddressType";

        [Column("ClientId")]
        [MaxLength(12)]
        [Indexed]
        public string ClientId { get; set; } = string.Empty;

        [Column("MainAddress")]
        [MaxLength(12)]
        public string MainAddress { get; set; } = string.Empty;

        [Column("CareOf")]
        [MaxLength(32)]
        public string CareOf { get; set; } = string.Empty;

        [Column("City")]
        [MaxLength(64)]
        public string City { get; set; } = string.Empty;

        [Column("ZipCode")]
        [MaxLength(32)]
        public string ZipCode { get; set; } = string.Empty;

        [Column("DoorCode")]
        [MaxLength(32)]
        public string DoorCode { get; set; } = string.Empty;

        [Column("IsSecret")]
        public bool IsSecret { get; set; }

        /// <summary>
        /// sqlite-net stores an enum column as its integer value unless the enum type is marked to
        /// store text. Reordering or renumbering ClientAddressType would then change the meaning of
        /// rows already saved.
        /// </summary>
        [Column("AddressType")]
        public ClientAddressType AddressType { get; set; }

        /// <summary>
        /// Follows the shared pattern: base first, then a type check on ClientAddress, copying all
        /// eight address fields only when both pass.
        /// </summary>
        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            if (modelObject is ClientAddress clientAddress)
            {
                ClientId = clientAddress.ClientId;
                MainAddress = clientAddress.MainAddress;
                CareOf = clientAddress.CareOf;
                City = clientAddress.City;
                ZipCode = clientAddress.ZipCode;
                DoorCode = clientAddress.DoorCode;
                IsSecret = clientAddress.IsSecret;
                AddressType = clientAddress.AddressType;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Copies the same eight fields back in the same order; keep this list and MapFromModel's
        /// in step.
        /// </summary>
        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject))
            {
                return false;
            }

            if (modelObject is ClientAddress clientAddress)
            {
                clientAddress.ClientId = ClientId;
                clientAddress.MainAddress = MainAddress;
                clientAddress.CareOf = CareOf;
                clientAddress.City = City;
                clientAddress.ZipCode = ZipCode;
                clientAddress.DoorCode = DoorCode;
                clientAddress.IsSecret = IsSecret;
                clientAddress.AddressType = AddressType;

                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Comment row linked to a client by the indexed ClientId, holding a subject and a body.
    /// </summary>
    internal class SQLiteClientComment : SQLiteBaseObject
    {
        internal static readonly string TABLE_NAME = "ClientComments";
        internal static readonly string COLUMN_CLIENT_ID = "ClientId";
        internal static readonly string COLUMN_SUBJECT = "Subject";
        internal static readonly string COLUMN_BODY = "Body";

        [Column("ClientId")]
        [MaxLength(12)]
        [Indexed]
        public string ClientId { get; set; } = string.Empty;

        [Column("Subject")]
        [MaxLength(64)]
        public string Subject { get; set; } = string.Empty;

        /// <summary>
        /// Declared varchar(255), which SQLite also does not enforce, so longer bodies are stored
        /// whole.
        /// </summary>
        [Column("Body")]
        [MaxLength(255)]
        public string Body { get; set; } = string.Empty;

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            if (modelObject is ClientComment clientComment)
            {
                ClientId = clientComment.ClientId;
                Subject = clientComment.Subject;
                Body = clientComment.Body;
                return true;
            }

            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject))
            {
                return false;
            }

            if (modelObject is ClientComment clientComment)
            {
                clientComment.ClientId = ClientId;
                clientComment.Subject = Subject;
                clientComment.Body = Body;

                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Links a resource to a client with a list type and creation time. Both ids are indexed, so
    /// the mapping can be looked up from either side.
    /// </summary>
    internal class SQLiteClientConvenienceListMapping : SQLiteMappingObject
    {
        internal static readonly string TABLE_NAME = "ClientConvenienceListMappings";
        internal static readonly string COLUMN_RESOURCE_ID = "ResourceId";
        internal static readonly string COLUMN_CLIENT_ID = "ClientId";
        internal static readonly string COLUMN_TYPE = "Type";
        internal static readonly string COLUMN_CREATED = "Created";

        [Column("ResourceId")]
        [MaxLength(12)]
        [Indexed]
        public string ResourceId { get; set; } = string.Empty;

        [Column("ClientId")]
        [MaxLength(12)]
        [Indexed]
        public string ClientId { get; set; } = string.Empty;

        /// <summary>
        /// Enum column under the same integer-storage rule as the address type, so
        /// ClientConvenienceListType values must keep their numbers.
        /// </summary>
        [Column("Type")]
        public ClientConvenienceListType Type { get; set; }

        [Column("Created")]
        public DateTime Created { get; set; }

        /// <summary>
        /// Copies both ids, the list type and the creation time, only after the base mapping
        /// succeeds and the object is a ClientConvenienceListMapping.
        /// </summary>
        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            if (modelObject is ClientConvenienceListMapping clientFavouriteMapping)
            {
                ResourceId = clientFavouriteMapping.ResourceId;
                ClientId = clientFavouriteMapping.ClientId;
                Type = clientFavouriteMapping.Type;
                Created = clientFavouriteMapping.Created;
                return true;
            }

            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject))
            {
                return false;
            }

            if (modelObject is ClientConvenienceListMapping clientFavouriteMapping)
            {
                clientFavouriteMapping.ResourceId = ResourceId;
                clientFavouriteMapping.ClientId = ClientId;
                clientFavouriteMapping.Type = Type;
                clientFavouriteMapping.Created = Created;

                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Message row within a thread. None of its ids carries Indexed, unlike the mapping rows in
    /// this namespace.
    /// </summary>
    internal class SQLiteClientMessage : SQLiteIdentifiableObject
    {
        internal static readonly string COLUMN_CLIENT_MESSAGE_THREAD_ID = "ClientMessageThreadId";
        internal static readonly string COLUMN_CLIENT_ID = "ClientId";
        internal static readonly string COLUMN_RESOURCE_ID = "ResourceId";
        internal static readonly string COLUMN_WRITTEN_AT = "WrittenAt";
        internal static readonly string COLUMN_MESSAGE = "Message";


        [Column("ClientMessageThreadId")]
        [MaxLength(32)]
        public string ClientMessageThreadId { get; set; } = string.Empty;

        [Column("ClientId")]
        [MaxLength(32)]
        public string ClientId { get; set; } = string.Empty;

        [Column("ResourceId")]
        [MaxLength(32)]
        public string ResourceId { get; set; } = string.Empty;

        [Column("WrittenAt")]
        public DateTime WrittenAt { get; set; }

        /// <summary>
        /// No MaxLength, so the message text column is declared without a size.
        /// </summary>
        [Column("Message")]
        public string Message { get; set; } = string.Empty;

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            if (modelObject is ClientMessage clientMessage)
            {
                ClientMessageThreadId = clientMessage.ClientMessageThreadId;
                ClientId = clientMessage.ClientId;
                // The model's WrittenByResourceId is stored under the ResourceId column. A rename
                // on either side must keep this pairing here and in MapToModel.
                ResourceId = clientMessage.WrittenByResourceId;
                WrittenAt = clientMessage.WrittenAt;
                Message = clientMessage.Message;
                return true;
            }

            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject))
            {
                return false;
            }

            if (modelObject is ClientMessage clientMessage)
            {
                clientMessage.ClientMessageThreadId = ClientMessageThreadId;
                clientMessage.ClientId = ClientId;
                // Reverse of the same pairing: the ResourceId column fills WrittenByResourceId.
                clientMessage.WrittenByResourceId = ResourceId;
                clientMessage.WrittenAt = WrittenAt;
                clientMessage.Message = Message;

                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Records that a resource has read a message. Each row pairs a ClientMessageId with a
    /// ResourceId, and both columns are indexed for lookups by message or by reader.
    /// </summary>
    internal class SQLiteClientMessageReadBy : SQLiteMappingObject
    {
        internal static readonly string COLUMN_RESOURCE_ID = "ResourceId";
        internal static readonly string COLUMN_CLIENT_MESSAGE_ID = "ClientMessageId";


        [Column("ResourceId")]
        [MaxLength(32)]
        [Indexed]
        public string ResourceId { get; set; } = string.Empty;

        [Column("ClientMessageId")]
        [MaxLength(32)]
        [Indexed]
        public string ClientMessageId { get; set; } = string.Empty;

        /// <summary>
        /// Copies the message id and the reader's resource id, in that order, after the base
        /// mapping and type check pass.
        /// </summary>
        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            if (modelObject is ClientMessageReadBy clientMessageReadBy)
            {
                ClientMessageId = clientMessageReadBy.ClientMessageId;
                ResourceId = clientMessageReadBy.ResourceId;
                return true;
            }

            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject))
            {
                return false;
            }

            if (modelObject is ClientMessageReadBy clientMessageReadBy)
            {
                clientMessageReadBy.ClientMessageId = ClientMessageId;
                clientMessageReadBy.ResourceId = ResourceId;

                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Phone number row tied to a client by the indexed ClientId, with a secrecy flag and a number
    /// type.
    /// </summary>
    internal class SQLiteClientPhoneNumber : SQLiteBaseObject
    {
        internal static readonly string TABLE_NAME = "ClientPhoneNumbers";
        internal static readonly string COLUMN_CLIENT_ID = "ClientId";
        internal static readonly string COLUMN_NUMBER = "Number";
        internal static readonly string COLUMN_IS_SECRET = "IsSecret";
        internal static readonly string COLUMN_TYPE = "PhoneNumberType";

        [Column("ClientId")]
        [MaxLength(12)]
        [Indexed]
        public string ClientId { get; set; } = string.Empty;

        [Column("Number")]
        [MaxLength(32)]
        public string Number { get; set; } = string.Empty;

        [Column("IsSecret")]
        public bool IsSecret { get; set; }

        /// <summary>
        /// Enum column under the same integer-storage rule, so ClientPhoneNumberType values must
        /// keep their numbers.
        /// </summary>
        [Column("PhoneNumberType")]
        public ClientPhoneNumberType PhoneNumberType { get; set; }

        /// <summary>
        /// Base first, then a ClientPhoneNumber type check. Four fields are copied only when both
        /// pass.
        /// </summary>
        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            if (modelObject is ClientPhoneNumber clientPhoneNumber)
            {
                ClientId = clientPhoneNumber.ClientId;
                Number = clientPhoneNumber.Number;
                IsSecret = clientPhoneNumber.IsSecret;
                PhoneNumberType = clientPhoneNumber.PhoneNumberType;
                return true;
            }

            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject))
            {
                return false;
            }

            if (modelObject is ClientPhoneNumber clientPhoneNumber)
            {
                clientPhoneNumber.ClientId = ClientId;
                clientPhoneNumber.Number = Number;
                clientPhoneNumber.IsSecret = IsSecret;
                clientPhoneNumber.PhoneNumberType = PhoneNumberType;

                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Group row. AbstractAssistedLivingStorage's group methods read and write it, paired with the
    /// Group model.
    /// </summary>
    internal class SQLiteGroup : SQLiteIdentifiableObject
    {
        internal static readonly string TABLE_NAME = "Group";
        internal static readonly string COLUMN_ORGANIZATION_ID = "OrganizationId";
        internal static readonly string COLUMN_NAME = "Name";


        [Column("Name")]
        [MaxLength(12)]
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Indexed so that filtering groups by organization uses an index instead of a table scan.
        /// </summary>
        [Column("OrganizationId")]
        [MaxLength(12)]
        [Indexed]
        public string OrganizationId { get; set; } = string.Empty;

        /// <summary>
        /// Copies Name and OrganizationId once the base mapping succeeds and the object is a Group.
        /// Any other object returns false with these two fields unchanged.
        /// </summary>
        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            if (modelObject is Group groupObject)
            {
                Name = groupObject.Name;
                OrganizationId = groupObject.OrganizationId;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes the same two fields back into a Group, mirroring MapFromModel.
        /// </summary>
        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject))
            {
                return false;
            }

            if (modelObject is Group groupObject)
            {
                groupObject.Name = Name;
                groupObject.OrganizationId = OrganizationId;
                return true;
            }

            return false;
        }
    }
}
