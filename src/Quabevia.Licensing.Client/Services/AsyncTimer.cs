using System;
using System.Threading;
using System.Threading.Tasks;

namespace Quabevia.Licensing.Client.Services
{

    /// <summary>
    /// Repeats an async handler; each run returns the delay before the next run, and returning
    /// Never ends the loop.
    /// </summary>
    public sealed class AsyncTimer : IDisposable
    {
        public enum TimerState
        {
            Created,
            Started,
            Stopping,
            Stopped,
            Disposed
        }

        public static readonly TimeSpan Never = Timeout.InfiniteTimeSpan;

        readonly Func<CancellationToken, Task<TimeSpan>> m_Handler;
        CancellationTokenSource m_CancellationTokenSource;
        readonly object m_TimerStateLock = new object();
        volatile TimerState m_State;

        public AsyncTimer(Func<CancellationToken, Task<TimeSpan>> handler)
        {
            m_State = TimerState.Created;
            m_Handler = handler;
        }

        public TimerState State => m_State;

        public void Start(TimeSpan? firstRunDelay = null)
        {
            CancellationToken cancelToken;
            lock (m_TimerStateLock)
            {
                if (m_State == TimerState.Disposed)
                {
                    throw new ObjectDisposedException(nameof(AsyncTimer));
                }

                if (m_State == TimerState.Started)
                {
                    throw new InvalidOperationException("Timer is already started");
                }

                m_State = TimerState.Started;

                // Cancels a loop left over from an earlier Start, so at most one handler loop stays
                // live. The new source is set under the lock, so a Stop that follows cancels it.
                m_CancellationTokenSource?.Cancel();
                m_CancellationTokenSource = new CancellationTokenSource();
                cancelToken = m_CancellationTokenSource.Token;
            }

            // Fire and forget
            // We need to defer running the async op since it can run synchronously until reaching the first await
            // We need this for the Restart method below to stay synchronous
            Task.Run(async () =>
            {
                try
                {
                    if (firstRunDelay != null)
                    {
                        // Cancelling during the delay faults the unobserved task with
                        // TaskCanceledException; the loop then just ends.
                        await Task.Delay(firstRunDelay.Value, cancelToken);
                    }

                    while (!cancelToken.IsCancellationRequested)
                    {
                        var delay = await m_Handler(cancelToken);
                        if (delay == Never)
                        {
                            return;
                        }

                        await Task.Delay(delay, cancelToken);
                    }
                }
                finally
                {
                    // A loop that ends by itself, on Never or a throwing handler, leaves the timer
                    // Stopped so it can be started again. Under the lock, a loop already cancelled
                    // by Stop, Restart or a newer Start leaves the state to them.
                    lock (m_TimerStateLock)
                    {
                        if (!cancelToken.IsCancellationRequested)
                        {
                            m_State = TimerState.Stopped;
                        }
                    }
                }
            });
        }

        public void Stop()
        {
            lock (m_TimerStateLock)
            {
                if (m_State == TimerState.Disposed)
                {
                    return;
                }

                if (m_State != TimerState.Started)
                {
                    return;
                }

                m_State = TimerState.Stopping;
                m_CancellationTokenSource?.Cancel();
                m_State = TimerState.Stopped;
            }
        }

        public void Restart(TimeSpan? firstRunDelay = null)
        {
            lock (m_TimerStateLock)
            {
                if (m_State == TimerState.Disposed)
                {
                    throw new ObjectDisposedException(nameof(AsyncTimer));
                }

                // Cancels inline instead of calling Stop, which would take the lock again. Start
                // then takes the lock again to start a new loop.
                if (m_State == TimerState.Started)
                {
                    // Stop the timer handler without locking, since the timer is already locked
                    m_State = TimerState.Stopping;
                    m_CancellationTokenSource.Cancel();
                    m_State = TimerState.Stopped;
                }
            }

            Start(firstRunDelay);
        }

        public void Dispose()
        {
            lock (m_TimerStateLock)
            {
                if (m_State == TimerState.Disposed)
                {
                    return;
                }
            }

            // Stop cancels the loop while the state is still Started; if the state were already
            // Disposed, Stop would do nothing.
            Stop();

            lock (m_TimerStateLock)
            {
                m_State = TimerState.Disposed;
            }
        }
    }

}
