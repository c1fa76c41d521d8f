/*
 * Extends AbstractResponse with login outcome flags; only this assembly can set
 * NewAppVersionAvailable.
 */
namespace TellaRen.Response
{
    public class LoginResponse : SharedCore.Response.AbstractResponse
    {
        public bool IsLoggedInOnline { get; set; }
        public bool IsLockSmith { get; set; }
        public bool NewAppVersionAvailable {get; internal set;}
    }
}
