using System;
using System.Threading;

namespace Proxy.Mono.Utility.PrxCom
{
    /// <summary>
    /// A re-entrant lock: the thread that holds it may take it again.
    /// </summary>
    public class PrxCriticalSection
    {
        private readonly object sync = new object();

        public void Enter()
        {
            Monitor.Enter(sync);
        }

        public void Leave()
        {
            Monitor.Exit(sync);
        }

        public void Lock(Action action)
        {
            Enter();
            try
            {
                action();
            }
            finally
            {
                Leave();
            }
        }
    }

    /// <summary>
    /// Holds a PrxCriticalSection from construction (unless lockNow is false) until Unlock or
    /// Dispose, whichever comes first; releasing twice is harmless.
    /// </summary>
    public sealed class SimpleLock : IDisposable
    {
        private readonly PrxCriticalSection cs;
        private bool held;

        public SimpleLock(ref PrxCriticalSection cs, bool lockNow = true)
        {
            this.cs = cs;
            if (lockNow)
                Lock();
        }

        public void Lock()
        {
            if (!held)
            {
                cs.Enter();
                held = true;
            }
        }

        public void Unlock()
        {
            if (held)
            {
                held = false;
                cs.Leave();
            }
        }

        public void Dispose()
        {
            Unlock();
        }
    }
}
