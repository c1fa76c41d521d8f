/*
 * Observable list of assistance times that raises change notifications on edits.
 */
using System.Collections.ObjectModel;

namespace DalviDex.AssistedLiving.PersonalAssistance.Model
{
    public class AssistanceTimeCollection : ObservableCollection<AssistanceTime>
    {
    }
}
