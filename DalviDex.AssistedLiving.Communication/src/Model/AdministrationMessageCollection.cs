/*
 * A concurrent observable list of administration messages that adds nothing to its base list.
 */
using SharedCore.Model;

namespace DalviDex.AssistedLiving.Communication.Model
{
    public class AdministrationMessageCollection : ConcurrentObservableList<AdministrationMessage>
    {
        public AdministrationMessageCollection()
        {

        }
    }
}
