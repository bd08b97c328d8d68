using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Proxy.Log;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace WebApp.Infrastructure
{
    public abstract class ProxyAspNetCoreServiceBase
    {
        /// <summary>
        /// Startup function for the service, runs as a Microsoft Task
        /// </summary>
        /// <param name="args">Startup arguments from Main()</param>
        /// <param name="cancellationToken">
        ///   Used to signal when Startup should complete
        ///   The Startup task will not complete until the application has completely initialized and is running
        /// </param>
        public abstract Task Startup(string[] args, CancellationToken cancellationToken);

        /// <summary>
        /// Invoked once for every 'timeout' amount of time, work should be done here
        /// </summary>
        public abstract void PerformPeriodicTasks(CancellationToken cancellationToken);

        /// <summary>
        /// Determine the delay between runs of the periodic tasks
        /// </summary>
        /// <returns>Timeout in milliseconds</returns>
        public virtual int GetPeriodicTaskTimeout()
        {
            // Default interval of 60000 ms, one minute.
            return 60 * 1000;
        }
    }

    public class WindowsServiceMainThread : BackgroundService
    {
        private readonly Microsoft.Extensions.Logging.ILogger<WindowsServiceMainThread> _logger;

        private readonly ProxyAspNetCoreServiceBase _aspnetapplication;
        private readonly ApplicationState _state;

        public WindowsServiceMainThread(
            Microsoft.Extensions.Logging.ILogger<WindowsServiceMainThread> logger, 
            ProxyAspNetCoreServiceBase aspnetapplication, 
            ApplicationState state)
        {
            _logger = logger;
            _aspnetapplication = aspnetapplication;
            _state = state;
        }

        protected async override Task ExecuteAsync(CancellationToken stoppingToken)
        {          
            // The task is not awaited here, so startup runs on while this method continues.
            var aspnet = _aspnetapplication.Startup(_state.programargs, stoppingToken);

            LogManager.PrxLog.WriteInfo($"WindowsServiceMainThread::ExecuteAsync has completed Startup");

            // "aspnet" task will wait for the application to signal it is running (or fails to start)
            if (aspnet.Status == TaskStatus.Faulted)
            {
                try
                {
                    // Wait rethrows the fault wrapped in an AggregateException, caught below, and
                    // the process exits with code 1.
                    aspnet.Wait();
                }
                catch (Exception ex)
                {
                    LogManager.PrxLog.WriteError($"WindowsServiceMainThread::ExecuteAsync caught exception from _aspnetapplication.Startup");
                    LogManager.PrxLog.WriteException(ex);

                    Environment.Exit(1);
                }

                LogManager.PrxLog.WriteError($"WindowsServiceMainThread::ExecuteAsync _aspnetapplication.Startup faulted but didn't throw exception (?), exiting");

                Environment.Exit(1);
            }

            // If initialization (ASP.NET) hasn't completed, wait here in the Service Worker.  The web server may still fail asynchronously
            while (!AppConfiguration.IsFullyInitialized())
            {
                if (aspnet.IsFaulted)
                {
                    LogManager.PrxLog.WriteError($"WindowsServiceMainThread::ExecuteAsync _aspnetapplication.Startup faulted, exiting");
                    LogManager.PrxLog.WriteException(aspnet.Exception);

                    Environment.Exit(1);
                }
                // Cancellation before initialization ends the process with code 1 instead of
                // returning.
                if (stoppingToken.IsCancellationRequested)
                {
                    LogManager.PrxLog.WriteInfo($"WindowsServiceMainThread::ExecuteAsync exiting due to cancellation request");

                    Environment.Exit(1);
                }

                LogManager.PrxLog.WriteInfo($"WindowsServiceMainThread::ExecuteAsync waiting for AppConfiguration.IsFullyInitialized == true");

                // Polls every 15 seconds; cancellation during the delay throws
                // TaskCanceledException out of this method.
                await Task.Delay(15 * 1000, stoppingToken);
            }

            LogManager.PrxLog.WriteInfo($"WindowsServiceMainThread::ExecuteAsync writing ComponentProcessId, future messages from Service Worker");

            // Write Main process ID, Service Worker will write the Service Worker process ID in it's init code
            if (!_state.localhostMode && _state.componentType >= 0)
            {
                AppConfiguration.theDatabase.UpdateComponentProcessID(_state.componentType, Environment.ProcessId);
            }

            LogManager.PrxLog.WriteInfo($"Service Worker::ExecuteAsync started");

            // The callback only logs; stopping is driven by the loop's token checks.
            stoppingToken.Register(() =>
            {
                LogManager.PrxLog.WriteInfo($"Service Worker::ExecuteAsync asked to stop");
            });

            try
            {
                try
                {
                    while (!stoppingToken.IsCancellationRequested)
                    {
                        LogManager.PrxLog.WriteInfo("Service Worker::ExecuteAsync running at: {0}", DateTimeOffset.Now);

                        // As periodic tasks can take a long time to run, that time will get added to "Delay" timeout (not starting again on interval)
                        try
                        {
                            _aspnetapplication.PerformPeriodicTasks(stoppingToken);
                        }
                        catch (Exception periodicEx)
                        {
                            LogManager.PrxLog.WriteError($"WindowsServiceMainThread::ExecuteAsync caught exception from PerformPeriodicTasks");
                            LogManager.PrxLog.WriteException(periodicEx);
                        }

                        // The delay follows the tasks' own run time, so one cycle lasts task time
                        // plus the timeout.
                        await Task.Delay(_aspnetapplication.GetPeriodicTaskTimeout(), stoppingToken);
                    }
                }
                catch (TaskCanceledException)
                {
                    // Cancellation during the delay ends the loop normally, without exiting the
                    // process.
                    LogManager.PrxLog.WriteInfo($"Service Worker::ExecuteAsync saw TaskCanceledException, expect to exit");
                }
                catch (Exception ex)
                {
                    LogManager.PrxLog.WriteError($"WindowsServiceMainThread::ExecuteAsync caught exception");
                    LogManager.PrxLog.WriteException(ex);
                }
                finally
                {
                    LogManager.PrxLog.WriteInfo($"Service Worker::ExecuteAsync exiting, service stopped");
                }
            }
            catch (Exception outerEx)
            {
                LogManager.PrxLog.WriteError($"WindowsServiceMainThread::ExecuteAsync outer block caught exception");
                LogManager.PrxLog.WriteException(outerEx);

                Environment.Exit(1);
            }

            // We don't want the thread to complete if we are unexpectedly killed & restarted
            aspnet.Wait();
        }
    }   // End of class WindowsServiceMainThread

    public struct LogConfig
    {
        public global::Proxy.Interface.Log.IPrxLog logger;
        public global::Proxy.Interface.Log.LogLevel level;
        public ulong flags;

        public static class LogFlags
        {
            public const ulong EnableProxyDefaultLogging = 1;
        }
    }
}
