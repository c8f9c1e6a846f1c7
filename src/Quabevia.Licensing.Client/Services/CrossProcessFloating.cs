/*
 * Joins a cross-process mutex queue named by a floating token. When this process acquires the
 * mutex, it raises StartRenewFloating with that token. Start must be called to enter the queue.
 * Dispose unsubscribes from the queue before disposing it.
 */
using System;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Platform;

namespace Quabevia.Licensing.Client.Services
{
    public class CrossProcessFloating : IDisposable
    {
        private string m_FloatingToken;
        private MutexWaitingQueue m_MutexWaitingQueue;
        public event Action<string> StartRenewFloating;

        public CrossProcessFloating(string floatingToken, ILogger logger)
        {
            m_FloatingToken = floatingToken;
            m_MutexWaitingQueue = new MutexWaitingQueue(m_FloatingToken, logger);
            m_MutexWaitingQueue.OnMutexAcquired += OnMutexAcquired;
        }

        public void Start()
        {
            m_MutexWaitingQueue.GetInQueue();
        }

        private void OnMutexAcquired()
        {
            StartRenewFloating?.Invoke(m_FloatingToken);
        }

        /// <summary>
        /// Static, so any caller can ask whether a lease token is already queued without building
        /// an instance.
        /// </summary>
        public static bool IsTracked(string leaseToken)
        {
            return MutexWaitingQueue.IsUsed(leaseToken);
        }

        public bool HasFile()
        {
            return m_MutexWaitingQueue.IsHoldingMutex;
        }

        public bool QuitQueueAndCheckIfLast()
        {
            return m_MutexWaitingQueue.QuitAndCheckIfLast();
        }

        public void Dispose()
        {
            if (m_MutexWaitingQueue != null)
            {
                // Unsubscribing first keeps the disposed queue from calling back into this object.
                m_MutexWaitingQueue.OnMutexAcquired -= OnMutexAcquired;
                m_MutexWaitingQueue.Dispose();
            }
        }
    }
}
