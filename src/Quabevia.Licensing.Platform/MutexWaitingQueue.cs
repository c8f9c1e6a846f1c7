using System;
using System.Threading;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Platform.FileSystem;

namespace Quabevia.Licensing.Platform
{
    /// <summary>
    /// A queue of processes (and instances) around one named mutex: each member holds a handle to
    /// the mutex and waits for it; the member that owns it is told by <see cref="OnMutexAcquired"/>
    /// and keeps it until it quits, and the next one in line takes over.
    /// </summary>
    public sealed class MutexWaitingQueue : IDisposable
    {
        static readonly TimeSpan k_PollInterval = TimeSpan.FromMilliseconds(250);

        readonly string m_Name;
        readonly string m_MutexName;
        readonly ILogger m_Logger;
        readonly ManualResetEventSlim m_Quit = new ManualResetEventSlim(false);
        Thread m_Thread;
        volatile bool m_IsHoldingMutex;
        bool m_Disposed;

        public MutexWaitingQueue(string name, ILogger logger)
        {
            m_Name = name;
            m_MutexName = QuabeviaPaths.GetMutexPath(name);
            m_Logger = logger;
        }

        public event Action OnMutexAcquired;

        public bool IsHoldingMutex => m_IsHoldingMutex;

        /// <summary>
        /// Joins the queue. The mutex is opened before this returns, so <see cref="IsUsed"/> sees
        /// the member at once; it is waited for on a thread of its own, since a mutex must be
        /// released by the thread that owns it.
        /// </summary>
        public void GetInQueue()
        {
            if (m_Thread != null)
            {
                return;
            }

            using var opened = new ManualResetEventSlim(false);
            m_Thread = new Thread(() => WaitForMutex(opened)) { IsBackground = true, Name = "MutexWaitingQueue " + m_Name };
            m_Thread.Start();
            opened.Wait();
        }

        void WaitForMutex(ManualResetEventSlim opened)
        {
            using var mutex = new Mutex(false, m_MutexName);
            opened.Set();
            while (!m_Quit.IsSet)
            {
                bool acquired;
                try
                {
                    acquired = mutex.WaitOne(k_PollInterval);
                }
                catch (AbandonedMutexException)
                {
                    // The previous owner ended without releasing it; ownership has passed here.
                    acquired = true;
                }

                if (!acquired)
                {
                    continue;
                }

                m_IsHoldingMutex = true;
                m_Logger?.LogInformation("Mutex {MutexName} acquired", m_Name);
                try
                {
                    OnMutexAcquired?.Invoke();
                }
                catch (Exception e)
                {
                    m_Logger?.LogError(e, "Handling the acquisition of mutex {MutexName} failed", m_Name);
                }

                m_Quit.Wait();
                m_IsHoldingMutex = false;
                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Whether any member, in any process, is in the queue of this name.
        /// </summary>
        public static bool IsUsed(string name)
        {
            if (!Mutex.TryOpenExisting(QuabeviaPaths.GetMutexPath(name), out var mutex))
            {
                return false;
            }

            mutex.Dispose();
            return true;
        }

        /// <summary>
        /// Leaves the queue (releasing the mutex if held); true when no member is left in it.
        /// </summary>
        public bool QuitAndCheckIfLast()
        {
            Quit();
            return !IsUsed(m_Name);
        }

        void Quit()
        {
            if (m_Disposed)
            {
                return;
            }

            m_Quit.Set();
            m_Thread?.Join();
        }

        public void Dispose()
        {
            Quit();
            if (!m_Disposed)
            {
                m_Disposed = true;
                m_Quit.Dispose();
            }
        }
    }
}
