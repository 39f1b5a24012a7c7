// Stand-in for the phone's UI thread: one thread with a SynchronizationContext, so everything the
// app does, continuations of awaits and BeginInvokeOnMainThread included, runs on it as on a phone.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.Threading;

namespace Mint.Phone
{
    public class UiThread : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        readonly Thread thread;
        long lastWork = Environment.TickCount64;
        int busy;

        public UiThread()
        {
            HttpWatch.Start();
            // Timers and HTTP continuations run on pool threads; waiting callers must not starve them.
            ThreadPool.GetMinThreads(out var workers, out var ports);
            ThreadPool.SetMinThreads(Math.Max(workers, 32), Math.Max(ports, 32));
            thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in queue.GetConsumingEnumerable())
            {
                Interlocked.Exchange(ref busy, 1);
                try
                {
                    callback(state);
                }
                catch (Exception ex)
                {
                    // An exception the app lets through, which would crash it on a phone.
                    Console.Error.WriteLine($"[crash] {ex}");
                }
                Interlocked.Exchange(ref lastWork, Environment.TickCount64);
                Interlocked.Exchange(ref busy, 0);
            }
        }

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent)
                d(state);
            else
                Invoke(() => d(state));
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs the function on the UI thread and waits for its result.</summary>
        public T Invoke<T>(Func<T> func)
        {
            if (IsCurrent)
                return func();
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try { result = func(); }
                    catch (Exception ex) { error = ex; }
                    finally { done.Set(); }
                }, null);
                done.Wait();
            }
            if (error != null)
                throw error;
            return result;
        }

        public void Invoke(Action action) => Invoke(() => { action(); return 0; });

        /// <summary>
        /// Waits until the UI thread has had nothing to do, and no HTTP request was open, for the
        /// quiet time; at most the given time in all.
        /// </summary>
        public bool WaitIdle(int quietMilliseconds = 300, int timeoutMilliseconds = 30000)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < timeoutMilliseconds)
            {
                Thread.Sleep(25);
                if (queue.Count == 0 && busy == 0 && HttpWatch.Open == 0 && ThreadPool.PendingWorkItemCount == 0 &&
                    Environment.TickCount64 - Interlocked.Read(ref lastWork) >= quietMilliseconds &&
                    Environment.TickCount64 - HttpWatch.LastClosed >= quietMilliseconds)
                    return true;
            }
            return false;
        }
    }

    /// <summary>Counts the HTTP requests that are open, through the runtime's HTTP events.</summary>
    class HttpWatch : EventListener
    {
        static int open;
        static long lastClosed;
        static HttpWatch watch;
        public static int Open => Volatile.Read(ref open);
        public static long LastClosed => Interlocked.Read(ref lastClosed);

        public static void Start() => watch ??= new HttpWatch();

        protected override void OnEventSourceCreated(EventSource source)
        {
            if (source.Name == "System.Net.Http")
                EnableEvents(source, EventLevel.Informational);
        }

        protected override void OnEventWritten(EventWrittenEventArgs e)
        {
            if (e.EventName == "RequestStart")
                Interlocked.Increment(ref open);
            else if (e.EventName == "RequestStop")
            {
                Interlocked.Exchange(ref lastClosed, Environment.TickCount64);
                Interlocked.Decrement(ref open);
            }
        }
    }
}
