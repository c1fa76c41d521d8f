/*
 * Fills a GroupedResourceOnlineStatus with four resources and then two group headers, and checks
 * that the list orders itself: the online header, its members by first name, then the offline
 * header and its members.
 */
using System.Linq;
using DalviDex.AssistedLiving.Communication.Model;
using DalviDex.AssistedLiving.Model;
using Xunit;

namespace RalteVia.Tests.Communication
{
    public class ColleagueListTests
    {
        [Fact]
        public void ColleaguesAreGroupedOnlineThenOfflineAndByNameWithinAGroup()
        {
            var list = new GroupedResourceOnlineStatus();
            foreach (var (name, online) in new[] { ("Lars", false), ("Cecilia", true), ("Bertil", false), ("Anna", true) })
                list.Add(new ResourceOnlineStatus { Resource = new Resource { Firstname = name }, IsOnline = online });
            list.Add(new OnlineStatus { IsOnline = false });
            list.Add(new OnlineStatus { IsOnline = true });

            Assert.Equal(new[] { "online", "Anna", "Cecilia", "offline", "Bertil", "Lars" },
                list.Select(s => s is ResourceOnlineStatus r ? r.Resource.Firstname : s.IsOnline ? "online" : "offline"));
        }
    }
}
