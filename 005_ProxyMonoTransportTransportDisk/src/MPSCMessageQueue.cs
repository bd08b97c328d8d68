using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using static Proxy.Mono.Transport.PrxNetClient.TaskExtensions;

namespace Proxy.Mono.Transport.TransportDisk;

/// <summary>
/// <para>The class implements Multi-Producers and Single-Comsumer buffer queue.</para>
/// </summary>
/// <typeparam name="T"></typeparam>
internal class MPSCMessageQueue<T>
{
    private readonly object ThisLock = new();
    /// <summary>
    /// Two signals are kept in step so that sync and async waiters see the same state; every change
    /// to Messages sets or resets both under ThisLock.
    /// </summary>
    private readonly ManualResetEvent SignalEvent = new(false);
    private readonly AsyncManualResetEvent SignalEventAsync = new(false);
    private readonly Queue<T> Messages = [];

    /// <summary>
    /// Indicate whether the queue is empty or not.
    /// </summary>
    public bool Empty
    {
        get
        {
            lock (ThisLock)
            {
                return Messages.Count == 0;
            }
        }
    }

    /// <summary>
    /// Wait for message available in this queue for given milliseconds.
    /// </summary>
    /// <param name="msTimeout">Polling time in millisecconds.</param>
    /// <returns>Return true if a message arrived, otherwise return false when it is timed out.</returns>
    public bool WaitOne(int msTimeout)
    {
        // The event can be signalled while the queue is already drained by another caller, so the
        // count is checked again under the lock.
        if (SignalEvent.WaitOne(msTimeout))
        {
            lock (ThisLock)
            {
                return Messages.Count != 0;
            }
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Wait for new message asynchronously during given timeout. The task will be completed when a message arrived or Timeout occurs.
    /// </summary>
    /// <param name="msTimeout"></param>
    /// <param name="cancellationToken"></param>
    /// <returns>True if a message arriaved or false when it is timed out.</returns>
    public async Task<bool> WaitOneAsync(int msTimeout, CancellationToken cancellationToken = default(CancellationToken))
    {
        try
        {
            // Only a timeout is turned into false; cancellation propagates to the caller as an
            // exception.
            await SignalEventAsync.WaitAsync().TimeoutAfter(TimeSpan.FromMilliseconds(msTimeout)).Attach(cancellationToken);
            lock (ThisLock)
            {
                return Messages.Count != 0;
            }
        }
        catch (TimeoutException)
        {
            /* don't throw exception except cancellation */
        }
        return false;
    }

    /// <summary>
    /// Wait for new message for given milliseconds and return the arrived message.
    /// </summary>
    /// <param name="msTimeout">Polling time in milliseconds.</param>
    /// <returns>If time is out, the retuned message is <code>null</code>.</returns>
    public T? Dequeue(int msTimeout)
    {
        T? message = default(T);
        // On timeout the default value is returned, which cannot be told apart from a queued
        // default item.
        if (SignalEvent.WaitOne(msTimeout))
        {
            lock (ThisLock)
            {
                if (Messages.Count != 0)
                {
                    message = Messages.Dequeue();
                }
                // The signal stays set while items remain, so the next wait returns at once; it is
                // reset only when the queue is empty.
                if (Messages.Count != 0)
                {
                    SignalEvent.Set();
                    SignalEventAsync.Set();
                }
                else
                {
                    SignalEvent.Reset();
                    SignalEventAsync.Reset();
                }
            }
        }
        return message;
    }

    /// <summary>
    /// Asynchronous counterpart of Dequeue; a timeout gives the default value, cancellation throws.
    /// </summary>
    public async Task<T?> DequeueAsync(int msTimeout, CancellationToken cancellationToken = default(CancellationToken))
    {
        T? ret = default(T);
        try
        {
            await SignalEventAsync.WaitAsync().TimeoutAfter(TimeSpan.FromMilliseconds(msTimeout)).Attach(cancellationToken);
            lock (ThisLock)
            {
                if (Messages.Count != 0)
                {
                    // The count is checked because the signal may have been set when the last item
                    // was already taken.
                    ret = Messages.Dequeue();
                }
                if (Messages.Count != 0)
                {
                    SignalEvent.Set();
                    SignalEventAsync.Set();
                }
                else
                {
                    SignalEvent.Reset();
                    SignalEventAsync.Reset();
                }
            }
        }
        catch (TimeoutException)
        {
            /* don't throw exception except cancellation */
        }
        return (ret);
    }

    /// <summary>
    /// Push back a message to the end of queue.
    /// </summary>
    /// <param name="item">Message to be queued.</param>
    public void Enqueue(T item)
    {
        lock (ThisLock)
        {
            // Items are added and signalled inside the lock so a consumer cannot reset the event
            // between the add and the set.
            Messages.Enqueue(item);
            SignalEvent.Set();
            SignalEventAsync.Set();
        }
    }
}
