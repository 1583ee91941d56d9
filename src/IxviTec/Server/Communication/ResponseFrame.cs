/*
 * Holds one decoded response: command code, frame number, status and payload. The values are fixed
 * at construction, and only code in this assembly can construct one.
 */
namespace IxviTec.Server.Communication {

    using System;

    [Serializable]
    public sealed class ResponseFrame {
        public static readonly byte[] EmptyData = new byte[0];

        private int commandCode;
        private int frameNumber;
        private ResponseFrameStatus status;
        private byte[] data;

        internal ResponseFrame(int commandCode, int frameNumber, ResponseFrameStatus status, byte[] data) {
            this.commandCode = commandCode;
            this.frameNumber = frameNumber;
            this.status = status;
            this.data = data;
        }

        public int CommandCode {
            get { return this.commandCode; }
        }

        public int FrameNumber {
            get { return this.frameNumber; }
        }

        public ResponseFrameStatus Status {
            get { return this.status; }
        }

        /// <summary>
        /// Returns the stored array itself, so a change made through it is seen by every later
        /// caller.
        /// </summary>
        public byte[] GetData() {
            return this.data;
        }
    }
}
