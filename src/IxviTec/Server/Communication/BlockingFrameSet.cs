/*
 * Matches response frames to waiting requesters by frame number. Producers Put frames into a
 * Hashtable and pulse its SyncRoot monitor. Get callers wait on that monitor until an entry with
 * their request's FrameNumber appears, then remove and return it. A frame stored under a number
 * nobody asks for stays until Clear, and a second frame with the same number replaces the first.
 * Timeouts become a tick deadline, and setting ReleaseThreads to true makes each waiter give up on
 * its next wake-up.
 */
namespace IxviTec.Server.Communication {
    using System;
    using System.Collections;
    using System.Threading;

    //
    // Thread-safe set of response frames keyed by frame number.
    // Callers block until the frame they wait for has arrived.
    //
    internal class BlockingFrameSet {
        private IDictionary innerSet;
        /// <summary>
        /// While true, the wait loops do not repeat. It stays set until assigned false, so a later
        /// Get that finds no frame still waits once and then returns.
        /// </summary>
        private bool releaseThreads;

        public BlockingFrameSet() {
            this.innerSet = new Hashtable();
        }

        public BlockingFrameSet(int capacity) {
            this.innerSet = new Hashtable(capacity);

        }

        public int Count {
            get {
                lock (this.innerSet.SyncRoot)
                    return this.innerSet.Count;
            }
        }

        public bool ReleaseThreads {
            get { return this.releaseThreads; }
            set {
                this.releaseThreads = value;

                // Pulsing only when the flag turns true wakes the current waiters so they see it.
                // The lock is taken because Monitor.PulseAll may only be called by the monitor's
                // owner.
                if (this.releaseThreads) {
                    lock (this.innerSet.SyncRoot)
                        Monitor.PulseAll(this.innerSet.SyncRoot);
                }
            }
        }

        public void Clear() {
            lock (this.innerSet.SyncRoot)
                this.innerSet.Clear();
        }

        public void Put(ResponseFrame frame) {
            lock (this.innerSet.SyncRoot) {
                // The indexer overwrites any frame already stored under the same number.
                this.innerSet[frame.FrameNumber] = frame;
                Monitor.PulseAll(this.innerSet.SyncRoot);
            }
        }

        public void Put(ICollection frames) {
            // An empty collection returns at once without taking the lock or waking waiters.
            if (frames.Count <= 0)
                return;

            lock (this.innerSet.SyncRoot) {
                foreach (ResponseFrame frame in frames)
                    this.innerSet[frame.FrameNumber] = frame;

                Monitor.PulseAll(this.innerSet.SyncRoot);
            }
        }

        //
        // Wait forever or until we see a frame with the frame number we are interested in.
        //
        public ResponseFrame Get(RequestFrame request) {
            if (request == null)
                throw new ArgumentNullException("request");

            return this.GetFrameInternal(request, -1);
        }

        //
        // Wait for a specified amount of milliseconds until we see a frame with the frame
        // number we are interested in.
        //
        public ResponseFrame Get(RequestFrame request, int millisecondsTimeout) {
            if (request == null)
                throw new ArgumentNullException("request");

            // Below zero only -1 is accepted; it means wait with no deadline, the same convention
            // Monitor.Wait uses.
            if (millisecondsTimeout < -1)
                throw new ArgumentOutOfRangeException("millisecondsTimeout",
                  "The value of the millisecondsTimeout parameter is negative, and is not equal to -1.");

            return this.GetFrameInternal(request, millisecondsTimeout);
        }

        //
        // Wait for a specified time interval until we see a frame with the frame
        // number we are interested in.
        //
        public ResponseFrame Get(RequestFrame request, TimeSpan timeout) {
            // Fractional milliseconds are truncated, so 1.9 ms becomes 1. The range check below
            // keeps the later int cast from overflowing.
            long millis = (long)timeout.TotalMilliseconds;

            if (request == null)
                throw new ArgumentNullException("request");

            if (millis < -1 || millis > (long)Int32.MaxValue)
                throw new ArgumentOutOfRangeException("timeout",
                  "The value of the timeout parameter in milliseconds is negative and does not " +
                  "represent Infinite (–1 millisecond), or is greater than Int32.MaxValue.");

            return this.GetFrameInternal(request, (int)millis);
        }

        //
        // Wait forever or until we see a frame with the frame number we are interested in.
        //
        public IList Get(IList frames) {
            if (frames == null)
                throw new ArgumentNullException("frames");

            // Every element of frames must be a RequestFrame. The result is an array of the same
            // length, with each response at its request's position.
            return this.GetFramesInternal(frames, -1);
        }

