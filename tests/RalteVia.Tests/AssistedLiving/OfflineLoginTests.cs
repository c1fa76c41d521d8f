/*
 * Runs an offline login against data cached in the assisted-living model. A registered core, whose
 * backend address does not answer, gets an organization, a resource with a salted password hash,
 * and the mapping between them. Then a wrong password and a right password are sent with online
 * login turned off. The data folder environment variable points at a temporary folder for the
 * whole test and is put back afterwards, even on failure.
 */
using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Response;
using RalteVia.Tests.SharedCore;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using Xunit;

namespace RalteVia.Tests.AssistedLiving
{
    [Collection("AssistedLiving")]
    public class OfflineLoginTests
    {
        [Fact]
        public async Task AnOfflineLoginChecksThePasswordAgainstTheCachedResource()
        {
            using var folder = new TempFolder();
            string dataDirectory = Environment.GetEnvironmentVariable(Xamarin.Essentials.FileSystem.DataDirectoryVariable);
            // This has to be set before CreateRegistered runs, because the test core opens its
            // database in the folder this variable names.
            Environment.SetEnvironmentVariable(Xamarin.Essentials.FileSystem.DataDirectoryVariable, folder.Path);
            try
            {
                await LoginOffline();
            }
            finally
            {
                Environment.SetEnvironmentVariable(Xamarin.Essentials.FileSystem.DataDirectoryVariable, dataDirectory);
            }
        }

        private static async Task LoginOffline()
        {
            var core = await AssistedLivingTestCore.CreateRegistered();
            var model = core.AssistedLivingManager.Model;
            await model.StoreOrganization(new Organization { ObjectId = "1", Name = "Home" });
            // The cached password value is the hash of "secret" with the resource's own salt, and
            // the right-password request below has to match it.
            await model.StoreResource(new Resource { ObjectId = "7", LoginName = "anna", PasswordSalt = "salt", PasswordValue = HashHelper.HashPassword("secret", "salt") });
            await model.StoreResourceOrganizationMappings(new ResourceOrganizationMappingCollection { new ResourceOrganizationMapping { ResourceId = "7", OrganizationId = "1" } });

            var wrongPassword = new BasicAuthenticateRequest { Username = "anna", Password = "wrong", ShouldAttemptOnlineLogin = false };
            // With no cached match and online login forbidden, the request fails with a
            // connection-required error and leaves no user authorized.
            var refused = await Assert.ThrowsAsync<SharedCoreException>(() => core.ProcessRequest<BasicAuthenticateRequest, AuthenticateResponse>(wrongPassword));
            // No cached match: offline, the login can only ask for the server.
            Assert.Equal(SharedCoreErrorCode.INTERNET_CONNECTION_REQUIERED, refused.GetEnumErrorCode());
            Assert.False(core.AssistedLivingManager.Authorization.IsAuthorized);

            // The username is upper case while the cached login name is lower case, so this
            // passing login shows that the name match ignores case.
            var rightPassword = new BasicAuthenticateRequest { Username = "ANNA", Password = "secret", ShouldAttemptOnlineLogin = false };
            var response = await core.ProcessRequest<BasicAuthenticateRequest, AuthenticateResponse>(rightPassword);
            // The response is not online because the request forbade the online attempt, and the
            // current user is the cached resource 7.
            Assert.False(response.IsLoggedInOnline);
            Assert.Equal("7", core.AssistedLivingManager.Authorization.CurrentUserId);
        }
    }
}
