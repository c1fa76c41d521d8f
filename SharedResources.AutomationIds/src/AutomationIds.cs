using SharedResources.AutomationIds.PH6000UI;
using SharedResources.AutomationIds.SharedUI;
using SharedResources.AutomationIds.DalviDexPIUI;
using SharedResources.AutomationIds.VelriVex;
using SharedResources.AutomationIds.QuabeLio;
using CommonDorreVik = SharedResources.AutomationIds.PH6000UI.CommonDorreVik;
using Alarm = SharedResources.AutomationIds.PH6000UI.Alarm;
using CommonPI = SharedResources.AutomationIds.DalviDexPIUI.CommonPI;
using DigitalKeyManagementPI = SharedResources.AutomationIds.DalviDexPIUI.DigitalKeyManagementPI;


namespace SharedResources.AutomationIds
{
    /// <summary>
    /// Each property is created once, when this class is first used. Shared and DalviDexShared here are
    /// separate instances from those held under HomeCare and PI.
    /// </summary>
    public static class AutomationIds
    {
        public static DorreVik DorreVik { get; } = new DorreVik();
        public static HomeCare HomeCare { get; } = new HomeCare();
        public static PI PI { get; } = new PI();
        public static DalviDexShared DalviDexShared { get; } = new DalviDexShared();
        public static Shared Shared { get; } = new Shared();
    }

    public class HomeCare
    {
        /// <summary>
        /// Each product root repeats the common groups so a test can reach every id it needs from
        /// that one root.
        /// </summary>
        public Shared Shared { get; } = new Shared();
        public DalviDexShared DalviDexShared { get; } = new DalviDexShared();
        public CommonHomeCare CommonHomeCare { get; } = new CommonHomeCare();
        public Communication Communication { get; } = new Communication();
        public DigitalKeyManagement DigitalKeyManagement { get; } = new DigitalKeyManagement();
        public Locksmith Locksmith { get; } = new Locksmith();
        public PersonalAssistance PersonalAssistance { get; } = new PersonalAssistance();
        public TimeAndAttendance TimeAndAttendance { get; } = new TimeAndAttendance();
    }

    public class PI
    {
        public Shared Shared { get; } = new Shared();
        public DalviDexShared DalviDexShared { get; } = new DalviDexShared();
        public CommonPI CommonPI { get; } = new CommonPI();
        /// <summary>
        /// The type comes from the DalviDexPIUI alias. The property name matches HomeCare's, so tests
        /// address both products the same way.
        /// </summary>
        public DigitalKeyManagementPI DigitalKeyManagement { get; } = new DigitalKeyManagementPI();
    }

    public class DorreVik
    {
        public Shared Shared { get; } = new Shared();
        /// <summary>
        /// Alarm and CommonDorreVik resolve through the PH6000UI aliases at the top of the
        /// file.
        /// </summary>
        public Alarm Alarm { get; } = new Alarm();
        public CommonDorreVik CommonDorreVik { get; } = new CommonDorreVik();
    }
}