        //
        // Wait for a specified amount of milliseconds until we see a frame with the frame
        // number we are interested in.
        //
        public IList Get(IList frames, int millisecondsTimeout) {
            if (frames == null)
                throw new ArgumentNullException("frames");

            if (millisecondsTimeout < -1)
                throw new ArgumentOutOfRangeException("millisecondsTimeout",
                  "The value of the millisecondsTimeout parameter is negative, and is not equal to -1.");

            return this.GetFramesInternal(frames, millisecondsTimeout);
        }

        //
        // Wait for a specified time interval until we see a frame with the frame
        // number we are interested in.
        //
        public IList Get(IList frames, TimeSpan timeout) {
            long millis = (long)timeout.TotalMilliseconds;

            if (frames == null)
                throw new ArgumentNullException("frames");

            if (millis < -1 || millis > (long)Int32.MaxValue)
                throw new ArgumentOutOfRangeException("timeout",
                  "The value of the timeout parameter in milliseconds is negative and does not " +
                  "represent Infinite (–1 millisecond), or is greater than Int32.MaxValue.");

            return this.GetFramesInternal(frames, (int)millis);
        }

        /// <summary>
        /// The deadline is fixed once, before locking, so waiting for the lock and repeated
        /// wake-ups all count against one budget. With timeout -1, remaining stays long.MaxValue,
        /// and only a matching frame or ReleaseThreads ends the loop.
        /// </summary>
        private ResponseFrame GetFrameInternal(RequestFrame request, int timeout) {
            ResponseFrame responseFrame;
            long endTicks, remaining = long.MaxValue;

            DateTime temp;
            temp = DateTime.Now.AddMilliseconds(timeout);
            endTicks = temp.Ticks;

            lock (this.innerSet.SyncRoot) {
                do {
                    responseFrame = (ResponseFrame)this.innerSet[request.FrameNumber];

                    if (responseFrame == null) {
                        if (timeout == -1)
                            Monitor.Wait(this.innerSet.SyncRoot);
                        else {
                            temp = DateTime.Now;
                            // Example: with 2.5 s left, remaining is 25,000,000 ticks and the wait
                            // is 2500 ms. Under one millisecond the division gives 0, so Wait
                            // returns at once and the loop re-checks without sleeping until the
                            // deadline passes.
                            remaining = endTicks - temp.Ticks;
                            if (remaining > 0)
                                Monitor.Wait(this.innerSet.SyncRoot, (int)(remaining / TimeSpan.TicksPerMillisecond));
                        }
                    }

                } while (responseFrame == null && remaining > 0 && this.releaseThreads == false);

                // The frame is removed as it is handed out, so each response reaches only one
                // caller.
                if (responseFrame != null) {
                    this.innerSet.Remove(request.FrameNumber);
                    return responseFrame;
                }
            }

            return null;
        }

        /// <summary>
        /// Filled slots persist between wake-ups, so frames taken on earlier passes are kept while
        /// the rest are awaited. On timeout or release the array comes back with null in each
        /// missing slot, not as null. Frames it does hold have already been removed from the set.
        /// </summary>
        private IList GetFramesInternal(IList frames, int timeout) {
            ResponseFrame[] responseFrames = new ResponseFrame[frames.Count];
            long endTicks, remaining = long.MaxValue;
            bool updated;

            DateTime temp;
            temp = DateTime.Now.AddMilliseconds(timeout);
            endTicks = temp.Ticks;

            lock (this.innerSet.SyncRoot) {
                do {
                    updated = this.UpdateList(responseFrames, frames);

                    if (!updated) {
                        if (timeout == -1)
                            Monitor.Wait(this.innerSet.SyncRoot);
                        else {
                            temp = DateTime.Now;
                            remaining = endTicks - temp.Ticks;
                            if (remaining > 0)
                                Monitor.Wait(this.innerSet.SyncRoot, (int)(remaining / 10000));
                        }
                    }

                } while (updated == false && remaining > 0 && this.releaseThreads == false);
            }

            return responseFrames;
        }

        /// <summary>
        /// source[i] must be a RequestFrame whose response goes into destination[i], and slots
        /// already filled are skipped. It returns true only when every slot is filled: finding 2 of
        /// 3 returns false but keeps those 2 in place. Found frames leave the set at once.
        /// </summary>
        private bool UpdateList(IList destination, IList source) {
            bool br = false;

            for (int i = 0; i < destination.Count; i++) {
                if (destination[i] == null) {
                    ResponseFrame responseFrame = (ResponseFrame)this.innerSet[((RequestFrame)source[i]).FrameNumber];

                    if (responseFrame != null) {
                        this.innerSet.Remove(responseFrame.FrameNumber);
                        destination[i] = responseFrame;
                    }
                    else
                        br = true;
                }
            }

            return !br;
        }
    }
}
