/*
 * Plain list of breaks, used as the result type of storage queries.
 */
using System.Collections.Generic;

namespace DalviDex.AssistedLiving.PersonalAssistance.Model
{
    public class BreakCollection : List<Break>
    {

    }
}
