/*
 * Response for saving a break; ObjectId stays empty until set.
 */
using SharedCore.Response;

namespace DalviDex.AssistedLiving.PersonalAssistance.Response
{
	public class SaveBreakResponse : AbstractResponse
	{
		public string ObjectId { get; set; } = string.Empty;
	}
}
