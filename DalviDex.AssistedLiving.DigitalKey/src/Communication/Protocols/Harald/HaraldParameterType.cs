namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.Harald
{
    /// <summary>
    /// Explicit values 0–9 with no gaps; changing a value changes which parameter it refers to.
    /// </summary>
    enum HaraldParameterType
    {
        MOTOR_OPEN_POS = 0,     // Motoren vände till PosReady
        MOTOR_CLOSE_POS = 1,     // Motoren vände till Säker-läge
        LOCK_TYPE = 2,     // Hebel, Schnäpper or Schak
        DOOR_OPEN_TO = 3,
        DOOR_CLOSE_DELAY = 4,
        OPEN_DOOR_CNT = 5,
        UNIT_START_CNT = 6,
        ACTIVATE_CNT = 7,
        DOOR_TYPE = 8,     // Dörr innerdörr, Ytterdörr, Dörr server, P2 eller Låda.
        BATT_STATUS = 9      // Battery status
    }
}
