/*
 * Kinds of assistance time; CreateNew gives new items Active.
 */
namespace DalviDex.AssistedLiving.PersonalAssistance.Model
{
    public enum AssistanceTimeType
    {
        Active,
        Waiting
    }
}
