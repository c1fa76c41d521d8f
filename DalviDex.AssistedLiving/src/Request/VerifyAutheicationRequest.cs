using System.Threading.Tasks;
using SharedCore.Response;

namespace DalviDex.AssistedLiving.Request
{
	/// <summary>
	/// Used to verify if authenticate is still valid,
	/// by sending the token as any other request.
	/// </summary>
	public class VerifyAutheicationRequest : AbstractLoggedInRequest<GenericResponse, IAssistedLivingSupportedCore>
    {
		/// <summary>
		/// No work is done here. Reaching this point means the logged-in base request accepted the
		/// token.
		/// </summary>
		protected override Task<GenericResponse> ProcessRequest()
		{
			return Task.FromResult( new GenericResponse());
		}
	} // end of class
}
