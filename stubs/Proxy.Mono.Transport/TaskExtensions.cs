// Stand-in part of the transport: the task helpers that the transports (005's disk reader) await
// with, a timeout and a cancellation token put on a task that takes neither.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Proxy.Mono.Transport.PrxNetClient
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Completes as the task does, or throws TimeoutException once the time has passed first.
        /// </summary>
        public static async Task TimeoutAfter(this Task task, TimeSpan timeout)
        {
            using (var cts = new CancellationTokenSource())
            {
                if (await Task.WhenAny(task, Task.Delay(timeout, cts.Token)).ConfigureAwait(false) != task)
                    throw new TimeoutException();
                cts.Cancel();
            }
            await task.ConfigureAwait(false);
        }

        /// <summary>
        /// Completes as the task does, or throws OperationCanceledException once the token is
        /// cancelled first.
        /// </summary>
        public static async Task Attach(this Task task, CancellationToken cancellationToken)
        {
            var cancelled = new TaskCompletionSource<bool>();
            using (cancellationToken.Register(() => cancelled.TrySetResult(true)))
            {
                if (await Task.WhenAny(task, cancelled.Task).ConfigureAwait(false) != task)
                    throw new OperationCanceledException(cancellationToken);
            }
            await task.ConfigureAwait(false);
        }
    }
}
