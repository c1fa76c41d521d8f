// Stands in for Xamarin.Essentials.Battery (Xamarin.Essentials 1.8.1): the host has no battery and runs on mains power.
namespace Xamarin.Essentials
{
    public enum BatteryPowerSource
    {
        Unknown = 0,
        Battery = 1,
        AC = 2,
        Usb = 3,
        Wireless = 4
    }

    public static class Battery
    {
        /// <summary>With no battery present the level reads full, as the real library reports it.</summary>
        public static double ChargeLevel => 1.0;

        public static BatteryPowerSource PowerSource => BatteryPowerSource.AC;
    }
}
