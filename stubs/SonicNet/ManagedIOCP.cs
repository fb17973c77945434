// Stand-in for the third-party Sonic.Net assembly: a small managed completion port with only the
// members JSDIOCP calls. Objects dispatched are handed, in order, to the threads waiting in
// IOCPHandle.Wait; at most concurrentThreads of them are counted as active at once.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Sonic.Net
{
    public class ManagedIOCP
    {
        private readonly Queue<object> _queue = new Queue<object>();
        private readonly object _lock = new object();
        private readonly int _concurrentThreads;
        private int _activeThreads;
        private bool _closed;

        public ManagedIOCP(int concurrentThreads)
        {
            _concurrentThreads = Math.Max(1, concurrentThreads);
        }

        /// <summary>Number of objects dispatched and not yet taken by a waiting thread.</summary>
        public long QueuedObjectCount
        {
            get { lock (_lock) { return _queue.Count; } }
        }

        /// <summary>Number of registered threads that are processing an object taken from the port.</summary>
        public long ActiveThreads
        {
            get { lock (_lock) { return _activeThreads; } }
        }

        public void Dispatch(object obj)
        {
            lock (_lock)
            {
                if (_closed)
                    throw new InvalidOperationException("The port is closed.");
                _queue.Enqueue(obj);
                Monitor.Pulse(_lock);
            }
        }

        /// <summary>Registers the calling thread; it then takes objects through the handle's Wait.</summary>
        public IOCPHandle Register()
        {
            return new IOCPHandle(this);
        }

        /// <summary>Unregisters the calling thread; an object it was processing no longer counts.</summary>
        public void UnRegister()
        {
            IOCPHandle.Current?.EndActive();
        }

        public void Close()
        {
            lock (_lock)
            {
                _closed = true;
                _queue.Clear();
                Monitor.PulseAll(_lock);
            }
        }

        internal object Wait(IOCPHandle handle, int milliseconds, out bool timedOut)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            lock (_lock)
            {
                if (handle.Active)
                {
                    handle.Active = false;
                    --_activeThreads;
                }
                while (!_closed && (_queue.Count == 0 || _activeThreads >= _concurrentThreads))
                {
                    int left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
                    if (left <= 0)
                    {
                        timedOut = true;
                        return null;
                    }
                    Monitor.Wait(_lock, left);
                }
                timedOut = false;
                if (_closed)
                    return null;
                handle.Active = true;
                ++_activeThreads;
                return _queue.Dequeue();
            }
        }

        internal void EndActive(IOCPHandle handle)
        {
            lock (_lock)
            {
                if (handle.Active)
                {
                    handle.Active = false;
                    --_activeThreads;
                    Monitor.Pulse(_lock);
                }
            }
        }
    }

    public class IOCPHandle
    {
        [ThreadStatic]
        internal static IOCPHandle Current;

        private readonly ManagedIOCP _port;
        internal bool Active;

        internal IOCPHandle(ManagedIOCP port)
        {
            _port = port;
            Current = this;
        }

        /// <summary>
        /// Waits up to milliseconds for the next object dispatched to the port. Returns null with
        /// timedOut set when the wait runs out.
        /// </summary>
        public object Wait(int milliseconds, out bool timedOut)
        {
            return _port.Wait(this, milliseconds, out timedOut);
        }

        internal void EndActive()
        {
            _port.EndActive(this);
        }
    }
}
