namespace SharedCore.Enums
{
    /// <summary>
    /// The support partner a problem report goes to.
    /// </summary>
    public enum Partner
    {
        Renrito,
        Valmedor,
        Bramezo,
        INC
    }
}
