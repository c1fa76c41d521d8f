/*
 * Builds a ModelManager on a new SQLite file in a temporary folder. It stores three client
 * messages for two clients, one of them with a read-by entry, then reads back one client's
 * messages. The read-back must keep only that client's messages, the message text, the write time
 * in UTC and the read-by rows. Settings types are registered and the model is initialized before
 * anything is stored.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Settings;
using RalteVia.Tests.SharedCore;
using SharedCore.ResourcePermissions;
using SharedCore.Settings;
using SharedCore.Storage.BaseSQLite;
using Xunit;

namespace RalteVia.Tests.AssistedLiving
{
    [Collection("AssistedLiving")]
    public class ClientMessageStorageTests
    {
        [Fact]
        public async Task AStoredClientMessageListIsReadBackWithItsReadBy()
        {
            using var folder = new TempFolder();
            var storage = new BaseSQLiteStorage(folder.File("contents.db3"));
            var settings = new SettingsManager(storage);
            await AssistedLivingSettingTypes.RegisterCoreSettingTypes(settings);
            // The settings, the permission manager and the model all work on this one storage
            // instance, so they share the same contents.db3 file.
            var model = new ModelManager(storage, settings, new AssistedLivingAuthorization(new PermissionManager(storage)));
            await model.Initialize();

            var written = new DateTime(2024, 5, 1, 8, 30, 0, DateTimeKind.Utc);
            var messages = new ClientMessageCollection
            {
                new ClientMessage { ObjectId = "m1", ClientId = "c1", WrittenByResourceId = "7", Message = "Door code changed", WrittenAt = written },
                new ClientMessage { ObjectId = "m2", ClientId = "c1", WrittenByResourceId = "8", Message = "Bring the keys", WrittenAt = written.AddHours(1) },
                new ClientMessage { ObjectId = "m3", ClientId = "c2", WrittenByResourceId = "7", Message = "Other client", WrittenAt = written }
            };
            // Only m1 gets a read-by row, so the read-back can tell a filled ReadBy list (m1) from
            // an empty one (m2).
            messages[0].ReadBy.Add(new ClientMessageReadBy { ClientMessageId = "m1", ResourceId = "7" });
            await model.StoreClientMessages(messages);

            var readBack = await model.GetClientMessagesByClientId("c1");
            Assert.Equal(new[] { "m1", "m2" }, readBack.Select(m => m.ObjectId).OrderBy(id => id));
            var first = readBack.Single(m => m.ObjectId == "m1");
            Assert.Equal("Door code changed", first.Message);
            // The comparison goes through ToUniversalTime, so it holds whether the stored value
            // comes back marked as UTC or as local time.
            Assert.Equal(written, first.WrittenAt.ToUniversalTime());
            Assert.Equal("7", Assert.Single(first.ReadBy).ResourceId);
            Assert.Empty(readBack.Single(m => m.ObjectId == "m2").ReadBy);
        }
    }
}
