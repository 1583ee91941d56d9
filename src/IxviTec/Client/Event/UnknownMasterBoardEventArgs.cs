using System;

namespace IxviTec.Client.Event {

    /// <summary>
    /// Event data for a board event frame whose command code the library does not handle itself.
    /// The data is copied in and out, so receivers cannot change it for each other.
    /// </summary>
    [Serializable()]
    public class UnknownMasterBoardEventArgs : EventArgs {
        int commandCode;
        byte[] data;

        public UnknownMasterBoardEventArgs(int commandCode, byte[] data) {
            this.commandCode = commandCode;
            this.data = data == null ? new byte[0] : (byte[])data.Clone();
        }

        public int CommandCode {
            get { return commandCode; }
        }

        public byte[] GetData() {
            return (byte[])data.Clone();
        }
    }
}
