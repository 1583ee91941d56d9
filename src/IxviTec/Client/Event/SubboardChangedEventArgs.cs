using System;

namespace IxviTec.Client.Event {

    /// <summary>
    /// Event data for a subboard that was connected or disconnected.
    /// </summary>
    [Serializable()]
    public class SubboardChangedEventArgs : EventArgs {
        IDevice subboard;

        public SubboardChangedEventArgs(IDevice subboard) {
            this.subboard = subboard;
        }

        public IDevice Subboard {
            get { return subboard; }
        }
    }
}
