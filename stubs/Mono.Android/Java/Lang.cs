// Stand-in for Android (Mono.Android): Java.Lang base types (Object, Throwable, JavaSystem, Runnable).
using System;
using System.Threading;

namespace Android.Runtime
{
    /// <summary>A managed peer of a Java object.</summary>
    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }
}

namespace Java.Lang
{
    /// <summary>
    /// Base of every bound Android type. There is no Java VM here: the handle is a number given out
    /// when the object is made, and it goes back to zero once the object is disposed.
    /// </summary>
    public class Object : Android.Runtime.IJavaObject
    {
        private static long nextHandle;

        private IntPtr handle;

        public Object()
        {
            this.handle = new IntPtr(Interlocked.Increment(ref nextHandle));
        }

        public IntPtr Handle => this.handle;

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            this.handle = IntPtr.Zero;
        }

        public override string ToString()
        {
            return this.GetType().FullName + "@" + this.handle.ToInt64().ToString("x");
        }
    }

    public class Throwable : System.Exception
    {
        public Throwable()
        {
        }

        public Throwable(string message) : base(message)
        {
        }

        public Throwable(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }

    public class Exception : Throwable
    {
        public Exception()
        {
        }

        public Exception(string message) : base(message)
        {
        }

        public Exception(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }

    public interface IRunnable : Android.Runtime.IJavaObject
    {
        void Run();
    }

    /// <summary>A runnable that runs the given action.</summary>
    public class Runnable : Object, IRunnable
    {
        private readonly Action action;

        public Runnable(Action handler)
        {
            this.action = handler;
        }

        public virtual void Run()
        {
            this.action?.Invoke();
        }
    }

    /// <summary>java.lang.System, named JavaSystem in the binding.</summary>
    public static class JavaSystem
    {
        /// <summary>Ends the process at once with the given status.</summary>
        public static void Exit(int status)
        {
            System.Environment.Exit(status);
        }

        public static long CurrentTimeMillis()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException()
        {
        }

        public IOException(string message) : base(message)
        {
        }

        public IOException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}

namespace Java.Lang
{
    public class IllegalArgumentException : Exception
    {
        public IllegalArgumentException(string message) : base(message)
        {
        }
    }
}

namespace Java.IO
{
    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message)
        {
        }
    }
}

namespace Java.Lang
{
    public sealed class Boolean : Object
    {
        private readonly bool value;

        public Boolean(bool value)
        {
            this.value = value;
        }

        public bool BooleanValue()
        {
            return this.value;
        }

        public override string ToString()
        {
            return this.value ? "true" : "false";
        }
    }
}

namespace Java.Lang
{
    public class IllegalStateException : Exception
    {
        public IllegalStateException(string message) : base(message)
        {
        }
    }
}
