// Stand-in for Android (Mono.Android): Android.Runtime attributes and the unhandled exception hook.
using System;

namespace Android.Runtime
{
    /// <summary>Names the Java member a managed member binds; nothing reads it here.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            this.Name = name;
        }

        public RegisterAttribute(string name, string signature, string connector)
        {
            this.Name = name;
            this.Signature = signature;
            this.Connector = connector;
        }

        public string Name { get; }

        public string Signature { get; set; }

        public string Connector { get; set; }

        public bool DoNotGenerateAcw { get; set; }

        public int ApiSince { get; set; }
    }

    /// <summary>Marks a parameter or return value whose int constants were bound as an enum.</summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    /// <summary>Keeps a member from the linker; nothing is linked here.</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }

        public bool Conditional { get; set; }
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception e)
        {
            this.Exception = e;
        }

        public Exception Exception { get; }

        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        /// <summary>Raised when an exception escapes code run on the main looper, before the app goes down.</summary>
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        /// <summary>Gives the handlers the exception; true when one of them marked it handled.</summary>
        internal static bool RaiseUnhandled(Exception exception)
        {
            EventHandler<RaiseThrowableEventArgs> handler = UnhandledExceptionRaiser;
            if (handler == null)
                return false;
            RaiseThrowableEventArgs args = new RaiseThrowableEventArgs(exception);
            handler(null, args);
            return args.Handled;
        }
    }

    /// <summary>Resource ids are the constants in the designer classes; there is nothing to update.</summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Annotation
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Constructor, AllowMultiple = false)]
    public sealed class TargetApiAttribute : Attribute
    {
        public int Value { get; set; }
    }
}
