/*
 * Queues API tasks and runs them one at a time on a single background thread, throttled so the
 * weights of tasks started within one second stay within MaxWeightedCallsPerSecond. HistoryQueue
 * timestamps each task on queueing to report waits and completion times. After a task implementing
 * IRecursiveBetfairAPITask runs, its NewTask is queued, or held while SuspendRefresh is true and
 * released when it turns false. QueueRecursiveCalls is posted to the SynchronizationContext
 * captured on the first Queue call, when there is one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using FenleVio;

namespace BetfairAPI.TaskBase
{
    public abstract partial class BetfairAPITask
    {
        /// <summary>
        /// Raised, on the thread that first queued a task, each time a recursive task is run.
        /// </summary>
        public static readonly VoidEvent QueueRecursiveCalls = new VoidEvent();

        DateTime queuedAt;

        public static class RecursiveTask
        {
            /// <summary>
            /// While true, the follow-up tasks of recursive tasks are held back instead of run.
            /// </summary>
            public static readonly BOOL SuspendRefresh = new BOOL(false);
        }

        /// <summary>
        /// The tasks waiting to run and the time the last completed one took.
        /// </summary>
        public static class HistoryQueue
        {
            static readonly List<BetfairAPITask> waiting = new List<BetfairAPITask>();
            static int thresholdMs = 1000;

            public static void SetLogProperties(int thresholdMs)
            {
                HistoryQueue.thresholdMs = thresholdMs;
            }

            /// <summary>
            /// The number of waiting tasks queued longer ago than the threshold.
            /// </summary>
            public static int OverdueCalls
            {
                get
                {
                    // The test is strictly greater, so with the default 1000 ms a task that has
                    // waited exactly 1000 ms is not yet overdue.
                    lock (waiting)
                        return waiting.Count(t => (DateTime.Now - t.queuedAt).TotalMilliseconds > thresholdMs);
                }
            }

            /// <summary>
            /// How long, in ms, the oldest waiting task has waited.
            /// </summary>
            public static int OldestWaitingTask
            {
                get
                {
                    lock (waiting)
                        return waiting.Count == 0 ? 0 : (int)(DateTime.Now - waiting.Min(t => t.queuedAt)).TotalMilliseconds;
                }
            }

            /// <summary>
            /// How long, in ms, the last completed task took from queueing to its answer.
            /// </summary>
            public static int LastCompletedTaskTime { get; private set; }

            internal static void Waiting(BetfairAPITask task)
            {
                // The timestamp is set before the task joins the list, so a reader holding the
                // lock never measures a wait from DateTime.MinValue.
                task.queuedAt = DateTime.Now;
                lock (waiting)
                    waiting.Add(task);
            }

            internal static void Completed(BetfairAPITask task)
            {
                lock (waiting)
                    waiting.Remove(task);
                LastCompletedTaskTime = (int)(DateTime.Now - task.queuedAt).TotalMilliseconds;
            }
        }

        /// <summary>
        /// Runs queued tasks one at a time on its own thread, keeping the weighted calls of any
        /// second within MaxWeightedCallsPerSecond, and queues the follow-up of each recursive task.
        /// </summary>
        public static class API_Thread_Manager
        {
            public static int MaxWeightedCallsPerSecond = 20;

            static readonly Queue<BetfairAPITask> queue = new Queue<BetfairAPITask>();
            static readonly List<BetfairAPITask> held = new List<BetfairAPITask>();
            static readonly List<KeyValuePair<DateTime, int>> calls = new List<KeyValuePair<DateTime, int>>();
            static SynchronizationContext context;
            static Thread worker;

            static API_Thread_Manager()
            {
                // Setting SuspendRefresh back to false moves every held follow-up into the queue
                // in the order it was held; Queue takes the same lock again, which Monitor allows
                // on one thread.
                RecursiveTask.SuspendRefresh.OnChanged.EventHandlers += () =>
                {
                    if (RecursiveTask.SuspendRefresh.Value)
                        return;
                    lock (queue)
                    {
                        held.ForEach(Queue);
                        held.Clear();
                    }
                };
            }

            public static int LastSecondWeightedCalls
            {
                get
                {
                    lock (calls)
                    {
                        // Entries one second old or older are removed on each read, so the sum
                        // covers only calls started in the last second.
                        calls.RemoveAll(c => (DateTime.Now - c.Key).TotalSeconds >= 1);
                        return calls.Sum(c => c.Value);
                    }
                }
            }

            public static void Queue(BetfairAPITask task)
            {
                lock (queue)
                {
                    // Captured once, from the first thread that queues a task, and used for every
                    // later event; it stays null if that thread has no context.
                    if (context == null)
                        context = SynchronizationContext.Current;
                    HistoryQueue.Waiting(task);
                    queue.Enqueue(task);
                    // The worker is created on the first Queue call and never restarted;
                    // IsBackground lets the process exit while it waits.
                    if (worker == null)
                    {
                        worker = new Thread(Run) { IsBackground = true, Name = "API_Thread_Manager" };
                        worker.Start();
                    }
                    Monitor.Pulse(queue);
                }
            }

            static void Run()
            {
                while (true)
                {
                    BetfairAPITask task;
                    lock (queue)
                    {
                        while (queue.Count == 0)
                            Monitor.Wait(queue);
                        task = queue.Dequeue();
                    }
                    // Waits in 20 ms steps until the task's weight fits the budget, for example a
                    // weight-2 task with a limit of 20 and 19 already used. The second test lets a
                    // task through once the window is empty, so one heavier than the limit still
                    // runs.
                    while (LastSecondWeightedCalls + task.Weight > MaxWeightedCallsPerSecond && LastSecondWeightedCalls > 0)
                        Thread.Sleep(20);
                    // The weight is recorded before Execute, so a slow call counts against the
                    // second in which it began.
                    lock (calls)
                        calls.Add(new KeyValuePair<DateTime, int>(DateTime.Now, task.Weight));
                    try
                    {
                        // Execute's result is ignored; an exception is logged as EXCEPTION with
                        // its message so that one failing task does not end the worker loop.
                        task.Execute();
                    }
                    catch (Exception ex)
                    {
                        task.LogResponseHeaderError("EXCEPTION", ex.Message);
                    }
                    HistoryQueue.Completed(task);
                    var recursive = task as IRecursiveBetfairAPITask;
                    if (recursive == null)
                        continue;
                    Raise(QueueRecursiveCalls);
                    var next = recursive.NewTask;
                    if (next == null)
                        continue;
                    lock (queue)
                    {
                        // Read under the lock that the release handler also takes, so a follow-up
                        // cannot land in held after the list has been emptied.
                        if (RecursiveTask.SuspendRefresh.Value)
                            held.Add(next);
                        else
                            Queue(next);
                    }
                }
            }

            static void Raise(VoidEvent e)
            {
                // Without a captured context the event runs on the worker thread.
                if (context == null)
                    e.TriggerEvent();
                else
                    context.Post(_ => e.TriggerEvent(), null);
            }
        }
    }
}
