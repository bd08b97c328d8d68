/*
 * Runs the apply phase of a WiX bootstrapper bundle as one wizard page and reports its progress,
 * errors and cancellation back to the wizard. The constructor pushes the user's choices into
 * bundle variables. Load then stores two encoded context variables, subscribes to the engine's
 * cache and execute events, calls Apply, and blocks a background task on a manual-reset handle
 * until ApplyComplete sets it. The event handlers update the progress view, count cache failures
 * per package to decide on retries, record failures in gotEngineOperationError and executeError,
 * and honour a pending cancel through the Cancel property of the progress events. Cancel and Load
 * coordinate through cancelFlag and isExecuting under lock(this), and Load ends by throwing the
 * recorded error or an OperationCanceledException.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

using WixToolset.BootstrapperApplicationApi;

using ProxyHelperManaged;
using ProxyDbHelper;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;


using Log = Proxy.Log;

namespace ProxyInstallerWizardUI
{
	/// <summary>
	/// Presenter for the Execute page; one instance handles one Load, because the fields set by
	/// event handlers are only reset in the constructor and on ApplyBegin.
	/// </summary>
	public class ExecutePresenter : WizardPagePresenter
	{
		/// <summary>
		/// Static, so it is shared by every instance; it holds the last progress line written to
		/// the log, so identical consecutive progress lines are logged once.
		/// </summary>
		private static string lastmsg = string.Empty;
		/// <summary>
		/// Supplies every setting written to the engine and the Bootstrapper whose events Load
		/// wires up.
		/// </summary>
		private IGWSystemInstallationModel gwModel = null;

		/// <summary>
		/// May be null; every handler checks it before touching progress fields, so the presenter
		/// also runs without a progress view.
		/// </summary>
		private IProgressView view = null;
		private INotificationView notificationView = null;

		/// <summary>
		/// ManualReset handle. One Set releases every waiter, so Load and a waiting Cancel both pass
		/// on a single ApplyComplete.
		/// </summary>
		private EventWaitHandle engineOperationComplete = null;
		/// <summary>
		/// Set by failed package, cache or verify events and by a non-zero ApplyComplete status;
		/// Load checks it before cancelFlag, so an error outranks a cancel.
		/// </summary>
		private bool gotEngineOperationError = false;
		/// <summary>
		/// Exception that Load rethrows. Package and cache handlers overwrite it on each failure,
		/// while ApplyComplete fills it only when nothing is recorded yet, so a described package
		/// error is kept instead of a bare status code.
		/// </summary>
		private Exception executeError = null;

		/// <summary>
		/// Written under the lock by Cancel but read without it by the progress handlers, which
		/// turn it into e.Cancel on the next event.
		/// </summary>
		private bool cancelFlag = false;
		/// <summary>
		/// Becomes true only once Apply has been started under the lock; Cancel uses it to decide
		/// whether it has to wait for ApplyComplete.
		/// </summary>
		private bool isExecuting = false;
		/// <summary>
		/// Text of the most recent ActionStart message, used as the prefix for the ActionData lines
		/// that follow it.
		/// </summary>
		private string lastMsiActionStartMessage;

		/// <summary>
		/// Keyed by package id; PostExecute is called only when that package completes with status
		/// 0.
		/// </summary>
		private Dictionary<string, IPackageSpecificExecuteProcessing> packageSpecificExecuteProcessing;

		// Number of download retries per package
		private Dictionary<string, int> downloadRetries;

		/// <summary>
		/// Ignores its argument, including null, and returns a fixed placeholder, so a password
		/// passed in never reaches the log text.
		/// </summary>
		public string MaskSecureStringForLogging(string msg)
		{
			return "[[HIDDEN-FOR-SECURITY]]";
		}

		/// <summary>
		/// Runs SetBundleVariables here, so the engine variables reflect the model as it is when
		/// the page is constructed; within this class it is the only call.
		/// </summary>
		public ExecutePresenter(IProgressView View, INotificationView NotificationView, IGWSystemInstallationModel GWModel)
		{
			PageName = "Execute";
			PageDescription = "";
			gwModel = GWModel;

			gotEngineOperationError = false;
			cancelFlag = false;
			isExecuting = false;

			Log.LogManager.PrxLog.WriteInfo("");

			view = View;
			// The view starts in a determinate state at zero until the first engine event replaces
			// these values.
			if (view != null)
			{
				view.MajorTask = "Initializing";
				view.MajorTaskMessage = "";
				view.MajorTaskPercentage = 0;
				view.MinorTask = "";
				view.MinorTaskMessage = "";
				view.MinorTaskPercentage = 0;
				view.ProgressIsIndeterminate = false;
			}

			notificationView = NotificationView;

			SetBundleVariables();

			lastMsiActionStartMessage = "";

			// Three package ids each get their own SQLExpressExecuteProcessing over the same
			// model; any other id gets no post-processing.
			packageSpecificExecuteProcessing = new Dictionary<string, IPackageSpecificExecuteProcessing>()
			{
				{ "sqlexpresscleaninstall", new SQLExpressExecuteProcessing(gwModel) },
				{ "sqlexpressupgradeinstall", new SQLExpressExecuteProcessing(gwModel) },
				{ "sqlexpresscumulativeupdate", new SQLExpressExecuteProcessing(gwModel) }
			};

			// Failure counts per package or container id; ApplyBegin clears it so every apply
			// starts with fresh counts.
			downloadRetries = new Dictionary<string, int>();
		}

		/// <summary>
		/// Returns a task that finishes only after the engine reports ApplyComplete or a cancel
		/// stopped Apply from starting; it faults with the recorded error or
		/// OperationCanceledException.
		/// </summary>
		public override Task Load()
		{
			Log.LogManager.PrxLog.WriteInfo("ExecutePresenter.Load()");
			return Task.Run(() =>
			{
				Log.LogManager.PrxLog.WriteInfo("ExecutePresenter.Load() - in task");

				// Called before the try, so an exception here is not wrapped in
				// FailInstallException, and no handler has been subscribed yet.
				GenerateContextForResume();

				try
				{
					// Created before Apply so that ApplyComplete, which may fire on another
					// thread, always has a handle to set.
					engineOperationComplete = new EventWaitHandle(false, EventResetMode.ManualReset);

					// Every handler is attached before Apply, so none of the engine's early cache
					// events are missed.
					gwModel.Bootstrapper.ExecuteProgress += new EventHandler<ExecuteProgressEventArgs>(ExecuteEvent_ExecuteProgress);
					gwModel.Bootstrapper.Progress += new EventHandler<ProgressEventArgs>(ExecuteEvent_Progress);
					gwModel.Bootstrapper.ExecuteMsiMessage += new EventHandler<ExecuteMsiMessageEventArgs>(ExecuteEvent_ExecuteMsiMessage);
					gwModel.Bootstrapper.ExecutePackageBegin += new EventHandler<ExecutePackageBeginEventArgs>(ExecuteEvent_ExecutePackageBegin);
					gwModel.Bootstrapper.ExecutePackageComplete += new EventHandler<ExecutePackageCompleteEventArgs>(ExecuteEvent_ExecutePackageComplete);
					gwModel.Bootstrapper.Error += new EventHandler<ErrorEventArgs>(ExecuteEvent_Error);
					gwModel.Bootstrapper.ApplyBegin += new EventHandler<ApplyBeginEventArgs>(ExecuteEvent_ApplyBegin);
					gwModel.Bootstrapper.ApplyComplete += new EventHandler<ApplyCompleteEventArgs>(ExecuteEvent_ApplyComplete);

					gwModel.Bootstrapper.CacheAcquireBegin += new EventHandler<CacheAcquireBeginEventArgs>(ExecuteEvent_CacheAcquireBegin);
					gwModel.Bootstrapper.CacheAcquireProgress += new EventHandler<CacheAcquireProgressEventArgs>(ExecuteEvent_CacheAcquireProgress);
					gwModel.Bootstrapper.ExecuteBegin += new EventHandler<ExecuteBeginEventArgs>(ExecuteEvent_ExecuteBegin);
					gwModel.Bootstrapper.CacheAcquireComplete += new EventHandler<CacheAcquireCompleteEventArgs>(ExecuteEvent_CacheAcquireComplete);
					gwModel.Bootstrapper.CacheVerifyComplete += new EventHandler<CacheVerifyCompleteEventArgs>(ExecuteEvent_CacheVerifyComplete);
					gwModel.Bootstrapper.CachePackageComplete += new EventHandler<CachePackageCompleteEventArgs>(ExecuteEvent_CachePackageComplete);

					// Writes PROXYDBINSTALLERCONTEXT after the resume state and before Apply, so
					// the engine holds both values when packages start.
					this.GenerateDbInstallerContext();

					// Shares the lock with Cancel: if Cancel takes it first, Apply is skipped; if
					// Load takes it first, isExecuting is true and Cancel waits for ApplyComplete.
					lock (this)
					{
						if (!cancelFlag)
						{
							isExecuting = true;
							Log.LogManager.PrxLog.WriteInfo("ExecutePresenter.Load() - Apply");
							gwModel.Bootstrapper.Engine.Apply(notificationView.WindowHandle);
						}
						else
						{
							Log.LogManager.PrxLog.WriteInfo("Operation canceled");
							// Signals the handle itself, so the WaitOne below returns at once when
							// Apply never started.
							engineOperationComplete.Set();
						}
					}

					Log.LogManager.PrxLog.WriteInfo("ExecutePresenter.Load() - Waiting for apply complete");
					// Blocks this background task until ApplyComplete sets the handle; with no
					// Set, the task never finishes.
					engineOperationComplete.WaitOne();
				}
				catch (Exception e)
				{
					Log.LogManager.PrxLog.WriteInfo("ExecutePresenter.Load() - Exception: {0}", e.Message);
					// Any failure while subscribing, building the context, applying or waiting
					// reaches the caller as FailInstallException; the finally still detaches every
					// handler.
					throw new FailInstallException(e);
				}
				finally
				{
					// Removing a newly created delegate works because delegates compare equal when
					// target and method match, so each handler added above is detached.
					gwModel.Bootstrapper.ExecuteProgress -= new EventHandler<ExecuteProgressEventArgs>(ExecuteEvent_ExecuteProgress);
					gwModel.Bootstrapper.Progress -= new EventHandler<ProgressEventArgs>(ExecuteEvent_Progress);
					gwModel.Bootstrapper.ExecuteMsiMessage -= new EventHandler<ExecuteMsiMessageEventArgs>(ExecuteEvent_ExecuteMsiMessage);
					gwModel.Bootstrapper.ExecutePackageBegin -= new EventHandler<ExecutePackageBeginEventArgs>(ExecuteEvent_ExecutePackageBegin);
					gwModel.Bootstrapper.ExecutePackageComplete -= new EventHandler<ExecutePackageCompleteEventArgs>(ExecuteEvent_ExecutePackageComplete);
					gwModel.Bootstrapper.Error -= new EventHandler<ErrorEventArgs>(ExecuteEvent_Error);
					gwModel.Bootstrapper.ApplyBegin -= new EventHandler<ApplyBeginEventArgs>(ExecuteEvent_ApplyBegin);
					gwModel.Bootstrapper.ApplyComplete -= new EventHandler<ApplyCompleteEventArgs>(ExecuteEvent_ApplyComplete);

					gwModel.Bootstrapper.CacheAcquireBegin -= new EventHandler<CacheAcquireBeginEventArgs>(ExecuteEvent_CacheAcquireBegin);
					gwModel.Bootstrapper.CacheAcquireProgress -= new EventHandler<CacheAcquireProgressEventArgs>(ExecuteEvent_CacheAcquireProgress);
					gwModel.Bootstrapper.ExecuteBegin -= new EventHandler<ExecuteBeginEventArgs>(ExecuteEvent_ExecuteBegin);
					gwModel.Bootstrapper.CacheAcquireComplete -= new EventHandler<CacheAcquireCompleteEventArgs>(ExecuteEvent_CacheAcquireComplete);
					gwModel.Bootstrapper.CacheVerifyComplete -= new EventHandler<CacheVerifyCompleteEventArgs>(ExecuteEvent_CacheVerifyComplete);
					gwModel.Bootstrapper.CachePackageComplete -= new EventHandler<CachePackageCompleteEventArgs>(ExecuteEvent_CachePackageComplete);
				}

				// After the wait the recorded error wins; a cancel is reported only when no error
				// was recorded, and a clean run returns normally.
				Log.LogManager.PrxLog.WriteInfo("ExecutePresenter.Load() - Apply complete, gotApplyError={0}, cancelFlag={1}", gotEngineOperationError, cancelFlag);
				if (gotEngineOperationError)
				{
					throw executeError;
				}
				else if (cancelFlag)
				{
					throw new OperationCanceledException();
				}

			});
		}

		/// <summary>
		/// Sets cancelFlag and, if Apply is running, holds the lock while it waits for
		/// ApplyComplete, so the returned task finishes only after the engine stops.
		/// </summary>
		public override async Task Cancel()
		{
			Log.LogManager.PrxLog.WriteInfo("ExecutePresenter.Cancel");
			await Task.Run(() =>
			{
				lock (this)
				{
					// Progress handlers read this flag and set e.Cancel, which is how the running
					// apply is told to stop.
					cancelFlag = true;
					if (isExecuting)
					{
						notificationView.ShowBusyMessage("Cancelling...");
						Log.LogManager.PrxLog.WriteInfo("ExecutePresenter.Cancel: Waiting for current operation to complete");
						// The handle is manual reset, so if ApplyComplete already set it, this
						// returns at once instead of blocking.
						engineOperationComplete.WaitOne();
						Log.LogManager.PrxLog.WriteInfo("ExecutePresenter.Cancel: operation completed");
					}
				}
			});
		}

		#region "DowloaderMesgFilter"

		/// <summary>
		/// Shows the engine's error as a dialog and returns the user's button choice to the engine
		/// as e.Result.
		/// </summary>
		private void ExecuteEvent_Error(object sender, ErrorEventArgs e)
		{
			Log.LogManager.PrxLog.WriteInfo("ExecuteEvent_Error: {0} {1} {2} {3}", e.PackageId, e.ErrorMessage, e.ErrorCode, e.UIHint);

			// The Data items are joined with commas; when the joined text equals the error
			// message, it is not repeated in brackets.
			string dataConcat = string.Join(",", e.Data);
			MessageBoxButtons mbbudhons;
			MessageBoxIcon mbitcon;
			// UIHint carries both the button set and the icon; see ConvertUIHint for the bit
			// split.
			ConvertUIHint(e.UIHint, out mbbudhons, out mbitcon);

			string msgToDisplay = "";

			if (dataConcat != e.ErrorMessage)
			{
				msgToDisplay = String.Format("Package {0} reported an error: {1} [{2}]", e.PackageId, e.ErrorMessage, dataConcat);
			}
			else
			{
				msgToDisplay = String.Format("Package {0} reported an error: {1}", e.PackageId, e.ErrorMessage);
			}

			int result = notificationView.ShowError(mbbudhons, mbitcon, "{0}", msgToDisplay);
			Log.LogManager.PrxLog.WriteInfo("ExecuteEvent_Error: ShowError returned {0}", result);
			// The integer from ShowError is cast straight to the engine's Result type.
			e.Result = (Result)result;
		}

		/// <summary>
		/// Only ActionStart and ActionData messages change the view; every other message type is
		/// only logged.
		/// </summary>
		private void ExecuteEvent_ExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e)
		{
			Log.LogManager.PrxLog.WriteInfo("ExecuteEvent_ExecuteMsiMessage: {0} {1} {2}", e.PackageId, e.MessageType, e.Message);
			if (e.MessageType == InstallMessage.ActionStart)
			{
				// Stored even when no view exists, so later ActionData lines still get the right
				// prefix.
				lastMsiActionStartMessage = ParseMsiActionStart(e.Message);
				if (view != null)
				{
					view.MinorTaskMessage = lastMsiActionStartMessage;
				}
			}
			else if (e.MessageType == InstallMessage.ActionData)
			{
				// Only the first Data element is shown, after the last ActionStart text, for
				// example "Copying new files: file.dll".
				if (e.Data.Count > 0 && view != null)
				{
					view.MinorTaskMessage = string.Format("{0}: {1}", lastMsiActionStartMessage, e.Data[0]);
				}
			}
		}

		/// <summary>
		/// Strips the timestamp prefix and then the first segment ending in ". ". For example,
		/// "Action 8:31:50: InstallFiles. Copying new files" gives "InstallFiles. Copying new
		/// files" after the first pattern and "Copying new files" after the second. Text that does
		/// not match the first pattern is returned unchanged.
		/// </summary>
		private string ParseMsiActionStart(string Message)
		{
			Regex actionRegex = new Regex(@"Action\s+\d{1,2}:\d\d:\d\d:\s+(.*)");  // Ex: Action 8:31:50: ExecuteInstallation.
			Match m = actionRegex.Match(Message);
			if (m.Success && m.Groups.Count > 1)
			{
				m = actionRegex.Match(Message);
				string result = m.Groups[1].Value;
				// Takes everything after the first run of characters without a dot that is
				// followed by a dot and a space.
				Regex moduleRegex = new Regex(@"[^.]+\.\s(.*)");
				m = moduleRegex.Match(result);
				if (m.Groups.Count > 1)
				{
					result = m.Groups[1].Value;
				}
				return result;
			}
			return Message;
		}

		/// <summary>
		/// Copies the wizard settings into bundle variables; the false argument stores each value
		/// as a literal, not a formatted string.
		/// </summary>
		private void SetBundleVariables()
		{
			Log.LogManager.PrxLog.WriteInfo("Setting up bundle variables");
			IEngine engine = gwModel.Bootstrapper.Engine;

			// When an account is not set, the name and password are written as empty strings and
			// the matching ISSET flag is empty instead of "1".
			engine.SetVariableString("GWSACCOUNTNAME", gwModel.GatewayUserIsSet ? gwModel.GatewayUserAccount : "", false);
			engine.SetVariableString("GWSPASSWORD", gwModel.GatewayUserIsSet ? gwModel.GatewayUserPassword : "", false);
			engine.SetVariableString("GWSACCOUNTISSET", gwModel.GatewayUserIsSet ? "1" : "", false);
			// License keys are stored as one comma-separated string.
			engine.SetVariableString("GWSLICENSEKEYS", string.Join(",", gwModel.GatewayLicenseKeys), false);

			engine.SetVariableString("WCACCOUNTNAME", gwModel.WebConsoleUserIsSet ? gwModel.WebConsoleUserAccount : "", false);
			engine.SetVariableString("WCPASSWORD", gwModel.WebConsoleUserIsSet ? gwModel.WebConsoleUserPassword : "", false);
			engine.SetVariableString("WCACCOUNTISSET", gwModel.WebConsoleUserIsSet ? "1" : "", false);

			engine.SetVariableString("PIMACCOUNTNAME", gwModel.PIMUserIsSet ? gwModel.PIMUserAccount : "", false);
			engine.SetVariableString("PIMPASSWORD", gwModel.PIMUserIsSet ? gwModel.PIMUserPassword : "", false);
			engine.SetVariableString("PIMACCOUNTISSET", gwModel.PIMUserIsSet ? "1" : "", false);

			engine.SetVariableString("SQL_SERVER", gwModel.SqlAdmin.SqlServerAndInstance, false);
			engine.SetVariableString("SQL_DATABASE", gwModel.SqlAdmin.SqlDatabaseName, false);

			engine.SetVariableString("SQL_USERNAME", gwModel.SqlAdmin.authUsername, false);
			engine.SetVariableString("SQL_PASSWORD", gwModel.SqlAdmin.authPassword, false);
			engine.SetVariableString("SQL_AUTHENTICATION", ((int)gwModel.SqlAdmin.authType).ToString(), false);
			engine.SetVariableString("PREFERRED_FQDN", gwModel.PreferredFQDN, false);
			// The thumbprint is lowercased here but stored with its original case in the resume
			// state.
			engine.SetVariableString("CERTIFICATE_THUMBPRINT", gwModel.CertificateThumbprint.ToLower(), false);

			engine.SetVariableString("GWSSSLPORT", gwModel.GatewaySSLProtocolPort.ToString(), false);
			// Port 0 means SSL is off; for example, port 0 writes "0" and "1", and port 443 writes
			// "443" and "0".
			engine.SetVariableString("GWSSSLDISABLE", (gwModel.GatewaySSLProtocolPort == 0) ? "1" : "0", false);

			engine.SetVariableString("PROXY_IIS_WEBSITE_PORTS", String.Join(",", gwModel.WebSitePorts), false);

			// With Unknown the variable is not written, so it keeps whatever value the bundle
			// already held.
			if(gwModel.OnDemandApplicationAccess != OnDemandApplicationAccessType.Unknown)
				engine.SetVariableString("ONDEMANDACCESSMODE", ((int)gwModel.OnDemandApplicationAccess).ToString(), false);
		}

		/// <summary>
		/// Clears the retry counts at the start of each apply so failures from an earlier apply do
		/// not use up the retries.
		/// </summary>
		private void ExecuteEvent_ApplyBegin(object sender, ApplyBeginEventArgs e)
		{
			Log.LogManager.PrxLog.WriteInfo("ExecuteEvent_ApplyBegin");
			downloadRetries.Clear();
		}

		/// <summary>
		/// Final event of an apply: it stores the exit code, maps the restart request onto the
		/// model and releases every waiter.
		/// </summary>
		private void ExecuteEvent_ApplyComplete(object sender, ApplyCompleteEventArgs e)
		{
			Log.LogManager.PrxLog.WriteInfo("ExecuteEvent_ApplyComplete: {0} {1} {2}", e.Restart, e.Action, e.Status);
			// Stored for every outcome, including success (0).
			gwModel.Bootstrapper.ExitCode = e.Status;
			// Turns a non-zero status into an error only when no handler recorded a more specific
			// one.
			if (e.Status != 0 && !gotEngineOperationError && executeError == null)
			{
				gotEngineOperationError = true;
				executeError = new FailInstallException(new Win32Exception(e.Status));
			}

			// RestartInitiated maps to RestartWithResume and RestartRequired to
			// RestartAfterComplete; other values leave the model's setting as it was.
			if (e.Restart == ApplyRestart.RestartInitiated)
				gwModel.RestartRequired = RestartMode.RestartWithResume;

			if (e.Restart == ApplyRestart.RestartRequired)
				gwModel.RestartRequired = RestartMode.RestartAfterComplete;

			// Releases Load and any waiting Cancel, because the handle stays signalled.
			engineOperationComplete.Set();
		}

		/// <summary>
		/// Only logs the percentages; the view is driven by ExecuteProgress and
		/// CacheAcquireProgress.
		/// </summary>
		private void ExecuteEvent_Progress(object sender, ProgressEventArgs e)
		{
			Log.LogManager.PrxLog.WriteInfo("ExecuteEvent_Progress package={0}%, overall={1}%", e.ProgressPercentage, e.OverallPercentage);
		}

		/// <summary>
		/// Switches the view from acquiring to executing and resets both progress levels to zero.
		/// </summary>
		private void ExecuteEvent_ExecuteBegin(object sender, ExecuteBeginEventArgs e)
		{
			if (view != null)
			{
				// "Installing" is the default label; Remove and ModifyExistingInstallation replace
				// it.
				view.MajorTask = "Installing";
				if (gwModel.InstallationMode == InstallationModeEnum.Remove) view.MajorTask = "Removing";
				else if (gwModel.InstallationMode == InstallationModeEnum.ModifyExistingInstallation) view.MajorTask = "Modifying";
				view.MajorTaskMessage = "";
				view.MajorTaskPercentage = 0;
				view.MinorTask = "";
				view.MinorTaskMessage = "";
				view.MinorTaskPercentage = 0;
			}
		}

		/// <summary>
		/// Updates the view with per-package and overall percentages and passes a pending cancel to
		/// the engine.
		/// </summary>
		private void ExecuteEvent_ExecuteProgress(object sender, ExecuteProgressEventArgs e)
		{
			try
			{
				string thisMsg = string.Format("ExecuteEvent_ExecuteProgress: {0} progress={1}% overall={2}%", e.PackageId, e.ProgressPercentage, e.OverallPercentage);

				// Log lines are compared ignoring case with the previous one, so an event that
				// repeats the same package and percentages writes nothing.
				if (string.Compare(thisMsg, lastmsg, StringComparison.OrdinalIgnoreCase) != 0)
				{
					Log.LogManager.PrxLog.WriteInfo("{0}", thisMsg);
					lastmsg = thisMsg;
				}

				if (view != null && e != null)
				{
					// The minor task names the package by its description from the model, not by
					// its raw id.
					view.MinorTask = "Package: " + gwModel.GetBestPackageDescription(e.PackageId);
					view.MinorTaskMessage = "";
					view.MajorTaskPercentage = e.OverallPercentage;
					view.MinorTaskPercentage = e.ProgressPercentage;
				}
			}
			catch (Exception ex)
			{
				Log.LogManager.PrxLog.WriteError("ExecuteEvent_ExecuteProgress - EXCEPTION");
				Log.LogManager.PrxLog.WriteException(ex);
			}
			// Checked outside the try, so a cancel still reaches the engine even when the view
			// update above threw.
			if (cancelFlag && e != null)
			{
				Log.LogManager.PrxLog.WriteInfo("ExecuteEvent_ExecuteProgress: Cancel detected");
				e.Cancel = true;
			}
		}

		private void ExecuteEvent_ExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e)
		{
			Log.LogManager.PrxLog.WriteInfo("ExecuteEvent_ExecutePackageBegin: {0} action={1}", e.PackageId, e.Action);
		}

		/// <summary>
		/// Logs restart requests, builds a readable error for a failed package, or runs
		/// package-specific post-processing on success.
		/// </summary>
		private void ExecuteEvent_ExecutePackageComplete(object sender, ExecutePackageCompleteEventArgs e)
		{
			Log.LogManager.PrxLog.WriteInfo("ExecuteEvent_ExecutePackageComplete: {0} restart={1} status={2} action={3}", e.PackageId, e.Restart, e.Status, e.Action);

			// Restart values are only logged here; ApplyComplete is what sets RestartRequired on
			// the model.
			if (e.Restart == ApplyRestart.RestartRequired)
			{
				Log.LogManager.PrxLog.WriteInfo("ExecuteEvent_ExecutePackageComplete: FYI: {0} found e.Restart == RestartRequired, leaving e.Result = {1} though", e.PackageId, e.Action);
			}
			else if (e.Restart == ApplyRestart.RestartInitiated)
			{
				Log.LogManager.PrxLog.WriteInfo("ExecuteEvent_ExecutePackageComplete: FYI: {0} found e.Restart == RestartInitiated - verify restart actually occurs (Result = {1})", e.PackageId, e.Action);
			}

			// Each failing branch sets winMessage, so every package failure shows a dialog and
			// replaces executeError.
			if (e.Status != 0)
			{
				string winMessage = null;

				// The database installer's log is named after this machine, which is why
				// Environment.MachineName goes into the message.
				if (e.PackageId == "proxydbinstaller")
				{
					winMessage = String.Format("Package '{0}' completed with an error: The installer was unable to either create or initialize the required database. " +
						"Details of the error are reported in a logging file named '{1}-DbInstallerCmd-*.log' in the C:\\ProgramData\\ProxyDiagnosticLogs directory. " +
						"Please examine that file, and/or provide that file to Technical Support for assistance.", 
						gwModel.GetBestPackageDescription(e.PackageId), Environment.MachineName);
				}
				else if (e.PackageId == "sqlexpresscleaninstall" || e.PackageId == "sqlexpressupgradeinstall" || e.PackageId == "sqlexpresscumulativeupdate")
				{
					winMessage = String.Format("Package '{0}' completed with an error: Microsoft SQL Server Express could not be installed. " +
						"Details of the error are reported in a logging file named 'SQL*.log' and/or 'EN-SQL*.log' in your %TEMP% directory or its subdirectories. " +
						"Please examine those file(s), and/or provide those file(s) to Technical Support for assistance.",
						gwModel.GetBestPackageDescription(e.PackageId));
				}
				else
				{
					// Win32Exception turns the status into a system message; the code is shown as
					// eight hex digits, for example status 1603 prints as 0x00000643.
					Win32Exception hr = new Win32Exception(e.Status);
					winMessage = string.Format("Package '{0}' completed with an error: {1} (Error code 0x{2:x8})", gwModel.GetBestPackageDescription(e.PackageId), hr.Message, e.Status);
				}
				gotEngineOperationError = true;
				if(winMessage != null)
				{
					// The readable text becomes the inner exception, below a general message
					// naming the package.
					executeError = new FailInstallException(new Exception(string.Format("An error occurred while trying to install the package '{0}'.", gwModel.GetBestPackageDescription(e.PackageId)), new Exception(winMessage)));
				}
				else
				{
					executeError = new FailInstallException(new Exception(string.Format("An error occurred while trying to install the package '{0}'.", gwModel.GetBestPackageDescription(e.PackageId)), new Win32Exception(e.Status)));
				}

				if(winMessage != null)
				{
					// The dialog appears now, while Load throws the stored exception only after
					// ApplyComplete.
					notificationView.ShowError(winMessage);
				}
			}
			else
			{
				try
				{
					// Any exception from PostExecute is caught and dropped, so post-processing
					// never turns a successful package into a failure.
					if (packageSpecificExecuteProcessing.ContainsKey(e.PackageId))
					{
						packageSpecificExecuteProcessing[e.PackageId].PostExecute(e.PackageId, e.Status);
					}
				}
				catch (Exception) { }

				// Success

				if (view != null)
				{
					view.MinorTaskMessage = "Complete";
				}
			}
		}

		/// <summary>
		/// Retries a failed acquisition or records a failure and shows an error dialog; success
		/// only marks the minor task complete.
		/// </summary>
		private void ExecuteEvent_CacheAcquireComplete(object sender, CacheAcquireCompleteEventArgs e)
		{
			Log.LogManager.PrxLog.WriteInfo("ExecuteEvent_CacheAcquireComplete: {0} {1} {2}", e.PayloadId, e.Action, e.Status);

			if (e.Status != 0)
			{
				// Each failure is counted per id. Only counts from 1 to 2 ask the engine to retry,
				// so the third failure of an id is reported as an error.
				int retries = 0;
				// TryGetValue leaves 0 for an unseen id. The dictionary is shared with the verify
				// and cache-package handlers, so failures for the same id add up across them: one
				// acquire failure and one verify failure reach 2, and the next failure of either
				// kind reaches 3 and is fatal.
				downloadRetries.TryGetValue(e.PackageOrContainerId, out retries);
				downloadRetries[e.PackageOrContainerId] = ++retries;
				if (retries > 0 && retries < 3)
				{
					e.Action = BOOTSTRAPPER_CACHEACQUIRECOMPLETE_ACTION.Retry;
					Log.LogManager.PrxLog.WriteInfo("ExecuteEvent_CacheAcquireComplete: trying again.");
					return;
				}

				gotEngineOperationError = true;
				executeError = new FailInstallException(new Exception(string.Format("An error occurred while trying to acquire/copy the package '{0}'.", gwModel.GetBestPackageDescription(e.PackageOrContainerId)), new Win32Exception(e.Status)));
				Win32Exception hr = new Win32Exception(e.Status);

				notificationView.ShowError("Error while acquiring package: {0}: {1} (Error code 0x{2:x8})", gwModel.GetBestPackageDescription(e.PackageOrContainerId), hr.Message, e.Status);
			}
			else
			{
				// Success, do nothing.
				if (view != null)
				{
					view.MinorTaskMessage = "Complete";
				}
			}
		}

		/// <summary>
		/// Same count-and-retry rule as acquisition, but the retry asks the engine to acquire the
		/// payload again before verifying.
		/// </summary>
		private void ExecuteEvent_CacheVerifyComplete(object sender, CacheVerifyCompleteEventArgs e)
		{
			Log.LogManager.PrxLog.WriteInfo("ExecuteEvent_CacheVerifyComplete: {0} {1} {2}", e.PayloadId, e.Action, e.Status);
			if (e.Status != 0)
			{
				int retries = 0;
				downloadRetries.TryGetValue(e.PackageOrContainerId, out retries);
				downloadRetries[e.PackageOrContainerId] = ++retries;

				// Counts 1 and 2 retry and a third failure for the id is reported; retries is at
				// least 1 after the increment, so the first test always holds.
				if (retries > 0 && retries < 3)
				{
					e.Action = BOOTSTRAPPER_CACHEVERIFYCOMPLETE_ACTION.RetryAcquisition;
					Log.LogManager.PrxLog.WriteInfo("ExecuteEvent_CacheVerifyComplete: trying again.");
					return;
				}

				gotEngineOperationError = true;
				executeError = new FailInstallException(new Exception(string.Format("An error occurred while trying to verify the integrity of the package '{0}'.", gwModel.GetBestPackageDescription(e.PackageOrContainerId)), new Win32Exception(e.Status)));
				Win32Exception hr = new Win32Exception(e.Status);

				notificationView.ShowError("Error while verifying the integrity of package '{0}': {1} (Error code 0x{2:x8})", gwModel.GetBestPackageDescription(e.PackageOrContainerId), hr.Message, e.Status);
			}
			else
			{
				// Success, do nothing.
				if (view != null)
				{
					view.MinorTaskMessage = "Complete";
				}
			}
		}

		/// <summary>
		/// Same count-and-retry rule, keyed by PackageId instead of PackageOrContainerId.
		/// </summary>
		private void ExecuteEvent_CachePackageComplete(object sender, CachePackageCompleteEventArgs e)
		{
			Log.LogManager.PrxLog.WriteInfo("ExecuteEvent_CachePackageComplete: packageid={0} status={1} result={2}", e.PackageId, e.Status, e.Action);

			if (e.Status != 0)
			{
				int retries = 0;
				downloadRetries.TryGetValue(e.PackageId, out retries);
				downloadRetries[e.PackageId] = ++retries;

				if (retries > 0 && retries < 3)
				{
					e.Action = BOOTSTRAPPER_CACHEPACKAGECOMPLETE_ACTION.Retry;
					Log.LogManager.PrxLog.WriteInfo("ExecuteEvent_CachePackageComplete: trying again.");
					return;
				}

				gotEngineOperationError = true;
				executeError = new FailInstallException(new Exception(string.Format("An error occurred while trying to cache a specific package '{0}'.", gwModel.GetBestPackageDescription(e.PackageId)), new Win32Exception(e.Status)));
				Win32Exception hr = new Win32Exception(e.Status);

				notificationView.ShowError("Error while trying to cache a specific package '{0}': {1} (Error code 0x{2:x8})", gwModel.GetBestPackageDescription(e.PackageId), hr.Message, e.Status);
			}
			else
			{
				// Success, do nothing.
				if (view != null)
				{
					view.MinorTaskMessage = "Complete";
				}
			}
		}

		/// <summary>
		/// Shows bytes acquired as a rounded percentage and passes a pending cancel to the engine.
		/// </summary>
		private void ExecuteEvent_CacheAcquireProgress(object sender, CacheAcquireProgressEventArgs e)
		{
			Log.LogManager.PrxLog.WriteInfo("ExecuteEvent_CacheAcquireProgress: overall={0}% progress={1}/{2} bytes", e.OverallPercentage, e.Progress, e.Total);
			if (view != null)
			{
				// Adding 0.5 before truncation rounds to the nearest whole percent; for example,
				// 513 of 2048 bytes is 25.05 and shows 25, while 1023 of 2048 is 49.95 and shows
				// 50.
				view.MinorTaskPercentage = (int)(((double)e.Progress / (double)e.Total * 100.0) + 0.5);
				view.MajorTaskPercentage = e.OverallPercentage;
			}

			if (cancelFlag)
			{
				Log.LogManager.PrxLog.WriteInfo("ExecuteEvent_CacheAcquireProgress: Detected cancel");
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Labels the current acquisition by its cache operation; unlisted operations show
		/// "Acquiring".
		/// </summary>
		private void ExecuteEvent_CacheAcquireBegin(object sender, CacheAcquireBeginEventArgs e)
		{
			Log.LogManager.PrxLog.WriteInfo("ExecuteEvent_CacheAcquireBegin: {0} {1} {2}", e.Action, e.PackageOrContainerId, e.Source);
			if (view != null)
			{
				string action = "";
				switch (e.Action)
				{
					case CacheOperation.Copy:
						action = "Copying";
						break;
					case CacheOperation.Download:
						action = "Downloading";
						break;
					case CacheOperation.Extract:
						action = "Extracting";
						break;
					default:
						action = "Acquiring";
						break;
				}

				view.MajorTask = "Acquiring Packages";
				view.MinorTask = gwModel.GetBestPackageDescription(e.PackageOrContainerId);
				view.MinorTaskMessage = action;
				// The overall percentage restarts at zero for each acquisition until
				// CacheAcquireProgress reports again.
				view.MajorTaskPercentage = 0;
			}

			// Setting e.Cancel here stops the acquisition before any bytes are fetched.
			if (cancelFlag)
			{
				Log.LogManager.PrxLog.WriteInfo("ExecuteEvent_CacheAcquireBegin: Detected cancel");
				e.Cancel = true;
			}
		}

		/// <summary>
		/// The low four bits of UIHint give the button set and the next four give the icon; for
		/// example, 0x31 gives buttons 0x1 (OKCancel) and icon 0x30 (Exclamation).
		/// </summary>
		private void ConvertUIHint(int UIHint, out MessageBoxButtons MBButtons, out MessageBoxIcon MBIcon)
		{
			MBButtons = (MessageBoxButtons)(UIHint & 0xf);
			MBIcon = (MessageBoxIcon)(UIHint & 0xf0);
		}
		#endregion

		/// <summary>
		/// Builds a key/value dictionary for the database installer package and stores it, encoded
		/// by InstallUtil, in the PROXYDBINSTALLERCONTEXT variable. Dictionary.Add throws on a
		/// repeated key, and each key is added at most once here.
		/// </summary>
		private void GenerateDbInstallerContext()
		{
			Log.LogManager.PrxLog.WriteInfo("ExecutePresenter.GenerateDbInstallerContext()");
			InstallUtil installutil = new InstallUtil();
			Dictionary<string, string> dict = new Dictionary<string, string>();

			Log.LogManager.PrxLog.WriteInfo("ExecutePresenter.GenerateDbInstallerContext: PROXY_SQLSERVER_SERVER -- PROXY_SQL_DATABASE={0} -- {1}",
				gwModel.SqlAdmin.SqlServerAndInstance, gwModel.SqlAdmin.SqlDatabaseName);
			dict.Add("PROXY_SQLSERVER_SERVER", gwModel.SqlAdmin.SqlServerAndInstance);
			dict.Add("PROXY_SQLSERVER_DATABASE", gwModel.SqlAdmin.SqlDatabaseName);

			// The password goes into the dictionary as is, but the log line only gets the masked
			// placeholder.
			Log.LogManager.PrxLog.WriteInfo("ExecutePresenter.GenerateDbInstallerContext: PROXY_SQLSERVER_ADMIN AUTHENTICATION, USERNAME, PASSWORD={0} -- {1} -- {2}",
				((int)gwModel.SqlAdmin.authType).ToString(), gwModel.SqlAdmin.authUsername, MaskSecureStringForLogging(gwModel.SqlAdmin.authPassword));
			dict.Add("PROXY_SQLSERVER_ADMIN_AUTHENTICATION", ((int)gwModel.SqlAdmin.authType).ToString());
			dict.Add("PROXY_SQLSERVER_ADMIN_USERNAME", gwModel.SqlAdmin.authUsername);
			dict.Add("PROXY_SQLSERVER_ADMIN_PASSWORD", gwModel.SqlAdmin.authPassword);

			// Service credentials are optional here. GenerateContextForResume, which runs first in
			// Load, stores the default type and empty credentials when SqlService is null.
			if (gwModel.SqlService != null)
			{
				Log.LogManager.PrxLog.WriteInfo("ExecutePresenter.GenerateDbInstallerContext: PROXY_SQLSERVER_SERVICE AUTHENTICATION, USERNAME, PASSWORD={0} -- {1} -- {2}",
					((int)gwModel.SqlService.authType).ToString(), gwModel.SqlService.authUsername, MaskSecureStringForLogging(gwModel.SqlService.authPassword));
				dict.Add("PROXY_SQLSERVER_SERVICE_AUTHENTICATION", ((int)gwModel.SqlService.authType).ToString());
				dict.Add("PROXY_SQLSERVER_SERVICE_USERNAME", gwModel.SqlService.authUsername);
				dict.Add("PROXY_SQLSERVER_SERVICE_PASSWORD", gwModel.SqlService.authPassword);
			}

			// With integrated authentication, pass the configured service account names to the DB installer
			if (gwModel.SqlService?.authType == SqlAuthenticationType.IntegratedAuthentication)
			{	
				Log.LogManager.PrxLog.WriteInfo("ExecutePresenter.GenerateDbInstallerContext: PIMACCOUNTNAME={0}, WCACCOUNTNAME={1}, GWSACCOUNTNAME={2}"
					, (gwModel.PIMUserIsSet ? gwModel.PIMUserAccount : "<none>"), (gwModel.WebConsoleUserIsSet ? gwModel.WebConsoleUserAccount: "<none>"), (gwModel.GatewayUserIsSet ? gwModel.GatewayUserAccount : "<none>"));
				if (gwModel.PIMUserIsSet)
				{
					dict.Add("PIMACCOUNTNAME", gwModel.PIMUserAccount);
				}

				if (gwModel.WebConsoleUserIsSet)
				{
					dict.Add("WCACCOUNTNAME", gwModel.WebConsoleUserAccount);
				}

				if (gwModel.GatewayUserIsSet)
				{
					dict.Add("GWSACCOUNTNAME", gwModel.GatewayUserAccount);
				}
			}
			
			// The ports key is left out entirely when the list is null or empty, instead of being
			// written empty.
			if (gwModel.WebSitePorts != null && gwModel.WebSitePorts.Count > 0)
			{
				Log.LogManager.PrxLog.WriteInfo("ExecutePresenter.GenerateDbInstallerContext: PROXY_IIS_WEBSITE_PORTS={0}", string.Join(",", gwModel.WebSitePorts));
				dict.Add("PROXY_IIS_WEBSITE_PORTS", string.Join(",", gwModel.WebSitePorts));
			}

			if (!String.IsNullOrEmpty(gwModel.SecretCertThumbprint))
			{
				Log.LogManager.PrxLog.WriteInfo("ExecutePresenter.GenerateDbInstallerContext: PROXY_SECRETCERTTHUMBPRINT={0}", gwModel.SecretCertThumbprint);
				dict.Add("PROXY_SECRETCERTTHUMBPRINT", gwModel.SecretCertThumbprint);
			}

			// Only FullAccess and ReadOnlyAccess are passed on; every other value leaves the key
			// out.
			if (gwModel.OnDemandApplicationAccess == OnDemandApplicationAccessType.FullAccess || gwModel.OnDemandApplicationAccess == OnDemandApplicationAccessType.ReadOnlyAccess)
			{
				Log.LogManager.PrxLog.WriteInfo("ExecutePresenter.GenerateDbInstallerContext: ONDEMANDACCESSMODE={0}", (int)gwModel.OnDemandApplicationAccess);
				dict.Add("ONDEMANDACCESSMODE", ((int)gwModel.OnDemandApplicationAccess).ToString());
			}

			// Set an attribute to the DB installer to remove PIM and WC services and webapps in case of an upgrade from ver 10.x to 11.x
			if(!string.IsNullOrEmpty(gwModel.Upgradev10tov11))
			{
				Log.LogManager.PrxLog.WriteInfo("ExecutePresenter.GenerateDbInstallerContext: PROXY_REMOVE_PIMANDWC_ON_UPGRADE={0}", gwModel.Upgradev10tov11);
				dict.Add("PROXY_REMOVE_PIMANDWC_ON_UPGRADE", gwModel.Upgradev10tov11);
			}

			// Set a flag to uninstall SQL Server Driver 17 and OLEDB Driver in case of SQL Server 2019 installed
			if(gwModel.isSql2019beingInstalled)
			{
				// When the flag is set, both model fields are overwritten with fixed identifiers,
				// so the two checks below always add their keys in that case.
				gwModel.UninstallDriver17 = "{0E0F96AC-80DE-4400-A40C-429D63293651}";
				gwModel.UninstallOleDbDriver = "{76EB75D2-CCF6-41A9-90B6-922DE9146276}";
			}
			// Each removal key is added only when its model field is non-empty.
			if(!string.IsNullOrEmpty(gwModel.UninstallDriver17))
			{
				Log.LogManager.PrxLog.WriteInfo("ExecutePresenter.GenerateDbInstallerContext: PROXY_REMOVE_ODBCDRIVER17={0}", gwModel.UninstallDriver17);
				dict.Add("PROXY_REMOVE_ODBCDRIVER17", gwModel.UninstallDriver17);
			}
			if(!string.IsNullOrEmpty(gwModel.UninstallOleDbDriver))
			{
				Log.LogManager.PrxLog.WriteInfo("ExecutePresenter.GenerateDbInstallerContext: PROXY_REMOVE_OLEDBDRIVER={0}", gwModel.UninstallOleDbDriver);
				dict.Add("PROXY_REMOVE_OLEDBDRIVER", gwModel.UninstallOleDbDriver);
			}

			Log.LogManager.PrxLog.WriteInfo("ExecutePresenter.GenerateDbInstallerContext() encoding");
			// The encoded string is stored as a literal, so the engine does not expand anything
			// inside it.
			gwModel.Bootstrapper.Engine.SetVariableString("PROXYDBINSTALLERCONTEXT", installutil.EncodeBundleContext(dict), false);
		}

		/// <summary>
		/// Stores a full snapshot of the wizard settings in PROXYBUNDLERESUMESTATE. Unlike the
		/// database context, it writes every key, using empty strings, nulls or defaults for
		/// missing values, and it stores account names whether or not their IsSet flag is true.
		/// </summary>
		private void GenerateContextForResume()
		{
			Log.LogManager.PrxLog.WriteInfo("ExecutePresenter.GenerateContextForResume(): InstallationMode={0}", gwModel.InstallationMode);
			InstallUtil installutil = new InstallUtil();
			Dictionary<string, string> dict = new Dictionary<string, string>();

			Log.LogManager.PrxLog.WriteInfo("ExecutePresenter.GenerateContextForResume: PROXY_SQLSERVER_SERVER -- PROXY_SQL_DATABASE={0} -- {1}",
				gwModel.SqlAdmin.SqlServerAndInstance, gwModel.SqlAdmin.SqlDatabaseName);
			dict.Add("PROXY_SQLSERVER_SERVER", gwModel.SqlAdmin.SqlServerAndInstance);
			dict.Add("PROXY_SQLSERVER_DATABASE", gwModel.SqlAdmin.SqlDatabaseName);

			Log.LogManager.PrxLog.WriteInfo("ExecutePresenter.GenerateDbInstallerContext: PROXY_SQLSERVER_ADMIN AUTHENTICATION, USERNAME, PASSWORD={0} -- {1} -- {2}",
				((int)gwModel.SqlAdmin.authType).ToString(), gwModel.SqlAdmin.authUsername, MaskSecureStringForLogging(gwModel.SqlAdmin.authPassword));
			dict.Add("PROXY_SQLSERVER_ADMIN_AUTHENTICATION", ((int)gwModel.SqlAdmin.authType).ToString());
			dict.Add("PROXY_SQLSERVER_ADMIN_USERNAME", gwModel.SqlAdmin.authUsername);
			dict.Add("PROXY_SQLSERVER_ADMIN_PASSWORD", gwModel.SqlAdmin.authPassword);

			// With no SqlService, the authentication type defaults to WindowsIntegrated and the
			// user name and password are stored as null.
			string serviceAuthType = ((int)(gwModel.SqlService?.authType ?? SqlAuthenticationType.WindowsIntegrated)).ToString();
			Log.LogManager.PrxLog.WriteInfo("ExecutePresenter.GenerateDbInstallerContext: PROXY_SQLSERVER_SERVICE AUTHENTICATION, USERNAME, PASSWORD={0} -- {1} -- {2}",
				serviceAuthType, gwModel.SqlService?.authUsername, MaskSecureStringForLogging(gwModel.SqlService?.authPassword));
			dict.Add("PROXY_SQLSERVER_SERVICE_AUTHENTICATION", serviceAuthType);
			dict.Add("PROXY_SQLSERVER_SERVICE_USERNAME", gwModel.SqlService?.authUsername);
			dict.Add("PROXY_SQLSERVER_SERVICE_PASSWORD", gwModel.SqlService?.authPassword);

			dict.Add("PIMACCOUNTNAME", gwModel.PIMUserAccount);
			dict.Add("PIMPASSWORD", gwModel.PIMUserPassword);
			dict.Add("PIMACCOUNTISSET", gwModel.PIMUserIsSet ? "1" : "");

			dict.Add("WCACCOUNTNAME", gwModel.WebConsoleUserAccount);
			dict.Add("WCPASSWORD", gwModel.WebConsoleUserPassword);
			dict.Add("WCACCOUNTISSET", gwModel.WebConsoleUserIsSet ? "1" : "");

			dict.Add("GWSACCOUNTNAME", gwModel.GatewayUserAccount);
			dict.Add("GWSPASSWORD", gwModel.GatewayUserPassword);
			dict.Add("GWSACCOUNTISSET", gwModel.GatewayUserIsSet ? "1" : "");

			// The SQL Express flags use "1" or an empty string, while the trial-license flag uses
			// "true" or "false", so whatever reads this state must expect both forms.
			dict.Add("UPGRADESQLEXPRESS", (gwModel.upgradeSqlExpressInstallation) ? "1" : "");
			dict.Add("INSTALLSQLEXPRESS", (gwModel.InstallSqlExpress) ? "1" : "");
			dict.Add("GWSLICENSEKEYS", string.Join(",", gwModel.GatewayLicenseKeys));
			dict.Add("GWSTRIALLICENSESELECTED", (gwModel.isTrialLicenseSelected) ? "true" : "false");

			dict.Add("GATEWAYSSLPORT", gwModel.GatewaySSLProtocolPort.ToString());
			dict.Add("PREFERREDFQDN", gwModel.PreferredFQDN);
			dict.Add("ONDEMANDACCESS", ((int)gwModel.OnDemandApplicationAccess).ToString());
			// Stored with its original case, while SetBundleVariables lowercases the same
			// thumbprint.
			dict.Add("CERTIFICATE_THUMBPRINT", gwModel.CertificateThumbprint);
			dict.Add("PROXY_SECRETCERTTHUMBPRINT", gwModel.SecretCertThumbprint);
			// The requested-install choices are stored as the integer values of their enums, so
			// renumbering those enums changes what a resumed run reads back.
			dict.Add("USERREQLOCALGWS", ((int)gwModel.UserRequestedLocalGWSInstall).ToString());
			dict.Add("USERREQLOCALWC", ((int)gwModel.UserRequestedLocalWCInstall).ToString());
			dict.Add("USERREQLOCALPIM", ((int)gwModel.UserRequestedLocalPIMInstall).ToString());
			dict.Add("USERREQLOCALWEBAPPS", ((int)gwModel.UserRequestedLocalWEBAPPSInstall).ToString());

			dict.Add("BUNDLEINSTALLMODE", ((int)gwModel.InstallationMode).ToString());

			dict.Add("PROXY_IIS_WEBSITE_PORTS", string.Join(",", gwModel.WebSitePorts));
			// The ?? operator turns a null value into an empty string, so these three keys are
			// always present, with empty meaning no action.
			dict.Add("PROXY_REMOVE_PIMANDWC_ON_UPGRADE", gwModel.Upgradev10tov11 ?? String.Empty);
			dict.Add("PROXY_REMOVE_ODBCDRIVER17", gwModel.UninstallDriver17 ?? String.Empty);
			dict.Add("PROXY_REMOVE_OLEDBDRIVER", gwModel.UninstallOleDbDriver ?? String.Empty);

			Log.LogManager.PrxLog.WriteInfo("ExecutePresenter.GenerateContextForResume() encoding");
			gwModel.Bootstrapper.Engine.SetVariableString("PROXYBUNDLERESUMESTATE", installutil.EncodeBundleContext(dict), false);
		}
	}
}
