// Stand-in for Android (Mono.Android): the main looper, handlers and SystemClock.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.OS
{
    public static class SystemClock
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        /// <summary>Milliseconds since this process started (the stand-in's boot).</summary>
        public static long UptimeMillis()
        {
            return Clock.ElapsedMilliseconds;
        }

        public static long ElapsedRealtime()
        {
            return Clock.ElapsedMilliseconds;
        }
    }

    /// <summary>
    /// A message loop on one dedicated thread. The main looper is the app's UI thread: posted work
    /// runs there one item at a time, in the order of its due time and then of posting, and that
    /// thread carries a SynchronizationContext that posts back to the same queue, so awaits started
    /// on the main thread resume on it.
    /// </summary>
    public sealed class Looper : Java.Lang.Object
    {
        private static readonly Lazy<Looper> mainLooper = new Lazy<Looper>(() => new Looper("main", true), LazyThreadSafetyMode.ExecutionAndPublication);

        private static readonly Lazy<Looper> binderLooper = new Lazy<Looper>(() => new Looper("binder", false), LazyThreadSafetyMode.ExecutionAndPublication);

        [ThreadStatic]
        private static Looper current;

        private readonly object gate = new object();
        private readonly PriorityQueue<Message, (long due, long sequence)> queue = new PriorityQueue<Message, (long due, long sequence)>();
        private readonly System.Threading.Thread thread;
        private long sequence;

        private readonly bool isLooperThread;

        private Looper(string name, bool isLooperThread)
        {
            this.isLooperThread = isLooperThread;
            this.thread = new System.Threading.Thread(this.Loop)
            {
                Name = name,
                IsBackground = true
            };
            this.thread.Start();
        }

        public static Looper MainLooper => mainLooper.Value;

        /// <summary>Stand-in: the thread Android's binder delivers Bluetooth and other system callbacks on.</summary>
        internal static Looper BinderLooper => binderLooper.Value;

        /// <summary>The looper of the calling thread, or null when it has none.</summary>
        public static Looper MyLooper()
        {
            return current;
        }

        public bool IsCurrentThread => System.Threading.Thread.CurrentThread == this.thread;

        internal void Enqueue(Message message, long delayMillis)
        {
            lock (this.gate)
            {
                message.When = SystemClock.UptimeMillis() + Math.Max(0, delayMillis);
                this.queue.Enqueue(message, (message.When, this.sequence++));
                Monitor.PulseAll(this.gate);
            }
        }

        private void Loop()
        {
            if (this.isLooperThread)
            {
                current = this;
                SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            }
            while (true)
            {
                Message next;
                lock (this.gate)
                {
                    while (true)
                    {
                        if (this.queue.TryPeek(out Message head, out (long due, long sequence) priority))
                        {
                            long wait = priority.due - SystemClock.UptimeMillis();
                            if (wait <= 0)
                            {
                                next = this.queue.Dequeue();
                                break;
                            }
                            Monitor.Wait(this.gate, (int)Math.Min(wait, int.MaxValue));
                        }
                        else
                        {
                            Monitor.Wait(this.gate);
                        }
                    }
                }
                Dispatch(next);
            }
        }

        private static void Dispatch(Message message)
        {
            try
            {
                message.Callback.Run();
            }
            catch (Exception e)
            {
                // As on Android, an exception that escapes the main thread ends the app unless a
                // handler of AndroidEnvironment.UnhandledExceptionRaiser marks it handled.
                if (!Android.Runtime.AndroidEnvironment.RaiseUnhandled(e))
                    throw;
            }
        }
    }

    internal sealed class Message
    {
        public Java.Lang.IRunnable Callback;
        public long When;
    }

    /// <summary>Posts work to a looper's thread.</summary>
    public class Handler : Java.Lang.Object
    {
        private readonly Looper looper;

        public Handler() : this(Looper.MyLooper() ?? throw new InvalidOperationException("Can't create handler inside thread that has not called Looper.prepare()"))
        {
        }

        public Handler(Looper looper)
        {
            this.looper = looper ?? throw new ArgumentNullException(nameof(looper));
        }

        public Looper Looper => this.looper;

        public bool Post(Action action)
        {
            return this.Post(new Java.Lang.Runnable(action));
        }

        public bool Post(Java.Lang.IRunnable r)
        {
            return this.PostDelayed(r, 0);
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            return this.PostDelayed(new Java.Lang.Runnable(action), delayMillis);
        }

        public bool PostDelayed(Java.Lang.IRunnable r, long delayMillis)
        {
            this.looper.Enqueue(new Message { Callback = r }, delayMillis);
            return true;
        }
    }

    /// <summary>Sends posted continuations to the looper's queue; Send runs inline on the looper thread and waits otherwise.</summary>
    internal sealed class LooperSynchronizationContext : SynchronizationContext
    {
        private readonly Looper looper;

        public LooperSynchronizationContext(Looper looper)
        {
            this.looper = looper;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            this.looper.Enqueue(new Message { Callback = new Java.Lang.Runnable(() => d(state)) }, 0);
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (this.looper.IsCurrentThread)
            {
                d(state);
                return;
            }
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim(false))
            {
                this.looper.Enqueue(new Message
                {
                    Callback = new Java.Lang.Runnable(() =>
                    {
                        try
                        {
                            d(state);
                        }
                        catch (Exception e)
                        {
                            error = e;
                        }
                        finally
                        {
                            done.Set();
                        }
                    })
                }, 0);
                done.Wait();
            }
            if (error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        }

        public override SynchronizationContext CreateCopy()
        {
            return new LooperSynchronizationContext(this.looper);
        }
    }
}
