using System.Threading.Tasks;
using SharedCore.Device;

namespace SharedUI
{
    /// <summary>
    /// Keeps the core token that the UI passes with each request, in the device's secure storage,
    /// under the key the core itself copies its token to.
    /// </summary>
    public static class AppStorage
    {
        private const string CORE_TOKEN_KEY = "CoreToken";

        /// <summary>
        /// The stored token, or null when none has been stored.
        /// </summary>
        public static Task<string> LoadToken()
        {
            return SharedEssentials.GetSecureStorage.GetAsync(CORE_TOKEN_KEY);
        }

        public static Task SaveToken(string token)
        {
            return SharedEssentials.GetSecureStorage.SetAsync(CORE_TOKEN_KEY, token);
        }
    }
}
