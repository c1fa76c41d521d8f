/*
 * Runs digital key requests through the core's ProcessRequest, the way the app runs them, against
 * data stored directly in the model of a fresh DigitalKeyTestCore. The medicine cabinet test
 * grants a permission through a role and stores an organisation, a user resource with a salted
 * password hash, two clients, a group, and a cabinet linked to both clients. It then logs in
 * offline and asks for the cabinet's clients. The firmware test builds a LockFotaTransferRequest,
 * binds it to the core and inspects the session it creates. The shared collection name keeps xUnit
 * from running these tests in parallel with others in that collection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Request;
using DalviDex.AssistedLiving.DigitalKey.ResourcePermissions;
using DalviDex.AssistedLiving.DigitalKey.Sessions;
using DalviDex.AssistedLiving.DigitalKey.Settings;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Response;
using DalviDex.AssistedLiving.Settings;
using SharedCore.Helpers;
using SharedCore.ResourcePermissions.Model;
using Xunit;

namespace RalteVia.Tests.DigitalKey
{
    /// <summary>
    /// Digital key requests as the app runs them on its core, for the logged-in user.
    /// </summary>
    [Collection("AssistedLiving")]
    public class DigitalKeyRequestTests
    {
        [Fact]
        public Task AMedicineCabinetsClientsAreOnlyThoseOfTheUsersGroups() => DigitalKeyTestCore.Run(async (core, digitalKey) =>
        {
            // Access goes by groups. anna (7) may open medicine cabinets; her group holds the cabinet and client 21 only.
            await core.Settings.UpdateCoreSetting(AssistedLivingSettingTypes.RestrictedResourcesSupported, false);
            await core.Settings.UpdateCoreSetting(DigitalKeySettingTypes.RestrictedLocksSupported, false);
            // The permission reaches resource 7 in two steps: the nurse role holds
            // OpenMedicineCabinet, and the next call gives resource 7 that role in organisation 1.
            await core.AssistedLivingManager.Permissions.SetPermissions(new ResourcePermissionCollection { DigitalKeyPermissionType.OpenMedicineCabinet },
                new RoleTypeCollection { new RoleType { ObjectId = "nurse", Name = "Nurse" } },
                new RoleTypePermissionMappingCollection { new RoleTypePermissionMapping { RoleTypeId = "nurse", PermissionId = DigitalKeyPermissionType.OpenMedicineCabinet.ObjectId } });
            await core.AssistedLivingManager.Permissions.SetResourceRoleTypeMappings(new ResourceOrganizationRoleTypeMappingCollection { new ResourceOrganizationRoleTypeMapping { ResourceId = "7", OrganizationId = "1", RoleTypeId = "nurse" } });
            var model = core.AssistedLivingManager.Model;
            await model.StoreOrganization(new Organization { ObjectId = "1", Name = "Home" });
            // The stored value is HashPassword of the password with the salt stored beside it, so
            // the login below with the plain password can be checked locally.
            await model.StoreResource(new Resource { ObjectId = "7", LoginName = "anna", PasswordSalt = "salt", PasswordValue = HashHelper.HashPassword("secret", "salt") });
            await model.StoreResourceOrganizationMappings(new ResourceOrganizationMappingCollection { new ResourceOrganizationMapping { ResourceId = "7", OrganizationId = "1" } });
            await model.StoreClients(new ClientCollection { new Client { ObjectId = "21", Firstname = "Elsa", Lastname = "Ek" }, new Client { ObjectId = "22", Firstname = "Olle", Lastname = "Ox" } });
            await model.StoreGroup(new Group { ObjectId = "g1", Name = "Team" });
            await model.UpdateResourceRelationsToGroup("g1", new List<string> { "7" });
            // Client 22 is linked to the cabinet below but not to the group, which is what the
            // final assertion separates.
            await model.UpdateClientRelationsToGroup("g1", new List<string> { "21" });
            await digitalKey.Model.StoreMedicineCabinets(new List<MedicineCabinet> { new MedicineCabinet { ObjectId = "mc" } });
            await digitalKey.Model.UpdateMedicineCabinetRelationsToGroup("g1", new List<string> { "mc" });
            await digitalKey.Model.StoreClientRelationsToMedicineCabinet(new List<ClientMedicineCabinetMapping>
            {
                new ClientMedicineCabinetMapping { ClientId = "21", MedicineCabinetId = "mc" },
                new ClientMedicineCabinetMapping { ClientId = "22", MedicineCabinetId = "mc" }
            });
            // ShouldAttemptOnlineLogin false keeps the login local, against the resource stored
            // above.
            await core.ProcessRequest<BasicAuthenticateRequest, AuthenticateResponse>(new BasicAuthenticateRequest { Username = "anna", Password = "secret", ShouldAttemptOnlineLogin = false });

            GetClientsResponse response = await core.ProcessRequest<GetClientsByMedicineCabinetRequest, GetClientsResponse>(new GetClientsByMedicineCabinetRequest { MedicineCabinetId = "mc" });

            // Assert.Equal on sequences checks count and order, so exactly one client, 21, may
            // come back.
            Assert.Equal(new[] { "21" }, response.Clients.Select(client => client.ObjectId));
        });

        [Fact]
        public Task TheInitialFirmwareTransferSessionRunsLongerThanTheSubsequentOnes() => DigitalKeyTestCore.Run(async (core, digitalKey) =>
        {
            var request = new LockFotaTransferRequest("301");
            // The request is bound to the core before a session is created from it.
            request.SetExecutingCore(core);

            // The cast to IFotaLockSession throws InvalidCastException if the created session is
            // of another kind; the link is a GunhildLink although the lock's protocol is Tyra.
            var session = (IFotaLockSession)await request.CreateLockSession(new GunhildLink(), new Lock { ObjectId = "301", Protocol = LockProtocolType.Tyra });

            Assert.Equal(2500, session.ExtendedExecutionSeconds);
            // The second check compares against the current B3fotaSubsequentTransferSeconds
            // setting rather than a fixed number.
            Assert.True(session.ExtendedExecutionSeconds > core.Settings.GetCoreSetting<int>(DigitalKeySettingTypes.B3fotaSubsequentTransferSeconds));
        });
    }
}
