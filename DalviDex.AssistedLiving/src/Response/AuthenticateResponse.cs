/*
 * Authentication result that adds online-login and lock-smith flags to the shared response base.
 */
using Newtonsoft.Json.Linq;
using SharedCore.Model;
using SharedCore.Response;

namespace DalviDex.AssistedLiving.Response
{
    public class AuthenticateResponse : AbstractResponse
    {
        public bool IsLoggedInOnline { get; set; }
        public bool IsLockSmith { get; set; }
    }
}
