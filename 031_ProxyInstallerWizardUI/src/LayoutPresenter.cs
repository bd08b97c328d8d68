/*
 * Runs a bundle engine layout on a background task and turns the engine's callbacks into one
 * awaitable result. Load attaches the handlers, starts detection and blocks on a manual-reset
 * event. The detect handler picks the layout folder, copies a utility executable into it and plans
 * a per-machine layout; the plan handler then starts apply, and apply-complete or an earlier
 * failure sets the event. Handlers report failures through the shared layoutError field, which
 * Load rethrows after detaching them. The three cache handlers share one per-id failure count to
 * request up to two retries, and Cancel coordinates with Load through the object lock, cancelFlag
 * and isRunning.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;

using Proxy.Log;
using WixToolset.BootstrapperApplicationApi;
using ErrorEventArgs = WixToolset.BootstrapperApplicationApi.ErrorEventArgs;

namespace ProxyInstallerWizardUI
{
    class LayoutPresenter : WizardPagePresenter
    {
        // Assumes progress view
        IGWSystemInstallationModel    model;
        IProgressView                 view;
        INotificationView             notificationView;

        /// <summary>
        /// Manual-reset, so once set it stays signaled and releases every waiter in Load and
        /// Cancel; Load must Reset it before each run.
        /// </summary>
        EventWaitHandle               layoutCompleteEvent;
        /// <summary>
        /// Set by Cancel under the object lock. It stops Load from starting detection, makes the
        /// error handler record a cancellation, and is cleared when Load's task exits.
        /// </summary>
        bool                          cancelFlag;
        /// <summary>
        /// True from the moment Load starts detection until its task exits; Cancel waits for
        /// completion only while this is set.
        /// </summary>
        bool                          isRunning;
        /// <summary>
        /// True between apply-begin and apply-complete; while set, the error handler leaves
        /// signaling to apply-complete so Load does not resume before apply ends.
        /// </summary>
        bool                          applyRunning;
        /// <summary>
        /// Failure recorded by the handlers. Load clears it on entry and rethrows it after
        /// detaching, so a non-null value faults the returned task.
        /// </summary>
        Exception                     layoutError;
        /// <summary>
        /// Keyed by package or container id and incremented on each failure. Retry is only
        /// requested when the stored count is 1 or 2.
        /// </summary>
        Dictionary<string, int>       downloadRetries;

        /// <summary>
        /// Only prepares state; no engine call happens until Load. The view may be null, in which
        /// case its progress text is left unset.
        /// </summary>
        public LayoutPresenter(IProgressView View, INotificationView NotificationView, IGWSystemInstallationModel Model)
        {
            // Establishes name/description for this page
            isRunning = false;
            cancelFlag = false;

            PageName = "Bundle's Content Layout";
            PageDescription = "Creating local layout for the bundled content";
            model = Model;
            view = View;
            if (view != null)
            {
                view.MajorTask = "Welcome to ~ProductName~ Server installation. Creating local layout for the bundled content...";
                view.ProgressIsIndeterminate = true;
            }
            notificationView = NotificationView;

            layoutCompleteEvent = new EventWaitHandle(false, EventResetMode.ManualReset);

            downloadRetries = new Dictionary<string, int>();

            LogManager.PrxLog.WriteInfo("LayoutPresenter");
        }

        /// <summary>
        /// The returned task covers the whole detect, plan and apply chain and completes when the
        /// completion event is set. It faults with FailInstallException if attaching handlers,
        /// starting detection or waiting throws, and otherwise with whatever layoutError holds at
        /// the end.
        /// </summary>
        public override Task Load()
        {
            LogManager.PrxLog.WriteInfo("Start Layout");

            // Cleared before the task starts so a failure left from an earlier run cannot fault
            // this one.
            layoutError = null;

            return Task.Run(() =>
            {
                LogManager.PrxLog.WriteInfo("Layout task started");

                // Handlers are attached inside the try so the finally block detaches them on every
                // path, including a throw from Detect.
                try
                {
                    // Hook-up the event handler
                    model.Bootstrapper.DetectComplete += new EventHandler<DetectCompleteEventArgs>(LayoutEvent_DetectComplete);
                    model.Bootstrapper.PlanComplete += new EventHandler<PlanCompleteEventArgs>(LayoutEvent_PlanComplete);
                    model.Bootstrapper.ApplyBegin += new EventHandler<ApplyBeginEventArgs>(LayoutEvent_ApplyBegin);
                    model.Bootstrapper.ApplyComplete += new EventHandler<ApplyCompleteEventArgs>(LayoutEvent_ApplyComplete);
                    model.Bootstrapper.Error += new EventHandler<ErrorEventArgs>(LayoutEvent_Error);
                    model.Bootstrapper.CacheAcquireComplete += new EventHandler<CacheAcquireCompleteEventArgs>(LayoutEvent_CacheAcquireComplete);
                    model.Bootstrapper.CacheVerifyComplete += new EventHandler<CacheVerifyCompleteEventArgs>(LayoutEvent_CacheVerifyComplete);
                    model.Bootstrapper.CachePackageComplete += new EventHandler<CachePackageCompleteEventArgs>(LayoutEvent_CachePackageComplete);

                    // The lock pairs with Cancel: either Cancel's flag is seen here and detection
                    // is skipped, or isRunning is set before Cancel checks it and Cancel then
                    // waits for the event.
                    lock(this)
                    {
                        // Clears the signal left by a previous run; without it the WaitOne below
                        // would return at once.
                        layoutCompleteEvent.Reset();
                        if (!cancelFlag)
                        {
                            // Kick of the action
                            isRunning = true;
                            model.Bootstrapper.Engine.Detect();
                        }
                        else
                        {
                            LogManager.PrxLog.WriteInfo("Layout canceled");
                            // Event handler will not be called
                            layoutCompleteEvent.Set();
                        }
                    }

                    LogManager.PrxLog.WriteInfo("Layout started - waiting for completion");

                    // Blocks this pool thread until a handler, or the canceled branch above, sets
                    // the event.
                    layoutCompleteEvent.WaitOne();

                }
                catch (Exception ex)
                {
                    LogManager.PrxLog.WriteError("Exception: {0}", ex.Message);
                    // Only exceptions thrown on this thread are wrapped here; failures reported by
                    // handlers travel through layoutError instead.
                    throw new FailInstallException(ex);
                }
                finally
                {
                    LogManager.PrxLog.WriteInfo("Layout task exiting");

                    // Done listening for events

                    model.Bootstrapper.DetectComplete -= LayoutEvent_DetectComplete;
                    model.Bootstrapper.PlanComplete -= LayoutEvent_PlanComplete;
                    model.Bootstrapper.ApplyBegin -= LayoutEvent_ApplyBegin;
                    model.Bootstrapper.ApplyComplete -= LayoutEvent_ApplyComplete;
                    model.Bootstrapper.Error -= LayoutEvent_Error;
                    model.Bootstrapper.CacheAcquireComplete -= LayoutEvent_CacheAcquireComplete;
                    model.Bootstrapper.CacheVerifyComplete -= LayoutEvent_CacheVerifyComplete;
                    model.Bootstrapper.CachePackageComplete -= LayoutEvent_CachePackageComplete;

                    // Resetting both lets a later Load start fresh and stops a later Cancel from
                    // waiting on a finished run.
                    isRunning = false;
                    cancelFlag = false;
                }

                // Thrown after detaching and outside the try, so it reaches the caller as-is
                // rather than wrapped by the catch. A cancel before detection leaves it null, and
                // the task completes normally.
                if (layoutError != null)
                {
                    throw layoutError;
                }
            });
        }

        /// <summary>
        /// Sets the cancel flag and, if a run has started, blocks until the completion event is
        /// set, so the returned task ends only after the run has finished or failed.
        /// </summary>
        public async override Task Cancel()
        {
            await Task.Run(() =>
            {
                // Wait until we are actually running
                lock(this)
                {
                    cancelFlag = true;
                    if (isRunning)
                    {
                        layoutCompleteEvent.WaitOne();
                    }
                }
            });
        }

        /// <summary>
        /// First step of the chain. On success it prepares the layout folder and calls Plan, whose
        /// result arrives in the plan-complete handler; on failure it records the status and
        /// releases Load.
        /// </summary>
        void LayoutEvent_DetectComplete(object sender, DetectCompleteEventArgs e)
        {
            LogManager.PrxLog.WriteInfo("LayoutEvent_DetectComplete: {0} action={1} relation={2}", e.Status, model.Bootstrapper.Command.Action, model.Bootstrapper.Command.Relation);

            if (e.Status != 0)
            {
                layoutError = new Exception(String.Format("Detection failure: {0}", e.Status));
                layoutCompleteEvent.Set();
                return;
            }

            // Get the destination folder
            string destination = "";
            // Uses the engine's layout folder when that variable exists. Otherwise it falls back
            // to a Layout subfolder of the process's current directory and writes that path back,
            // so the engine variable names the same folder.
            if (model.Bootstrapper.Engine.ContainsVariable("WixBundleLayoutDirectory"))
            {
                destination = model.Bootstrapper.Engine.GetVariableString("WixBundleLayoutDirectory");
            }
            else
            {
                // If all else fails, use the current directory
                destination = Path.Combine(Directory.GetCurrentDirectory(), "Layout");
                model.Bootstrapper.Engine.SetVariableString("WixBundleLayoutDirectory", destination, false);
            }

            LogManager.PrxLog.WriteInfo("Layout will be in: {0}", destination);

            // The utility files are not placed in the layout folder by the engine,
            // so they are copied from the original source folder manually.
            string originalSourceFolder = model.Bootstrapper.Engine.GetVariableString("WixBundleOriginalSourceFolder");
            // A copy failure ends the chain here, before planning, so no layout is applied.
            if (!CopyUtilityFiles(originalSourceFolder, destination))
            {
                layoutError = new Exception(String.Format("Failed to copy Bootstrapper's utility files."));
                layoutCompleteEvent.Set();
                return;
            }

            // Plan
            model.Bootstrapper.Engine.Plan(LaunchAction.Layout, BundleScope.PerMachine);

            // Handle by PlanCompleteEvent
        }

        /// <summary>
        /// On success, starts Apply with the notification window handle as parent. A non-zero
        /// status is logged and recorded in hexadecimal, wrapped as FailInstallException.
        /// </summary>
        void LayoutEvent_PlanComplete(object sender, PlanCompleteEventArgs e)
        {
            LogManager.PrxLog.WriteInfo("LayoutEvent_PlanComplete: {0}", e.Status);

            // Plan returned error
            if (e.Status != 0)
            {
                layoutError = new FailInstallException(new Exception(String.Format("Plan error: {0:x}", e.Status)));
                layoutCompleteEvent.Set();
                return;
            }

            // Apply
            model.Bootstrapper.Engine.Apply(notificationView.WindowHandle);
        }

        /// <summary>
        /// Each apply starts with empty retry counts, so failures from a previous apply do not use
        /// up retries.
        /// </summary>
        void LayoutEvent_ApplyBegin(object sender, ApplyBeginEventArgs e)
        {
            LogManager.PrxLog.WriteInfo("LayoutEvent_ApplyBegin");

            downloadRetries.Clear();
            applyRunning = true;
        }

        /// <summary>
        /// Final step: it always sets the completion event. A non-zero status is recorded as a
        /// Win32Exception only when no handler has stored an error yet, so an earlier reported
        /// cause is kept.
        /// </summary>
        void LayoutEvent_ApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            LogManager.PrxLog.WriteInfo("LayoutEvent_ApplyComplete Restart: {0}, Action: {1}, Status: {2}", e.Restart, e.Action, e.Status);

            // Report any failures
            if (e.Status != 0 &&  null == layoutError)
            {
                layoutError = new FailInstallException(new Win32Exception(e.Status));
            }

            applyRunning = false;
            layoutCompleteEvent.Set();
        }

        /// <summary>
        /// Overwrites any earlier error with the engine's message, or with
        /// OperationCanceledException once Cancel has set the flag, so Load's task then faults with
        /// a cancellation.
        /// </summary>
        void LayoutEvent_Error(object sender, ErrorEventArgs e)
        {
            LogManager.PrxLog.WriteInfo("LayoutEvent_Error: {0}", e.ErrorMessage);

            if (!cancelFlag)
			{
				layoutError = new Exception(e.ErrorMessage);
			}
			else
			{
				layoutError = new OperationCanceledException();
			}
            // During apply, the apply-complete handler signals completion.
            if (!applyRunning)
            {
                // Outside apply, this failure alone ends the run and releases Load.
                layoutCompleteEvent.Set();
            }
        }

        /// <summary>
        /// Keyed by PackageId, while the acquire and verify handlers key by PackageOrContainerId in
        /// the same dictionary, so an id failing in several stages shares one count.
        /// </summary>
        void LayoutEvent_CachePackageComplete(object sender, CachePackageCompleteEventArgs e)
        {
            LogManager.PrxLog.WriteInfo("LayoutEvent_CachePackageComplete: packageid={0} status={1} action={2}", e.PackageId, e.Status, e.Action);

            // These three cache handlers count each failure per id in downloadRetries and
            // request a retry while the count is 1 or 2.
            if (e.Status != 0)
            {
                int currentRetries = 0;
                // TryGetValue leaves 0 for an id not yet seen, so the first failure is counted as
                // 1.
                this.downloadRetries.TryGetValue(e.PackageId, out currentRetries);
                currentRetries++;
                this.downloadRetries[e.PackageId] = currentRetries;

                // Example: acquire fails (1, retry), verify fails (2, retry), acquire fails again
                // (3); no retry is requested and e.Action keeps the value the engine supplied.
                if (currentRetries > 0 && currentRetries < 3)
                {
                    e.Action = BOOTSTRAPPER_CACHEPACKAGECOMPLETE_ACTION.Retry;
                    LogManager.PrxLog.WriteInfo("LayoutEvent_CachePackageComplete: trying again.");
                }
            }
        }

        /// <summary>
        /// A failed verification requests RetryAcquisition, so the payload is acquired again,
        /// charged to the shared count.
        /// </summary>
        void LayoutEvent_CacheVerifyComplete(object sender, CacheVerifyCompleteEventArgs e)
        {
            LogManager.PrxLog.WriteInfo("LayoutEvent_CacheVerifyComplete: packageid={0} payload={1} status={2} result={3}", e.PackageOrContainerId, e.PayloadId, e.Status, e.Action);

            if (e.Status != 0)
            {
                int currentRetries = 0;
                this.downloadRetries.TryGetValue(e.PackageOrContainerId, out currentRetries);
                currentRetries++;
                this.downloadRetries[e.PackageOrContainerId] = currentRetries;

                if (currentRetries > 0 && currentRetries < 3)
                {
                    e.Action = BOOTSTRAPPER_CACHEVERIFYCOMPLETE_ACTION.RetryAcquisition;
                    LogManager.PrxLog.WriteInfo("LayoutEvent_CacheVerifyComplete: trying again.");
                }
            }
        }

        /// <summary>
        /// Retries a failed acquire of a package or container, charged to the same shared count.
        /// </summary>
        void LayoutEvent_CacheAcquireComplete(object sender, CacheAcquireCompleteEventArgs e)
        {
            LogManager.PrxLog.WriteInfo("LayoutEvent_CacheAcquireComplete: PackageOrContainerId={0} payload={1} status={2} result={3}", e.PackageOrContainerId, e.PayloadId, e.Status, e.Action);

            if (e.Status != 0)
            {
                int currentRetries = 0;
                this.downloadRetries.TryGetValue(e.PackageOrContainerId, out currentRetries);
                currentRetries++;
                this.downloadRetries[e.PackageOrContainerId] = currentRetries;

                if (currentRetries > 0 && currentRetries < 3)
                {
                    e.Action = BOOTSTRAPPER_CACHEACQUIRECOMPLETE_ACTION.Retry;
                    LogManager.PrxLog.WriteInfo("LayoutEvent_CacheAcquireComplete: trying again.");
                }
            }
        }

        /// <summary>
        /// Logs any exception from creating the folder or copying and returns false instead of
        /// throwing, so the detect handler can turn it into a layout error.
        /// </summary>
        bool CopyUtilityFiles(string originalSourceFolder, string layoutDirectory)
        {
            try
            {
                // Create the layout directory if it does not already exist.
                if (!Directory.Exists(layoutDirectory))
                {
                    Directory.CreateDirectory(layoutDirectory);
                }

                CopyOneUtilityFile(originalSourceFolder, layoutDirectory, "ServerCertificateWizard.exe");
            }
            catch(Exception ex)
            {
                LogManager.PrxLog.WriteError("Exception: {0} - {1}", ex, ex.Message);
                return false;
            }

            return true;
        }

        void CopyOneUtilityFile(string originalSourceFolder, string layoutDirectory, string fileName)
        {
            string src = Path.Combine(originalSourceFolder, fileName);
            string dst = Path.Combine(layoutDirectory, fileName);
            LogManager.PrxLog.WriteInfo("Manual copy: {0} -> {1}", src, dst);
            // Overwrite is true, so an existing file at the destination is replaced instead of
            // causing an exception.
            File.Copy(src, dst, true);
        }
    }
}
