using System;
using IxviTec.Server;

namespace IxviTec.Client.Event {

    /// <summary>
    /// Event data for a master board that was connected or disconnected.
    /// </summary>
    [Serializable()]
    public class MasterBoardChangedEventArgs : EventArgs {
        MasterBoard masterBoard;

        public MasterBoardChangedEventArgs(MasterBoard masterBoard) {
            this.masterBoard = masterBoard;
        }

        public MasterBoard MasterBoard {
            get { return masterBoard; }
        }
    }
}
