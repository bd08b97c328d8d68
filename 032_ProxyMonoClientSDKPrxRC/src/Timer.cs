/*
 * One-shot or repeating timer built on Task.Delay and cancellation. After dueTime ms the callback
 * is queued on the thread pool, then again every period ms until Dispose cancels the token. A
 * period of 0 fires once.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Proxy.Mono.ClientSDK.PrxRC
{
	public delegate void TimerCallback(object state);

	/// <summary>
	/// Provides a minimally implemented Timer class.
	/// </summary>
    public sealed class Timer : CancellationTokenSource, IDisposable
    {
        public Timer(TimerCallback callback, object state, int dueTime, int period)
        {
            Task.Delay(dueTime, Token).ContinueWith(async (t, s) =>
            {
                var tuple = (Tuple<TimerCallback, object>)s;
                while (true)
                {
                    if (IsCancellationRequested) break;
                    // Each callback runs on its own pool task and is not awaited, so slow
                    // callbacks can overlap the next tick.
                    Task.Run(() => tuple.Item1(tuple.Item2));
                    if (period == 0) break;
                    await Task.Delay(period, Token);
                }
            }, Tuple.Create(callback, state),
               CancellationToken.None,
               TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.NotOnFaulted,
               TaskScheduler.Default);
        }

        public void Dispose()
        {
            Cancel();
        }
    }
}
