/*
 * Runs a pool of worker threads that take JSDCommand objects off a ManagedIOCP queue and send
 * them, and keeps counts of commands queued and dispatched and of the largest backlog seen. The
 * constructor starts each worker and waits until it has registered with the queue.
 * DispatchJSDCommand enqueues from any caller. Destroy clears the run flag, joins the workers and
 * only then closes the queue. Every field is static, so all instances share one pool and one set
 * of counters.
 */
using System;
using System.Threading;
using Sonic.Net;

namespace JSD60Lib
{
    internal class JSDIOCP
    {
        private const int MaxThreads = 1;
        private static Thread[] _threads = new Thread[MaxThreads];
        private static ManagedIOCP _ioCP;
        /// <summary>
        /// Each worker sets this after registering, so the constructor does not start the next
        /// thread, or return, before the worker can take items.
        /// </summary>
        private static AutoResetEvent _ev = new AutoResetEvent(false);
        private static bool _run = true;
        private static long _ioBacklog;
        private static long _ioBacklogMax;
        private static long _commandsQueued;
        private static long _commandsDispatched;


        public JSDIOCP()
        {
            _ioCP = new ManagedIOCP(MaxThreads);
            for (int i = 0; i < MaxThreads; ++i)
            {
                _threads[i] = new Thread(ThreadRun);
                _threads[i].Name = "IOCP Pool";
                _threads[i].Start();
                _ev.WaitOne();
            }
        }

        /// <summary>
        /// Workers see _run only after their current Wait returns, so each Join can take up to the
        /// one-second wait. The queue is closed only after every worker has left its loop and
        /// unregistered.
        /// </summary>
        public void Destroy()
        {
            _run = false;
            for (int i = 0; i < MaxThreads; ++i)
            {
                _threads[i].Join();
                _threads[i] = null;
            }

            _ioCP.Close();
            _ioCP = null;
        }

        public void DispatchJSDCommand(JSDCommand cmd)
        {
            // After Destroy has nulled _ioCP, a command is dropped and not counted.
            if (_ioCP != null)
            {
                _ioCP.Dispatch(cmd);
                // The backlog is sampled right after the enqueue, and the maximum keeps the peak
                // across calls.
                _ioBacklog = _ioCP.QueuedObjectCount;
                _ioBacklogMax = Math.Max(_ioBacklog, _ioBacklogMax);
                ++_commandsQueued;
            }
        }

        public long QueuedObjectCount
        {
            get { return _ioCP == null ? 0 : _ioCP.QueuedObjectCount; }
        }

        public long ActiveThreads
        {
            get { return (_ioCP == null) ? 0 : _ioCP.ActiveThreads; }
        }

        public long IOBacklog
        {
            get { return _ioCP == null ? 0 : _ioCP.QueuedObjectCount; }
        }

        public long IOBacklogMax
        {
            get { return _ioBacklogMax; }
        }

        public long CommandsQueued
        {
            get { return _commandsQueued; }
        }
        public long CommandsDispatched
        {
            get { return _commandsDispatched; }
        }


        //
        // End of public methods. PLEASE ADD NON-PUBLIC METHODS BELOW THIS COMMENT!!!
        //

        private static void ThreadRun()
        {
            IOCPHandle iocpHandle = _ioCP.Register();
            _ev.Set();

            bool timeOut = false;
            object queueObj = null;
            JSDCommand cmd = null;

            while (_run)
            {
                try
                {
                    // The 1000 ms limit makes the loop check _run at least once a second even when
                    // no commands arrive.
                    queueObj = iocpHandle.Wait(1000, out timeOut);
                    // The exact type comparison means a subclass of JSDCommand is not sent.
                    if ((queueObj != null) && (queueObj.GetType() == typeof(JSDCommand)))
                    {
                        cmd = queueObj as JSDCommand;
                        ++_commandsDispatched;
                        cmd.SendCommand();
                    }
                }
                catch (Exception ex)
                {
                    // The log call is posted to the data source's sync context, so it runs on that
                    // context while this worker goes on looping.
                    JSD60Lib.Model.JSDDataSource.Instance.SyncContext.Post(msg => JSD60Lib.Model.JSDDataSource.Instance.LogException(ex), null);
                }
            }

            _ioCP.UnRegister();
        }
    }
}
