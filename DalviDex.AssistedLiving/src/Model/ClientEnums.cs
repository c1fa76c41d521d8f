/*
 * Enums for client addresses, phone numbers, convenience lists and object holders. The first two
 * count from 0 and keep 255 as UnknownServer, apart from their own Unknown. The last two start at
 * 1, so their default value of 0 names no member.
 */
using Newtonsoft.Json;
using SharedCore.Helpers;

namespace DalviDex.AssistedLiving.Model
{
    public enum ClientAddressType
    {
        Home,
        Work,
        Temporary,
        Other,
        Unknown,
        UnknownServer = 255
    }

    public enum ClientPhoneNumberType
    {
        Home,
        Work,
        Mobile,
        Fax,
        Other,
        Unknown,
        UnknownServer = 255
    }

    public enum ClientConvenienceListType
    {
        Favourite = 1,
        LastVisited = 2,
        CabinetLockControlled = 3,
        Unknown = 255
    }

    public enum RenritoObjectHolderType
    {
        Client = 1,
        Location = 2,
        KeySafe = 3,
        MedicineCabinet = 4,
        Unknown = 255
    }
}
