/*
 * Authenticates a SAML session through the shared base request, handing it the app scheme, and
 * overrides only the server-contact check so connection status is queried for the assisted living
 * ServerConnection type.
 */
using System.Threading.Tasks;
using SharedCore.Exceptions;
using SharedCore.Request;
using SharedCore.Server;
using DalviDex.AssistedLiving.Server;

namespace DalviDex.AssistedLiving.Request
{
  public class AuthenticateAssistedLivingSamlSessionRequest :
  AbstractAuthenticateSamlSessionRequest
  {
    public AuthenticateAssistedLivingSamlSessionRequest (string appScheme) : base(appScheme)
    {
    }
    
    protected override Task<ServerConnectionState> VerifyServerContact ()
    {
      return Core.ConnectionStatus.GetConnectionStatus <
      ServerConnection > (true);
    }
  }
}
