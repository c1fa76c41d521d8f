/*
 * B3Fota session states with explicit values 0 to 5, IDLE first and STOPPED last.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Sessions.Tyra {
    enum B3FotaSessionState {
        IDLE = 0,
        STARTING = 1,
        TRANFERRING = 2,
        TRANSFER_COMPLETE = 3,
        SUCCESSFUL = 4, 
        STOPPED = 5
    }
}
