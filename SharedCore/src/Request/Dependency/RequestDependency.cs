namespace SharedCore.Request.Dependency
{
    /// <summary>
    /// What a request needs in order to run.
    /// </summary>
    public enum RequestDependencyType
    {
        WithoutDependencies,
        /// <summary>
        /// A connection to the server (internet).
        /// </summary>
        Online,
        Bluetooth,
        /// <summary>
        /// A lock, named by the dependency's identifier.
        /// </summary>
        Lock,
        NFC
    }

    public class RequestDependency
    {
        public RequestDependency(RequestDependencyType type, string identifier = null)
        {
            Type = type;
            Identifier = identifier;
        }

        public RequestDependencyType Type { get; }

        /// <summary>
        /// Which resource of the type, for example a lock's id; null for any.
        /// </summary>
        public string Identifier { get; }

        public override string ToString()
        {
            return Identifier == null ? Type.ToString() : $"{Type}({Identifier})";
        }
    }
}
