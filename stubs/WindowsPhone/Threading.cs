// Stand-in of Silverlight's one UI thread (System.Windows.Threading): a queue that the phone pumps on its UI thread
// until it is idle, timers that tick while it pumps, and the SynchronizationContext that brings work back to it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        // With nothing queued or running, the queue counts as idle after this quiet time.
        private const int SettleMilliseconds = 100;

        private readonly Queue<Action> queue = new Queue<Action>();
        private readonly List<DispatcherTimer> timers = new List<DispatcherTimer>();
        private int outstanding;

        internal Dispatcher() { Context = new DispatcherSynchronizationContext(this); }

        internal SynchronizationContext Context { get; }

        public void BeginInvoke(Action a)
        {
            lock (queue) { queue.Enqueue(a); Monitor.PulseAll(queue); }
        }

        internal void SetRunning(DispatcherTimer timer, bool running)
        {
            lock (timers) { timers.Remove(timer); if (running) { timers.Add(timer); } }
        }

        internal void OperationStarted() { Interlocked.Increment(ref outstanding); }

        internal void OperationCompleted()
        {
            lock (queue) { outstanding--; Monitor.PulseAll(queue); }
        }

        /// <summary>Runs work on another thread, as a device does; the pump waits for it.</summary>
        internal void RunInBackground(Action work)
        {
            OperationStarted();
            ThreadPool.QueueUserWorkItem(_ => { try { work(); } finally { OperationCompleted(); } });
        }

        /// <summary>Runs the queued work on this (the UI) thread until nothing is queued or running.</summary>
        internal void Pump()
        {
            Stopwatch quiet = Stopwatch.StartNew();
            while (true)
            {
                DispatcherTimer[] due;
                lock (timers) { due = timers.ToArray(); }
                foreach (DispatcherTimer timer in due) { timer.TickIfDue(); }

                Action next = null;
                lock (queue)
                {
                    if (queue.Count > 0) { next = queue.Dequeue(); }
                    else if (outstanding > 0) { quiet.Restart(); Monitor.Wait(queue, 10); }
                    else if (quiet.ElapsedMilliseconds >= SettleMilliseconds &&
                             (ThreadPool.PendingWorkItemCount == 0 || quiet.ElapsedMilliseconds >= 10 * SettleMilliseconds)) { return; }
                    else { Monitor.Wait(queue, 10); }
                }
                if (next != null) { Run(next); quiet.Restart(); }
            }
        }

        /// <summary>An exception raises Application.UnhandledException and, unhandled, ends the app.</summary>
        internal void Run(Action work)
        {
            SynchronizationContext.SetSynchronizationContext(Context);
            try { work(); }
            catch (Exception exception)
            {
                if (Application.Current == null || !Application.Current.RaiseUnhandledException(exception))
                {
                    ExceptionDispatchInfo.Capture(exception).Throw();
                }
            }
        }
    }

    internal class DispatcherSynchronizationContext : SynchronizationContext
    {
        private readonly Dispatcher dispatcher;
        internal DispatcherSynchronizationContext(Dispatcher dispatcher) { this.dispatcher = dispatcher; }
        public override void Post(SendOrPostCallback d, object state) { dispatcher.BeginInvoke(() => d(state)); }
        public override void OperationStarted() { dispatcher.OperationStarted(); }
        public override void OperationCompleted() { dispatcher.OperationCompleted(); }
        public override SynchronizationContext CreateCopy() { return this; }
    }

    public class DispatcherTimer
    {
        private readonly Dispatcher dispatcher = Deployment.Current.Dispatcher;
        private DateTime due;

        public TimeSpan Interval { get; set; }
        public event EventHandler Tick;

        public void Start() { due = DateTime.UtcNow + Interval; dispatcher.SetRunning(this, true); }
        public void Stop() { dispatcher.SetRunning(this, false); }

        internal void TickIfDue()
        {
            if (DateTime.UtcNow < due) { return; }
            due = DateTime.UtcNow + Interval;
            dispatcher.Run(() => Tick?.Invoke(this, EventArgs.Empty));
        }
    }
}
