/*
 * Runs the inbound side of a session on one long-running task. The task picks an InboundHandler
 * for the current ScreenProtocol and asks it for the next command until stopped. Start,
 * RequestStop and WaitForStop coordinate through fields guarded by lock(this), and a continuation
 * clears those fields when the task ends. Read positions flow back through BytesRead to the
 * PlaybackTimeKeeper, and failures surface through InboundError.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Proxy.Mono.Transport.PrxNetClient;

namespace Proxy.Mono.ClientSDK.PrxRC
{
	internal class InboundManager : IRingBufferStreamWithReadTrackingReceiver
	{
		private Task inboundManagerTask;
		private Task inboundManagerCleanupTask;
		private CancellationTokenSource inboundManagerTaskCancel;

		private InboundHandler inboundHandler;
		private InboundTaskState inboundManagerTaskState;

		private OutboundManager outboundManager;
		private PlaybackTimeKeeper timeKeeper;

		public class InboundErrorEventArgs : EventArgs
		{
			private Exception exception;

			public InboundErrorEventArgs()
			{
				this.exception = null;
			}

			public InboundErrorEventArgs(Exception Exception)
			{
				this.exception = Exception;
			}

			public Exception Exception { 
				get {
					return exception;
				}
			}
		}

		/// <summary>
		/// Raised on the inbound task's thread; when there are no subscribers, errors are dropped.
		/// </summary>
		public event EventHandler<InboundErrorEventArgs> InboundError;

		public InboundManager(OutboundManager Outbound, PlaybackTimeKeeper TimeKeeper) {
			outboundManager = Outbound;
			timeKeeper = TimeKeeper;

			inboundManagerTaskCancel = null;
			inboundManagerTask = null;
			inboundHandler = null;
			inboundManagerCleanupTask = null;
		}

		public void Start(RingBufferStreamWithReadTracking IncomingStream, PrxGraphicsDisplay Display)
		{
			try {
				Task cleanTask = null;
				lock (this) {
					cleanTask = inboundManagerCleanupTask;
				}

				// Wait for previous cleanup task to complete before we start a new session.
				if (cleanTask != null) {
					// The wait must happen outside the lock, because the continuation also locks
					// this and could never finish.
					cleanTask.Wait();
				}

				lock (this) {
					inboundManagerTaskState = new InboundTaskState(IncomingStream, Display);
					inboundManagerTaskCancel = new CancellationTokenSource();
					inboundManagerTask = new Task(InboundManagerTask, inboundManagerTaskState, inboundManagerTaskCancel.Token, TaskCreationOptions.LongRunning);

					// Runs however the task ends and resets every field, so RequestStop and
					// WaitForStop see no session and the Display reference is released.
					inboundManagerCleanupTask = inboundManagerTask.ContinueWith((arg) => {
						Debug.Log.WriteInfo(0x800000ul, "InboundManager: Task stopped");
						// Clean up after the task has completed.
						lock (this) {
							inboundManagerCleanupTask = null;
							inboundManagerTask = null;
							inboundManagerTaskCancel = null;

							if (inboundManagerTaskState != null) {
								inboundManagerTaskState.Display = null;
								inboundManagerTaskState = null;
							}
						}
					});

					// Starting inside the lock keeps the continuation's cleanup, which also locks,
					// from running before all fields are set.
					inboundManagerTask.Start();
				}

			}
			catch (Exception e)
			{
				lock (this) {
					inboundManagerCleanupTask = null;
					inboundManagerTask = null;
					inboundManagerTaskCancel = null;
					if (inboundManagerTaskState != null) {
						inboundManagerTaskState.Display = null;

					inboundManagerTaskState = null;
				}

				}

				throw e;
			}
		}	

		/// <summary>
		/// Only signals cancellation; the task keeps going while the stream still holds data.
		/// </summary>
		public void RequestStop()
		{
			lock (this) {
				if (inboundManagerTask != null) {
					inboundManagerTaskCancel.Cancel();
				}
			}
		}

		/// <summary>
		/// Waits on the task, not on the cleanup continuation, so the fields may not be cleared yet
		/// when this returns.
		/// </summary>
		public void WaitForStop()
		{
			Task t = null;
			lock (this) {
				if (inboundManagerTask == null) {
					return;
				}

				t = inboundManagerTask;
			}

			if (t != null) {
				Debug.Log.WriteInfo(0x800000ul, "InboundManager.WaitForStop: Waiting for task to stop");
				t.Wait();
				Debug.Log.WriteInfo(0x800000ul, "InboundManager.WaitForStop: Task stopped");
			}
		}

		/// <summary>
		/// Builds a new handler on the same stream and display and tells the outbound manager, so
		/// input goes out in the matching format. A mode outside the three cases keeps the old
		/// handler.
		/// </summary>
		public void SwitchMode(InboundTaskState TaskState)
		{
			switch (TaskState.CurrentMode) {

				case ScreenProtocol.DOS:
					inboundHandler = new InboundHandlerDOS(TaskState.ReadStream, TaskState.Display);
					break;

				case ScreenProtocol.UMSC:
					inboundHandler = new InboundHandlerSSP2007(TaskState.ReadStream, TaskState.Display);
					break;

				case ScreenProtocol.Windows:
					inboundHandler = new InboundHandlerWindows (TaskState.ReadStream, TaskState.Display);
					break;
			}
			outboundManager.SwitchMode(TaskState.CurrentMode);
		}

		private void InboundManagerTask(object TaskStateObj)
		{
			InboundTaskState state = null;
			try {
				Debug.Log.WriteInfo(0x800000ul, "InboundManager.InboundManagerTask start");
				state = (InboundTaskState)TaskStateObj;
				SwitchMode(state);

				timeKeeper.RendererPlaybackStarted();
				state.ReadStream.SetReceiver(this);

				// After cancellation the loop drains the stream until Length reports zero,
				// skipping PerformRenderWait so draining is not paced.
				while (!inboundManagerTaskCancel.IsCancellationRequested || (inboundManagerTaskCancel.IsCancellationRequested && state.ReadStream.Length != 0)) {
					if (!inboundManagerTaskCancel.IsCancellationRequested) {
						timeKeeper.PerformRenderWait();
					}

					ScreenProtocol currentProtocol = inboundHandler.InterpretNextCommand();
					if (state.CurrentMode != currentProtocol) {
						state.CurrentMode = currentProtocol;
						SwitchMode(state);
					}
				}
			}
			catch (EndOfStreamException e) {
				if (!inboundManagerTaskCancel.IsCancellationRequested) {
					NotifyError(e);
				}
			}
			catch (UnsupportedScreenModeError e) {
				if (timeKeeper.Enabled) {
					NotifyError(new UnsupportedRecordingFormatError());
				}
				else {
					NotifyError(e);
				}
			}
			catch (Exception e)
			{
				NotifyError(e);
			} finally {
				// The receiver registered at start is cleared on every exit path once state is
				// set.
				if (state != null) {
					state.ReadStream.ClearReceiver();
				}
			}
			Debug.Log.WriteInfo(0x800000ul, "InboundManagerTask exiting ( IsCancellationRequested={0} )", inboundManagerTaskCancel.IsCancellationRequested);
		}

		private void NotifyError(Exception Error)
		{
			if (InboundError != null) {
				InboundError(this, new InboundErrorEventArgs(Error));
			}
		}

		public void BytesRead(long CurrentPosition)
		{
			timeKeeper.UpdateRendererDataPosition(CurrentPosition);
		}
	}
}
