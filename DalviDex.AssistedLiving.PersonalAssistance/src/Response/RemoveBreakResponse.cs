/*
 * Response for removing a break; it adds nothing to AbstractResponse.
 */
using SharedCore.Response;

namespace DalviDex.AssistedLiving.PersonalAssistance.Response
{
	public class RemoveBreakResponse : AbstractResponse
	{
	}
}
