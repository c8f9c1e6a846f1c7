using System;
using System.Threading;
using Microsoft.Extensions.Logging;
using static Quabevia.Licensing.Platform.FileSystem.QuabeviaPaths;

namespace Quabevia.Licensing.Client
{
    /// <summary>
    /// A helper class to acquire and give up a global Mutex
    /// </summary>
    /// <remarks>
    /// When the Quabevia.Licensing.Client starts up, it creates a global mutex that gets relinquished when it shuts down.
    /// In order to manage nested mutex objects, this class creates a thread to create and maintain the mutex in therein,
    /// then gives it up when the object is disposed. This hack is necessary because on Unix, Mutexes must be created and
    /// relinquished in the same thread.
    /// </remarks>
    class GlobalMutex : IDisposable
    {
        internal const string GlobalQuabeviaLicensingClientMutexPrefix = "Quabevia.Licensing.Client.Pipe.";
        private readonly ILogger m_Logger;
        Thread m_AcquireMutexThread;
        readonly ManualResetEvent m_ThreadStarted = new(false);
        readonly ManualResetEvent m_ResumeThread = new(false);
        bool m_MutexAcquired;
        private readonly string m_PipeName;
        public bool MutexAcquired => m_MutexAcquired;

        public GlobalMutex(ILogger logger, string pipeName)
        {
            m_Logger = logger;
            m_PipeName = pipeName;
            // The mutex is created and released on this dedicated thread, since on Unix both must
            // happen on the same thread.
            m_AcquireMutexThread = new(AcquireMutex);
            m_AcquireMutexThread.Start();
            // Blocks until the worker thread has tried to create the mutex, so MutexAcquired is
            // set once the constructor returns.
            m_ThreadStarted.WaitOne();
        }

        void AcquireMutex()
        {
            var mutexName = $"{GetMutexPath($"{GlobalQuabeviaLicensingClientMutexPrefix}{m_PipeName}")}";
            // initiallyOwned is true, so m_MutexAcquired is true only when this call created the
            // named mutex and now owns it.
            using var globalConflictMutex = new Mutex(true, mutexName, out m_MutexAcquired);
            m_Logger.LogInformation($"GlobalMutex {m_PipeName} created (on thread: {Thread.CurrentThread.ManagedThreadId})");
            // Signalled before the early return, so the constructor never waits forever when
            // another instance holds the mutex.
            m_ThreadStarted.Set();
            if (!m_MutexAcquired)
            {
                return;
            }
            // Keeps the owning thread alive, holding the mutex, until Dispose signals it.
            m_ResumeThread.WaitOne();
            try
            {
                m_Logger.LogInformation("Releasing mutex {PipeName} (thread: {ManagedThreadId})", m_PipeName, Thread.CurrentThread.ManagedThreadId);
                globalConflictMutex?.ReleaseMutex();
            }
            catch (ApplicationException)
            {
                m_Logger.LogError("Unable to release mutex {PipeName} (thread: {ManagedThreadId})", m_PipeName, Thread.CurrentThread.ManagedThreadId);
                throw;
            }
        }

        public void Dispose()
        {
            m_ThreadStarted.Dispose();
            // Wakes the worker so it releases the mutex; Join then waits until the release has
            // happened on that same thread, and only then is the event it waits on disposed.
            m_ResumeThread.Set();
            m_AcquireMutexThread.Join();
            m_ResumeThread.Dispose();
        }
    }
}
