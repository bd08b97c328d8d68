/*
 * Turns queued media bytes and stream time stamps into a smoothly advancing playback position that
 * can be paused, resumed, sped up and seeked. QueuedBytes records, under the current stream time
 * set by ReceivedTime or ReceivedTick, the index of the last byte queued with that time.
 * UpdateRendererDataPosition reports how far the renderer has read. PerformRenderWait then holds
 * the renderer back until wall-clock time, scaled by Multiplier, reaches the time of the first
 * unread slot. A 100 ms timer advances the reported position, caps it at the next slot's time
 * stamp, raises PositionChanged and detects the end of the session.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Proxy.Mono.Utility;

namespace Proxy.Mono.ClientSDK.PrxRC
{
    /// <summary>
    /// State transitions take opLock. The slot list and the timer base fields are guarded by
    /// locking timeSlots itself, and the timer object is guarded by positionTimerSync. Event
    /// handlers run synchronously on the calling thread, in many paths while opLock is held. Pause,
    /// Resume, Stop, QueuedBytes, UpdateRendererDataPosition, PerformRenderWait and the Receive
    /// methods return at once while Enabled is false; Seek and CancelWait do not check it.
    /// </summary>
    public class PlaybackTimeKeeper
    {
        private const ulong LOG_FLAG_RENDERERDETAILS = 0x40000000UL;

        public event EventHandler<PlaybackTimeKeeperPositionChangedEventArgs> PositionChanged;
        public event EventHandler<PlaybackTimeKeeperStateChangeEventArgs> StateChanged;
        public event EventHandler EndOfSession;
        public event EventHandler SeekComplete;

        /// <summary>
        /// Maps a stream time stamp to the zero-based index of the last queued byte that carries
        /// it. Entries are appended in the order bytes are queued. The constructor logs every entry
        /// it builds, including the sentinel built in PerformRenderWait.
        /// </summary>
        private struct TimeSlotEntry
        {
            public long lastByte;
            public TimeSpan timePosition;
            public TimeSlotEntry(long LastByte, TimeSpan TimePosition)
            {
                Debug.Log.WriteDebug(LOG_FLAG_RENDERERDETAILS, "PlaybackTimeKeeper: New TimeSlotEntry {0} {1}", LastByte, TimePosition.TotalSeconds);
                lastByte = LastByte;
                timePosition = TimePosition;
            }
        }

        /// <summary>
        /// Count of bytes queued since the last reset; slot entries and ReceiveEndOfSession
        /// subtract one from it to get a zero-based byte index.
        /// </summary>
        private long streamInputPosition;
        /// <summary>
        /// Index of the final byte of the session, or -1 while no end of session has been received;
        /// the timer's end-of-session test reads it.
        /// </summary>
        private long streamLastByte;
        /// <summary>
        /// Bytes the renderer has read, taken relative to StartingBytePosition so it is on the same
        /// scale as streamInputPosition and the slot indices.
        /// </summary>
        private long rendererStreamBytesRead;
        /// <summary>
        /// Stream time stamp attached to the bytes now being queued; ReceivedTime sets it outright
        /// and ReceivedTick adds to it.
        /// </summary>
        private TimeSpan streamInputCurrentTime;
        /// <summary>
        /// Last time stamp known to have been rendered, or TimeSpan.MinValue when there is none
        /// yet; it is passed to PositionChanged listeners.
        /// </summary>
        private TimeSpan rendererLastRenderedPosition;
        /// <summary>
        /// Position reported to listeners; the timer advances it, and seeks set it to their target.
        /// </summary>
        private TimeSpan virtualizedPosition;
        /// <summary>
        /// Together with timerStartTimerPosition, forms the base from which elapsed wall-clock time
        /// is measured; each timer start, speed change and seek completion rebases both to now and
        /// to virtualizedPosition.
        /// </summary>
        private DateTime timerStartTime;
        private TimeSpan timerStartTimerPosition;
        /// <summary>
        /// Pending time slots, oldest first; the list instance also serves as the lock for the
        /// slots and the timing fields.
        /// </summary>
        private List<TimeSlotEntry> timeSlots;
        private Timer positionTimer;
        /// <summary>
        /// Guards creating and disposing positionTimer, and keeps timer callbacks from overlapping.
        /// </summary>
        private object positionTimerSync = new object();
        private DateTime positionTimerLastSignal;
        /// <summary>
        /// Session length; it stays zero until ReceivedSessionLength supplies a nonzero value, and
        /// the end-of-session test compares virtualizedPosition against it.
        /// </summary>
        private TimeSpan endingTimePosition;
        private PlaybackTimeKeeperStateEnum currentState;
        /// <summary>
        /// Auto-reset: a Set from CancelWait releases one waiting PerformRenderWait early, or stays
        /// signaled until the next such wait if none is pending.
        /// </summary>
        private EventWaitHandle waitCancelEvent;
        /// <summary>
        /// Manual-reset and initially signaled, so PerformRenderWait blocks only after a Pause, or
        /// a seek that finishes back in Paused, resets it.
        /// </summary>
        private EventWaitHandle waitPlaybackResumeEvent;
        /// <summary>
        /// Auto-reset signal from UpdateRendererDataPosition that wakes
        /// WaitForRendererToConsumeData to check the renderer's byte count again.
        /// </summary>
        private EventWaitHandle updatedRendererDataPosition;
        /// <summary>
        /// Seek target; stateBeforeSeek holds the state to return to when the seek completes.
        /// </summary>
        private TimeSpan pendingSeekPosition;
        private PlaybackTimeKeeperStateEnum stateBeforeSeek;
        private long startingBytePosition;
        private bool enabled;
        /// <summary>
        /// seekCheckPointWasReceived means a medium start has arrived during the seek, and
        /// timeAfterSeekCheckPointWasReceived means a time stamp at or before the target arrived
        /// after it. Both must be true before the stream time reaching the target completes the
        /// seek.
        /// </summary>
        private bool seekCheckPointWasReceived;
        private bool timeAfterSeekCheckPointWasReceived;
        /// <summary>
        /// Serializes the state-changing public operations.
        /// </summary>
        private object opLock;
        /// <summary>
        /// Unscaled timer position at the previous tick; the difference to the current one, times
        /// multiplier, is how far the position steps.
        /// </summary>
        private TimeSpan lastRealPosition;
        /// <summary>
        /// Playback speed factor; 1 is normal speed.
        /// </summary>
        private double multiplier;

        public PlaybackTimeKeeper()
        {
            opLock = new object();

            this.streamInputPosition = 0;
            this.rendererStreamBytesRead = 0;
            this.streamInputCurrentTime = TimeSpan.Zero;
            this.timeSlots = new List<TimeSlotEntry>();

            this.rendererLastRenderedPosition = TimeSpan.MinValue;

            this.streamLastByte = -1;
            this.multiplier = 1;

            this.waitCancelEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
            this.waitPlaybackResumeEvent = new EventWaitHandle(true, EventResetMode.ManualReset);
            this.updatedRendererDataPosition = new EventWaitHandle(false, EventResetMode.AutoReset);
            this.enabled = false;
            this.seekCheckPointWasReceived = false;
            this.timeAfterSeekCheckPointWasReceived = false;

            currentState = PlaybackTimeKeeperStateEnum.Stopped;
            timerStartTime = DateTime.MinValue;
        }

        public PlaybackTimeKeeperStateEnum State
        {
            get
            {
                return currentState;
            }
        }

        /// <summary>
        /// Base subtracted from each absolute position passed to UpdateRendererDataPosition.
        /// </summary>
        public long StartingBytePosition
        {
            get
            {
                return startingBytePosition;
            }
            set
            {
                startingBytePosition = value;
            }
        }

        /// <summary>
        /// Enabling never starts the timer; it only zeroes the position when no timer exists.
        /// Disabling disposes the timer, so the position stops moving until something starts it
        /// again.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;
                lock (positionTimerSync)
                {
                    if (enabled)
                    {
                        if (positionTimer == null)
                        {
                            positionTimerLastSignal = DateTime.MinValue;
                            virtualizedPosition = TimeSpan.Zero;
                        }
                    }
                    else
                    {
                        if (positionTimer != null)
                        {
                            positionTimer.Dispose();
                            positionTimer = null;
                        }
                    }
                }
            }
        }

        public double Multiplier
        {
            get
            {
                return multiplier;
            }
            set
            {
                lock (timeSlots)
                {
                    // Rebasing to now and to the current position keeps time already played from
                    // being rescaled. At 10 s, a change to 2 makes a slot at 12 s due after (12 −
                    // 10) / 2 = 1 s of wall-clock time. Setting the same value only logs.
                    if (multiplier != value)
                    {
                        // Change the start time so that we do not lose time when reaping
                        // the new multiplier.

                        timerStartTime = DateTime.Now;
                        timerStartTimerPosition = virtualizedPosition;
                        lastRealPosition = timerStartTimerPosition;

                        multiplier = value;
                    }
                    Debug.Log.WriteInfo(LOG_FLAG_RENDERERDETAILS, "Speed change {0}, timerStartTime={1}, timerStartTimerPosition={2}", this.multiplier, this.timerStartTime, this.timerStartTimerPosition);
                }
            }
        }

        /// <summary>
        /// From Playing, stops the timer and resets the resume event, so the next PerformRenderWait
        /// blocks until Resume. From Stopped it only clears slots and counters, and the state stays
        /// Stopped. From Paused or Seeking it does nothing.
        /// </summary>
        public void Pause()
        {
            if (!this.Enabled)
            {
                return;
            }

            lock (opLock)
            {
                if (currentState == PlaybackTimeKeeperStateEnum.Playing)
                {
                    StopPositionTimer();
                    UpdateState(PlaybackTimeKeeperStateEnum.Paused);

                    waitPlaybackResumeEvent.Reset();
                }
                else if (currentState == PlaybackTimeKeeperStateEnum.Stopped)
                {
                    lock (timeSlots)
                    {
                        timeSlots.Clear();

                        positionTimerLastSignal = DateTime.MinValue;
                        virtualizedPosition = TimeSpan.Zero;
                        streamInputPosition = 0;
                        rendererStreamBytesRead = 0;
                        streamInputCurrentTime = TimeSpan.Zero;
                        rendererLastRenderedPosition = TimeSpan.MinValue;
                        streamLastByte = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Lets a PerformRenderWait that is waiting for a slot's due time return without updating
        /// rendererLastRenderedPosition.
        /// </summary>
        public void CancelWait()
        {
            Debug.Log.WriteDebug(LOG_FLAG_RENDERERDETAILS, "PlaybackTimeKeeper.Cancel");

            waitCancelEvent.Set();
        }

        /// <summary>
        /// From Paused, restarts the timer, moves to Playing and signals the resume event to
        /// release a blocked PerformRenderWait. From Stopped it only clears slots and counters, and
        /// the state stays Stopped; ReceivedMediumStart is what moves a stopped keeper to Playing.
        /// </summary>
        public void Resume()
        {
            if (!this.Enabled)
            {
                return;
            }

            lock (opLock)
            {
                Debug.Log.WriteDebug(LOG_FLAG_RENDERERDETAILS, "PlaybackTimeKeeper.Resume from {0}", currentState.ToString());

                if (currentState == PlaybackTimeKeeperStateEnum.Paused)
                {
                    // StartPositionTimer rebases at the current virtualizedPosition, so time spent
                    // paused is not counted.
                    StartPositionTimer();
                    positionTimerLastSignal = DateTime.MinValue;

                    UpdateState(PlaybackTimeKeeperStateEnum.Playing);

                    waitPlaybackResumeEvent.Set();
                }
                else if (currentState == PlaybackTimeKeeperStateEnum.Stopped)
                {
                    lock (timeSlots)
                    {
                        timeSlots.Clear();

                        positionTimerLastSignal = DateTime.MinValue;
                        virtualizedPosition = TimeSpan.Zero;
                        streamInputPosition = 0;
                        rendererStreamBytesRead = 0;
                        streamInputCurrentTime = TimeSpan.Zero;
                        rendererLastRenderedPosition = TimeSpan.MinValue;
                        streamLastByte = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Stops only a Playing or Seeking keeper; a Paused one keeps its state. The timer's
        /// end-of-session handling also calls this.
        /// </summary>
        public void Stop()
        {
            if (!this.Enabled)
            {
                return;
            }

            lock (opLock)
            {
                if (currentState == PlaybackTimeKeeperStateEnum.Playing || currentState == PlaybackTimeKeeperStateEnum.Seeking)
                {
                    UpdateState(PlaybackTimeKeeperStateEnum.Stopped);
                    StopPositionTimer();
                }
            }
        }

        /// <summary>
        /// Marks the start of new media data. During a seek it discards slots and counters, jumps
        /// the position to the seek target, sets the checkpoint flag and restarts the timer from
        /// there. From Stopped it starts the timer from the current position and moves to Playing.
        /// From Playing or Paused it clears slots and byte counters but keeps the stream time and
        /// the position.
        /// </summary>
        public void ReceivedMediumStart()
        {
            if (!this.Enabled)
            {
                return;
            }

            Debug.Log.WriteDebug(LOG_FLAG_RENDERERDETAILS, "PlaybackTimeKeeper.ReceivedMediumStart");

            lock(this.opLock)
            {
                if (currentState == PlaybackTimeKeeperStateEnum.Seeking)
                {
                    StopPositionTimer();

                    lock (timeSlots)
                    {
                        timeSlots.Clear();

                        positionTimerLastSignal = DateTime.MinValue;
                        virtualizedPosition = pendingSeekPosition;
                        streamInputPosition = 0;
                        rendererStreamBytesRead = 0;
                        streamInputCurrentTime = TimeSpan.Zero;
                        rendererLastRenderedPosition = TimeSpan.MinValue;
                        streamLastByte = -1;

                        // A time stamp at or before the target must still arrive, as checked in
                        // ReceivedTime, before the seek can complete.
                        seekCheckPointWasReceived = true;
                        timeAfterSeekCheckPointWasReceived = false;

                    }
                    StartPositionTimer();
                }
                else if (currentState == PlaybackTimeKeeperStateEnum.Stopped)
                {
                    StartPositionTimer();
                    UpdateState(PlaybackTimeKeeperStateEnum.Playing);
                }
                else
                {
                    lock (timeSlots)
                    {
                        timeSlots.Clear();

                        streamInputPosition = 0;
                        rendererStreamBytesRead = 0;
                        rendererLastRenderedPosition = TimeSpan.MinValue;
                        streamLastByte = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Starts a seek to NewPosition seconds. A stopped keeper is first reset and put in Paused,
        /// so it returns to Paused once the seek completes. A repeated seek keeps the state from
        /// before the first one. The seek completes in QueuedBytes, ReceivedTime, ReceivedTick or
        /// the timer's end-of-session path.
        /// </summary>
        public void Seek(double NewPosition)
        {
            lock (this.opLock)
            {
                Debug.Log.WriteDebug(LOG_FLAG_RENDERERDETAILS, "PlaybackTimeKeeper.Seek");

                if (currentState == PlaybackTimeKeeperStateEnum.Stopped)
                {
                    lock (timeSlots)
                    {
                        timeSlots.Clear();

                        positionTimerLastSignal = DateTime.MinValue;
                        virtualizedPosition = TimeSpan.Zero;
                        streamInputPosition = 0;
                        rendererStreamBytesRead = 0;
                        streamInputCurrentTime = TimeSpan.Zero;
                        rendererLastRenderedPosition = TimeSpan.MinValue;
                        streamLastByte = -1;
                        // Assigned directly, so no StateChanged is raised for this step.
                        currentState = PlaybackTimeKeeperStateEnum.Paused;
                    }
                }

                pendingSeekPosition = TimeSpan.FromSeconds(NewPosition);

                if (currentState != PlaybackTimeKeeperStateEnum.Seeking)
                {
                    stateBeforeSeek = currentState;
                    if (stateBeforeSeek == PlaybackTimeKeeperStateEnum.Paused)
                    {
                        // Opens the resume event while seeking from Paused, so PerformRenderWait
                        // lets data through; completion resets it again.
                        waitPlaybackResumeEvent.Set();
                    }
                }

                lock(timeSlots)
                {
                    // Seeking to the position already held needs no medium start: both flags are
                    // set, so completion waits only for the stream time to reach the target.
                    // Otherwise both are cleared, and ReceivedMediumStart must come first.
                    if (virtualizedPosition == pendingSeekPosition)
                    {
                        seekCheckPointWasReceived = true;
                        timeAfterSeekCheckPointWasReceived = true;
                    }
                    else
                    {
                        seekCheckPointWasReceived = false;
                        timeAfterSeekCheckPointWasReceived = false;
                    }
                }

                UpdateState(PlaybackTimeKeeperStateEnum.Seeking);
                // A pending render wait is cancelled so it does not keep sleeping toward a due
                // time from before the seek; PerformRenderWait does not wait at all while Seeking.
                CancelWait();
                // Restarting rebases the timer at the current position, so the reported position
                // keeps moving during the seek.
                StartPositionTimer();

            }
        }

        /// <summary>
        /// Records that NumberOfBytes more bytes carrying the current stream time were queued. At
        /// stream time 1 s, queuing 500 bytes and then 300 bytes gives one slot (799, 1 s); after a
        /// tick to 1.5 s, 200 more bytes add the slot (999, 1.5 s).
        /// </summary>
        public void QueuedBytes(int NumberOfBytes)
        {
            if (!this.Enabled)
            {
                return;
            }

            streamInputPosition += NumberOfBytes;

            Debug.Log.WriteDebug(LOG_FLAG_RENDERERDETAILS, "PlaybackTimeKeeper.QueuedBytes: NumberOfBytes={0}, streamInputPosition={1}, streamInputCurrentTime={2}sec",
                NumberOfBytes, this.streamInputPosition, this.streamInputCurrentTime.TotalSeconds);

            lock (timeSlots)
            {
                // Bytes sharing the last slot's time stamp extend that slot instead of adding one.
                // The struct is copied out, changed and written back because indexing a List
                // returns a copy.
                if ((timeSlots.Count > 0) && (timeSlots[timeSlots.Count-1].timePosition == streamInputCurrentTime))
                {
                    TimeSlotEntry tse = timeSlots[timeSlots.Count - 1];
                    tse.lastByte = streamInputPosition - 1;
                    timeSlots[timeSlots.Count - 1] = tse;
                }
                else
                {
                    timeSlots.Add(new TimeSlotEntry(streamInputPosition - 1, streamInputCurrentTime));
                }
            }

            // Completes the seek here when both flags already hold and the data being queued is at
            // or past the target.
            if ((this.currentState == PlaybackTimeKeeperStateEnum.Seeking) &&
                (this.seekCheckPointWasReceived == true) &&
                (this.timeAfterSeekCheckPointWasReceived == true) &&
                (this.streamInputCurrentTime >= this.pendingSeekPosition))
            {
                Debug.Log.WriteInfo(LOG_FLAG_RENDERERDETAILS, "PlaybackTimeKeeper.ReceivedTime: Seek to {0}sec is completed.", this.pendingSeekPosition.TotalSeconds);

                this.virtualizedPosition = this.pendingSeekPosition;

                // Wait for the player to catch up with this start position as far as queueing is concerned.  Its probably already caught up.


                WaitForRendererToConsumeData(this.streamInputPosition, TimeSpan.FromSeconds(1));

                // The preceding wait gives the renderer up to one second to read everything queued
                // before listeners see the target position.
                NotifyPositionChanged(rendererLastRenderedPosition, this.virtualizedPosition);

                // Returning to Paused closes the resume event and stops the timer, so the position
                // stays at the target.
                if (this.stateBeforeSeek == PlaybackTimeKeeperStateEnum.Paused)
                {
                    // if we were paused before the seek, then we don't want there to be
                    // a playback position change.

                    this.waitPlaybackResumeEvent.Reset();

                    StopPositionTimer();



                }

                // Rebases so the timer and PerformRenderWait measure from the target position.
                lock (timeSlots)
                {
                    this.timerStartTime = DateTime.Now;
                    this.timerStartTimerPosition = this.virtualizedPosition;
                    this.lastRealPosition = this.timerStartTimerPosition;

                }

                // The state is restored before NotifySeekComplete, so SeekComplete handlers see
                // it.
                UpdateState(this.stateBeforeSeek);

                NotifySeekComplete();
            }
        }

        /// <summary>
        /// Sets the stream time to an absolute millisecond value and drives the seek checkpoint
        /// logic. For a seek to 30 s after a medium start: 29500 sets the after-checkpoint flag
        /// without completing, and 30000 sets it and completes in the same call. If 31000 is the
        /// first stamp instead, it clears the checkpoint, so another medium start is needed.
        /// </summary>
        public void ReceivedTime(uint Milliseconds)
        {
            if (!this.Enabled)
            {
                return;
            }

            this.streamInputCurrentTime = TimeSpan.FromMilliseconds(Milliseconds);

            Debug.Log.WriteInfo(LOG_FLAG_RENDERERDETAILS, "PlaybackTimeKeeper.ReceivedTime: Got: {0}ms, streamInputCurrentTime: {1}sec",
                Milliseconds, this.streamInputCurrentTime.TotalSeconds);

            if ((currentState == PlaybackTimeKeeperStateEnum.Seeking) && (seekCheckPointWasReceived == true))
            {
                // Only the first time stamp after the medium start is judged here.
                if (timeAfterSeekCheckPointWasReceived == false)
                {
                    if (streamInputCurrentTime <= pendingSeekPosition)
                    {
                        Debug.Log.WriteInfo(LOG_FLAG_RENDERERDETAILS, "PlaybackTimeKeeper.ReceivedTime: Got time before seeking point.");
                        timeAfterSeekCheckPointWasReceived = true;
                    }
                    else
                    {
                        Debug.Log.WriteInfo(LOG_FLAG_RENDERERDETAILS, "PlaybackTimeKeeper.ReceivedTime: Got time after seeking point. Resetting seekCheckPointWasReceived.");
                        seekCheckPointWasReceived = false;
                    }
                }

                // The completion steps follow those in QueuedBytes; here
                // rendererLastRenderedPosition takes the stream time after PositionChanged has
                // been raised.
                if (timeAfterSeekCheckPointWasReceived == true && streamInputCurrentTime >= pendingSeekPosition)
                {
                    Debug.Log.WriteInfo(LOG_FLAG_RENDERERDETAILS, "PlaybackTimeKeeper.ReceivedTime: Seek to {0}sec is completed.", this.pendingSeekPosition.TotalSeconds);

                    this.virtualizedPosition = this.pendingSeekPosition;

                    // Wait for the player to catch up with this start position as far as queueing is concerned.  Its probably already caught up.

                    WaitForRendererToConsumeData(this.streamInputPosition, TimeSpan.FromSeconds(1));

                    NotifyPositionChanged(rendererLastRenderedPosition, this.virtualizedPosition);

                    Debug.Log.WriteDebug("PlaybackTimeKeeper.ReceivedTime: rendererLastRenderedPosition={0}", this.rendererLastRenderedPosition);
                    rendererLastRenderedPosition = this.streamInputCurrentTime;
                    
                    if (stateBeforeSeek == PlaybackTimeKeeperStateEnum.Paused)
                    {
                        // if we were paused before the seek, then we don't want there to be
                        // a playback position change.

                        this.waitPlaybackResumeEvent.Reset();

                        StopPositionTimer();
                    }

                    lock (timeSlots)
                    {
                        this.timerStartTime = DateTime.Now;
                        this.timerStartTimerPosition = this.virtualizedPosition;
                        this.lastRealPosition = this.timerStartTimerPosition;
                    }

                    UpdateState(stateBeforeSeek);

                    NotifySeekComplete();

                }
            }
        }

        /// <summary>
        /// Advances the stream time by DeltaHundreths hundredths of a second; for example, 50 adds
        /// 500 ms. It completes a pending seek when both flags are set and the new time reaches the
        /// target.
        /// </summary>
        public void ReceivedTick(uint DeltaHundreths)
        {
            if (!this.Enabled)
            {
                return;
            }

            streamInputCurrentTime = streamInputCurrentTime.Add(TimeSpan.FromMilliseconds(DeltaHundreths * 10u));

            Debug.Log.WriteInfo(LOG_FLAG_RENDERERDETAILS, "PlaybackTimeKeeper.ReceivedTick: Got: {0}ms, streamInputCurrentTime: {1}sec",
                DeltaHundreths*10u, this.streamInputCurrentTime.TotalSeconds);

            if ((this.currentState == PlaybackTimeKeeperStateEnum.Seeking) &&
                (this.seekCheckPointWasReceived == true) && 
                (this.timeAfterSeekCheckPointWasReceived == true) && 
                (this.streamInputCurrentTime >= this.pendingSeekPosition))
            {
                Debug.Log.WriteInfo(LOG_FLAG_RENDERERDETAILS, "PlaybackTimeKeeper.ReceivedTick: Seek to {0}sec is completed.", this.pendingSeekPosition.TotalSeconds);

                this.virtualizedPosition = this.pendingSeekPosition;
                // Here rendererLastRenderedPosition is set before the wait and before
                // PositionChanged is raised.
                this.rendererLastRenderedPosition = this.streamInputCurrentTime;
                // Wait for the player to catch up with this start position as far as queueing is concerned.  Its probably already caught up.

                WaitForRendererToConsumeData(this.streamInputPosition, TimeSpan.FromSeconds(1));

                Debug.Log.WriteDebug("PlaybackTimeKeeper.ReceivedTick: rendererLastRenderedPosition={0}", this.rendererLastRenderedPosition);


                NotifyPositionChanged(rendererLastRenderedPosition, this.virtualizedPosition);

                if (this.stateBeforeSeek == PlaybackTimeKeeperStateEnum.Paused)
                {
                    // if we were paused before the seek, then we don't want there to be
                    // a playback position change.

                    this.waitPlaybackResumeEvent.Reset();

                    StopPositionTimer();

                }

                lock (timeSlots)
                {
                    this.timerStartTime = DateTime.Now;
                    this.timerStartTimerPosition = this.virtualizedPosition;
                    this.lastRealPosition = this.timerStartTimerPosition;

                }

                UpdateState(this.stateBeforeSeek);

                NotifySeekComplete();
            }
        }

        public void ReceivedSessionLength(uint SessionLengthMilliseconds)
        {
            if (!this.Enabled)
            {
                return;
            }
            // The first nonzero session length is kept and later values are ignored; nothing in
            // this class resets it.
            if (endingTimePosition == TimeSpan.Zero)
            {
                endingTimePosition = TimeSpan.FromMilliseconds(SessionLengthMilliseconds);
            }

            Debug.Log.WriteDebug(LOG_FLAG_RENDERERDETAILS, "PlaybackTimeKeeper.ReceivedSessionLength: endingTimePosition={0}", endingTimePosition.TotalMilliseconds);
        }

        public void ReceiveEndOfSession()
        {
            if (!this.Enabled)
            {
                return;
            }

            // Index of the last queued byte: 999 after 1000 bytes. With nothing queued it becomes
            // -1, the same value that means no end was received.
            streamLastByte = streamInputPosition - 1;
            Debug.Log.WriteDebug(LOG_FLAG_RENDERERDETAILS, "PlaybackTimeKeeper.ReceiveEndOfSession: streamLastByte={0}", this.streamLastByte);
        }

        public void RendererPlaybackStarted()
        {
            if (!this.Enabled)
            {
                return;
            }

        }

        public void UpdateRendererDataPosition(long Position)
        {
            if (!this.Enabled)
            {
                return;
            }

            // Position is absolute; subtracting StartingBytePosition puts it on the queued-byte
            // scale, and the signal wakes WaitForRendererToConsumeData.
            this.rendererStreamBytesRead = Position - this.StartingBytePosition;

            this.updatedRendererDataPosition.Set();
        }

        /// <summary>
        /// Blocks until the renderer has read StreamInputPositionToWaitFor bytes or Timeout has
        /// passed in total, checking again on every renderer update. It returns the same way on
        /// timeout as on success, so callers go on either way. A target of zero returns at once.
        /// </summary>
        private void WaitForRendererToConsumeData(long StreamInputPositionToWaitFor, TimeSpan Timeout)
        {
            Debug.Log.WriteInfo(LOG_FLAG_RENDERERDETAILS, "PlaybackTimeKeeper.WaitForRendererToConsumeData: Waiting for {0}bytes to render, timeout: {1}sec", StreamInputPositionToWaitFor, Timeout.TotalSeconds);

            if (StreamInputPositionToWaitFor == 0 || this.rendererStreamBytesRead >= StreamInputPositionToWaitFor)
            {
                Debug.Log.WriteInfo(LOG_FLAG_RENDERERDETAILS, "PlaybackTimeKeeper.WaitForRendererToConsumeData: Done waiting (nothing to wait for)");
                return;
            }

            DateTime start = DateTime.Now;

            // waiting till data is rendered or till Timeout sec has elapsed.
            do
            {
                this.updatedRendererDataPosition.WaitOne(Timeout);
            } while (this.rendererStreamBytesRead < StreamInputPositionToWaitFor && (DateTime.Now - start) < Timeout);

            Debug.Log.WriteInfo(LOG_FLAG_RENDERERDETAILS, "PlaybackTimeKeeper.WaitForRendererToConsumeData: Done waiting");
        }

        /// <summary>
        /// Paces the renderer. It first blocks while paused, then drops slots the renderer has
        /// fully read, takes the first unread one and waits, cancelably, until that slot's due
        /// time. It returns immediately when no slot is pending.
        /// </summary>
        public void PerformRenderWait()
        {
            if (!this.Enabled)
            {
                return;
            }

            waitPlaybackResumeEvent.WaitOne();

            Debug.Log.WriteDebug(LOG_FLAG_RENDERERDETAILS, "PlaybackTimeKeeper.PerformRenderWait");

            // A time of MinValue marks that no slot was found.
            TimeSlotEntry tse = new TimeSlotEntry(0, TimeSpan.MinValue);

            TimeSpan waitTimeRaw = TimeSpan.MinValue;

            TimeSpan elapsedTime;
            TimeSpan realTimerPosition;
            TimeSpan timeToEnd;

            lock (timeSlots)
            {
                elapsedTime = DateTime.Now - this.timerStartTime;
                realTimerPosition = elapsedTime + this.timerStartTimerPosition;
                timeToEnd = this.endingTimePosition - realTimerPosition;

                while (timeSlots.Count > 0)
                {
                    Debug.Log.WriteDebug(LOG_FLAG_RENDERERDETAILS, "PlaybackTimeKeeper.PerformRenderWait: Checking time slot: lastByte={0} timePosition={1} virtualizedPosition={2} rendererStreamBytesRead={3} streamLastByte={4}",
                        timeSlots[0].lastByte, timeSlots[0].timePosition.TotalSeconds, virtualizedPosition.TotalSeconds, rendererStreamBytesRead, streamLastByte);

                    // A slot is kept while the renderer has read fewer bytes than its last index;
                    // slots before it are dropped for good.
                    if (rendererStreamBytesRead < timeSlots[0].lastByte)
                    {
                        tse = timeSlots[0];

                        // With base 10 s, elapsed 0.4 s, the first unread slot at 12 s and
                        // multiplier 2, waitTimeRaw = (12 − 10) / 2 = 1 s and the wait below is 1
                        // − 0.4 = 0.6 s, that is 600 ms.
                        waitTimeRaw = TimeSpan.FromMilliseconds((tse.timePosition.TotalMilliseconds - this.timerStartTimerPosition.TotalMilliseconds) / this.multiplier);
                        break;
                    }
                    else
                    {
                        // Remove all entries from the front until we find an entry that hasn't been rendered
                        // NOTE: This assumes that the playback time stamps and positions are queued in the same order

                        timeSlots.RemoveAt(0);
                    }
                }

            }

            if (tse.timePosition != TimeSpan.MinValue)
            {
                int WaitResult = -1;

                // Calculate amount of time to wait, and wait that much time.
                TimeSpan waitTime = waitTimeRaw - elapsedTime;

                // No wait happens while Seeking or when the wait is 100 ms or less, which also
                // covers slots already overdue with a negative wait.
                if ((this.currentState != PlaybackTimeKeeperStateEnum.Seeking) && (waitTime.TotalMilliseconds > 100))
                {
                    Debug.Log.WriteInfo(LOG_FLAG_RENDERERDETAILS, "PlaybackTimeKeeper.PerformRenderWait: waiting before rendering lastByte={0} timePosition={1} realTimePosition={2} timeToEnd={3} waitTime={4}",
                        tse.lastByte, tse.timePosition, realTimerPosition, timeToEnd, waitTime);
                    WaitResult = WaitHandle.WaitAny(new WaitHandle[] { waitCancelEvent }, (int)waitTime.TotalMilliseconds);
                }
                else
                {
                    Debug.Log.WriteInfo(LOG_FLAG_RENDERERDETAILS, "PlaybackTimeKeeper.PerformRenderWait: not waiting lastByte={0} timePosition={1} difference={2}",
                        tse.lastByte, tse.timePosition, waitTime);
                }

                // WaitAny returns index 0 when waitCancelEvent fired and WaitTimeout when the due
                // time passed; after a cancel the rendered position is not updated.
                if (WaitResult == 0)
                {
                    Debug.Log.WriteDebug(LOG_FLAG_RENDERERDETAILS, "PlaybackTimeKeeper.PerformRenderWait: Wait was canceled");
                    return;
                }
                Debug.Log.WriteInfo(LOG_FLAG_RENDERERDETAILS, "PlaybackTimeKeeper.PerformRenderWait: waiting done");

                // During a seek the rendered position is left for seek completion to set.
                if (currentState != PlaybackTimeKeeperStateEnum.Seeking)
                {
                    rendererLastRenderedPosition = tse.timePosition;
                }

                Debug.Log.WriteDebug(LOG_FLAG_RENDERERDETAILS, "PlaybackTimeKeeper.PerformRenderWait: rendererLastRenderedPosition={0}", this.rendererLastRenderedPosition);
            }
        }

        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe between the null check and the
        /// call cannot lead to a null invocation.
        /// </summary>
        private void NotifyPositionChanged(TimeSpan LastRenderedPosition, TimeSpan VirtualizedPosition)
        {
            EventHandler<PlaybackTimeKeeperPositionChangedEventArgs> ev = this.PositionChanged;
            if (ev != null)
            {
                Debug.Log.WriteInfo(LOG_FLAG_RENDERERDETAILS, "NotifyPositionChanged {0}", VirtualizedPosition.TotalSeconds);
                ev(this, new PlaybackTimeKeeperPositionChangedEventArgs(LastRenderedPosition, VirtualizedPosition));
            }
        }

        private void NotifyStateChanged(PlaybackTimeKeeperStateEnum NewState)
        {
            EventHandler<PlaybackTimeKeeperStateChangeEventArgs> ev = this.StateChanged;
            if (ev != null)
            {
                ev(this, new PlaybackTimeKeeperStateChangeEventArgs(NewState));
            }
        }

        private void NotifyEndOfSession()
        {
            EventHandler ev = this.EndOfSession;
            if (ev != null)
            {
                ev(this, null);
            }
        }

        private void NotifySeekComplete()
        {
            Debug.Log.WriteDebug(LOG_FLAG_RENDERERDETAILS, "PlaybackTimeKeeper.NotifySeekComplete");

            EventHandler ev = this.SeekComplete;
            if (ev != null)
            {
                ev(this, null);
            }
        }

        /// <summary>
        /// Runs on the timer's thread-pool callback. It steps the position by elapsed wall-clock
        /// time times multiplier, bounded by the slot after the one the renderer is in, reports it,
        /// then checks for end of session.
        /// </summary>
        private void OnPositionTimerElapsed(Object sender)
        {
            // If a previous tick or a timer start or stop still holds the lock, this tick is
            // skipped rather than queued.
            if (!Monitor.TryEnter(positionTimerSync))
            {
                return;
            }

            bool shouldEnd = false;
            bool notifyEnd = false;

            try
            {
                TimeSpan currentPosition;

                lock (timeSlots)
                {
                    currentPosition = DateTime.Now - timerStartTime + timerStartTimerPosition;

                    // Ticks 100 ms apart at multiplier 2 give a 200 ms step.
                    TimeSpan stepSize = TimeSpan.FromMilliseconds( currentPosition.TotalMilliseconds*multiplier - lastRealPosition.TotalMilliseconds*multiplier);

                    bool slotFound = false;

                    TimeSpan windowStart;

                    for (int i = 0; i < timeSlots.Count; i++)
                    {
                        if (rendererStreamBytesRead <= timeSlots[i].lastByte)
                        {
                            TimeSlotEntry tse;

                            // At position 5.0 s with a 0.2 s step and the next slot at 5.1 s,
                            // windowStart = min(5.1, 5.2) = 5.1, so the position becomes 5.1 s;
                            // had it already been 5.3 s, Max keeps 5.3 s. When there is no later
                            // slot, the current slot's time is the bound.
                            if ((timeSlots.Count > i + 1))
                            {
                                tse = timeSlots[i + 1];
                                windowStart = TimeSpan.FromMilliseconds(Math.Min(tse.timePosition.TotalMilliseconds, (virtualizedPosition + stepSize).TotalMilliseconds));
                            }
                            else
                            {
                                tse = timeSlots[i];
                                windowStart = TimeSpan.FromMilliseconds(Math.Min(tse.timePosition.TotalMilliseconds, (virtualizedPosition + stepSize).TotalMilliseconds));
                            }

                            this.virtualizedPosition = TimeSpan.FromMilliseconds(Math.Max(this.virtualizedPosition.TotalMilliseconds, windowStart.TotalMilliseconds));

                            Debug.Log.WriteInfo(LOG_FLAG_RENDERERDETAILS, "PlaybackTimeKeeper.Elapsed: Found slot position={0} multiplier={1}", virtualizedPosition, this.multiplier);                            

                            slotFound = true;

                            break;
                        }
                    }

                    // With no unread slot, the position runs freely by the full step.
                    if (!slotFound)
                    {
                        Debug.Log.WriteInfo(LOG_FLAG_RENDERERDETAILS, "PlaybackTimeKeeper.Elapsed: No slots, using real position={0} lastRealPosition={1} multiplier={2}", currentPosition, lastRealPosition, this.multiplier); 
                       
                        virtualizedPosition += stepSize;

                    }

                }

                // Timer ticks report TimeSpan.Zero as the rendered position.
                NotifyPositionChanged(TimeSpan.Zero, this.virtualizedPosition);

                lastRealPosition = currentPosition;

                long lastStreamByte = streamLastByte;

                // The session ends when the renderer has read through the known last byte and the
                // position reaches the session length. It also ends when no end was received, no
                // bytes are queued since the last reset, and the position reaches the length.
                if (((lastStreamByte > 0) && (rendererStreamBytesRead >= lastStreamByte) && (virtualizedPosition >= endingTimePosition)) ||
                    ((lastStreamByte == -1) && (streamInputPosition == 0) && (virtualizedPosition >= endingTimePosition)))
                {
                    Debug.Log.WriteDebug(LOG_FLAG_RENDERERDETAILS, "PlaybackTimeKeeper.Elapsed: PlaybackTimeKeeper.Elapsed: At end of session");

                    // A seek still pending at the end completes at its target before EndOfSession
                    // is raised.
                    if (currentState == PlaybackTimeKeeperStateEnum.Seeking)
                    {
                        this.virtualizedPosition = pendingSeekPosition;
                        NotifyPositionChanged(rendererLastRenderedPosition, virtualizedPosition);
                        Debug.Log.WriteDebug(LOG_FLAG_RENDERERDETAILS, "PlaybackTimeKeeper.ReceiveEndOfSession: At end of session");

                        NotifySeekComplete();

                    }

                    shouldEnd = true;
                    notifyEnd = true;
                }

            }
            catch (Exception ex)
            {
                // An exception stops the keeper without raising EndOfSession.
                Debug.Log.WriteError(LOG_FLAG_RENDERERDETAILS, "PlaybackTimeKeeper.Elapsed: Exception: {0}", ex.InnerException == null ? ex.Message : ex.InnerException.Message);
                shouldEnd = true;
            }
            finally
            {
                Monitor.Exit(positionTimerSync);
            }

            // Stop is called only after positionTimerSync is released. Stop takes opLock, while
            // Pause and others hold opLock when StopPositionTimer takes positionTimerSync, so
            // taking the two locks in the reverse order here could deadlock.
            try
            {
                if (shouldEnd)
                {
                    Stop();

                    if (notifyEnd)
                    {
                        NotifyEndOfSession();
                    }
                }
            }
            catch(Exception ex)
            {
                Debug.Log.WriteError(LOG_FLAG_RENDERERDETAILS, "PlaybackTimeKeeper.Elapsed: Exception when stopping: {0}", ex.InnerException == null ? ex.Message : ex.InnerException.Message);
            }
        }

        /// <summary>
        /// Rebases at virtualizedPosition and replaces any existing timer; the first tick fires
        /// after 50 ms and later ones every 100 ms.
        /// </summary>
        private void StartPositionTimer()
        {
            lock (timeSlots)
            {
                this.timerStartTime = DateTime.Now;
                this.timerStartTimerPosition = this.virtualizedPosition;
                this.lastRealPosition = this.timerStartTimerPosition;
            }

            Debug.Log.WriteDebug(LOG_FLAG_RENDERERDETAILS, "StartPositionTimer: start={0} position={1}", this.timerStartTime, this.timerStartTimerPosition);

            lock (positionTimerSync)
            {
                if (this.positionTimer != null)
                {
                    this.positionTimer.Dispose();
                    this.positionTimer = null;
                }

                this.positionTimer = new Timer(OnPositionTimerElapsed, null, 50, 100);
            }
        }

        private void StopPositionTimer()
        {
            lock (positionTimerSync)
            {
                if (this.positionTimer != null)
                {
                    this.positionTimer.Dispose();
                    this.positionTimer = null;
                }
            }
        }

        /// <summary>
        /// StateChanged fires only on an actual change unless Force is set; no call in this class
        /// passes Force.
        /// </summary>
        private void UpdateState(PlaybackTimeKeeperStateEnum NewState, bool Force = false)
        {
            Debug.Log.WriteDebug(LOG_FLAG_RENDERERDETAILS, "PlaybackTimeKeeper.UpdatePlaybackState: {0}", NewState.ToString());

            if (Force || currentState != NewState)
            {
                currentState = NewState;

                NotifyStateChanged(NewState);
            }
        }
    }
}
