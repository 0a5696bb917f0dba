// Stand-in for Android.OS.Looper: the app's main thread and its message queue.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Android.OS
{
    /// <summary>
    /// Everything the app does runs on the one thread that prepared the looper: posted work, async
    /// continuations (it is that thread's SynchronizationContext) and delayed timers. The host pumps
    /// it; an exception escaping a message is a crash, as on Android, and stops the pumping.
    /// </summary>
    public sealed class Looper : SynchronizationContext
    {
        private readonly object _gate = new object();
        private readonly Queue<Action> _queue = new Queue<Action>();
        private readonly List<(long Due, Action Callback)> _delayed = new List<(long, Action)>();
        private readonly AutoResetEvent _wake = new AutoResetEvent(false);
        private readonly Stopwatch _clock = Stopwatch.StartNew();

        private Looper(Thread thread)
        {
            Thread = thread;
        }

        public static Looper MainLooper { get; private set; }

        public Thread Thread { get; }

        public bool IsCurrentThread => Thread.CurrentThread == Thread;

        /// <summary>
        /// The first exception that escaped a message; once set, nothing more runs.
        /// </summary>
        public ExceptionDispatchInfo Crash { get; private set; }

        /// <summary>
        /// Makes the calling thread the app's main thread.
        /// </summary>
        public static Looper Prepare()
        {
            MainLooper = new Looper(Thread.CurrentThread);
            SetSynchronizationContext(MainLooper);
            return MainLooper;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            Post(() => d(state));
        }

        public void Post(Action action)
        {
            lock (_gate)
            {
                _queue.Enqueue(action);
            }
            _wake.Set();
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrentThread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Exception error = null;
                Post(() =>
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
                });
                done.Wait();
                if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        /// <summary>
        /// Runs the callback on the main thread once the delay has passed (Handler.postDelayed).
        /// Timer work does not count as activity when the host waits for the app to go idle.
        /// </summary>
        public void PostDelayed(Action callback, TimeSpan delay)
        {
            lock (_gate)
            {
                _delayed.Add((_clock.ElapsedMilliseconds + (long)delay.TotalMilliseconds, callback));
            }
            _wake.Set();
        }

        /// <summary>
        /// Runs messages until none has arrived for the quiet period while busy() is false, or the
        /// cap has passed, or the app crashed. Returns false when it stopped at the cap.
        /// </summary>
        public bool PumpUntilIdle(TimeSpan quiet, TimeSpan cap, Func<bool> busy)
        {
            var start = _clock.ElapsedMilliseconds;
            var lastWork = start;
            while (Crash == null)
            {
                var now = _clock.ElapsedMilliseconds;
                Action message = null;
                Action timer = null;
                long nextDue = long.MaxValue;
                lock (_gate)
                {
                    if (_queue.Count > 0)
                    {
                        message = _queue.Dequeue();
                    }
                    else
                    {
                        for (int i = 0; i < _delayed.Count; i++)
                        {
                            if (_delayed[i].Due <= now)
                            {
                                timer = _delayed[i].Callback;
                                _delayed.RemoveAt(i);
                                break;
                            }
                            nextDue = Math.Min(nextDue, _delayed[i].Due);
                        }
                    }
                }

                if (message != null || timer != null)
                {
                    Run(message ?? timer);
                    if (message != null) lastWork = _clock.ElapsedMilliseconds;
                    continue;
                }

                if (busy()) lastWork = now;
                if (now - lastWork >= (long)quiet.TotalMilliseconds) return true;
                if (now - start >= (long)cap.TotalMilliseconds) return false;
                _wake.WaitOne((int)Math.Max(1, Math.Min(20, nextDue - now)));
            }
            return true;
        }

        /// <summary>
        /// Runs one piece of work on the main thread now, as input events do.
        /// </summary>
        public void Run(Action action)
        {
            if (Crash != null) return;
            try
            {
                action();
            }
            catch (Exception e)
            {
                Crash = ExceptionDispatchInfo.Capture(e);
            }
        }
    }
}
