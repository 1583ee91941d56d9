/*
 * Holds frames in first-in, first-out order between producer and consumer threads, with every
 * access guarded by the list's SyncRoot monitor. Enqueue appends and wakes every waiter. Dequeue
 * and DequeueAll block while the list is empty, so a consumer with no producer waits indefinitely.
 */
namespace IxviTec.Server.Communication {
    using System.Collections;
    using System.Threading;

    internal class BlockingFrameQueue {
        private ArrayList innerQueue;

        public BlockingFrameQueue() {
            this.innerQueue = new ArrayList();
        }

        public BlockingFrameQueue(int capacity) {
            this.innerQueue = new ArrayList(capacity);

        }

        public int Count {
            get {
                lock (this.innerQueue.SyncRoot)
                    return this.innerQueue.Count;
            }
        }

        public void Clear() {
            lock (this.innerQueue.SyncRoot)
                this.innerQueue.Clear();
        }

        public void Enqueue(object frame) {
            lock (this.innerQueue.SyncRoot) {
                this.innerQueue.Add(frame);
                Monitor.PulseAll(this.innerQueue.SyncRoot);
            }
        }

        /// <summary>
        /// AddRange keeps the list's order, and one PulseAll covers every added frame.
        /// </summary>
        public void Enqueue(IList frames) {
            lock (this.innerQueue.SyncRoot) {
                this.innerQueue.AddRange(frames);
                Monitor.PulseAll(this.innerQueue.SyncRoot);
            }
        }

        /// <summary>
        /// Removing index 0 makes the oldest frame come out first; RemoveAt shifts the remaining
        /// entries down one slot.
        /// </summary>
        public object Dequeue() {
            object frame;

            lock (this.innerQueue.SyncRoot) {
                // The count is re-tested in a loop because PulseAll wakes every waiting consumer,
                // and another one may take the frame first.
                while (this.innerQueue.Count == 0)
                    Monitor.Wait(this.innerQueue.SyncRoot);

                frame = this.innerQueue[0];
                this.innerQueue.RemoveAt(0);
            }

            return frame;
        }

        /// <summary>
        /// Returns every frame queued while the lock is held, as a new array in arrival order, and
        /// leaves the queue empty.
        /// </summary>
        public IList DequeueAll() {
            object[] frames;

            lock (this.innerQueue.SyncRoot) {
                while (this.innerQueue.Count == 0)
                    Monitor.Wait(this.innerQueue.SyncRoot);

                frames = this.innerQueue.ToArray();
                this.innerQueue.Clear();
            }

            return frames;
        }
    }
}
