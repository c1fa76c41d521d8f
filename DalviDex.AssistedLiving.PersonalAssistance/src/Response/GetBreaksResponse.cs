/*
 * Response carrying work breaks; WorkBreaks starts as an empty BreakCollection, not null.
 */
using SharedCore.Response;
using DalviDex.AssistedLiving.PersonalAssistance.Model;

namespace DalviDex.AssistedLiving.PersonalAssistance.Response
{
    public class GetBreaksResponse  : AbstractResponse
    {
        public BreakCollection WorkBreaks { get; set; } = new BreakCollection();
    }
}
