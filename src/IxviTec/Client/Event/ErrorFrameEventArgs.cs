/*
 * Carries one error frame's command code, frame number, error code and payload to error-frame
 * subscribers. All values are set once in the constructor and are only read afterwards.
 */
using System;

namespace IxviTec.Client.Event {

    /// <summary>
    /// Event data for an error frame the board sent about one of the requests.
    /// </summary>
    [Serializable()]
    public class ErrorFrameEventArgs : EventArgs {
        int commandCode;
        int frameNumber;
        byte[] data;
        ErrorCode errorCode;

        public ErrorFrameEventArgs(int commandCode, int frameNumber, byte[] data, ErrorCode errorCode) {
            this.commandCode = commandCode;
            this.frameNumber = frameNumber;
            this.data = data;
            this.errorCode = errorCode;
        }

        public int CommandCode {
            get { return commandCode; }
        }

        public int FrameNumber {
            get { return frameNumber; }
        }

        public ErrorCode ErrorCode {
            get { return errorCode; }
        }

        /// <summary>
        /// Returns the stored array itself, not a copy, so a receiver that changes it changes it
        /// for every other receiver too.
        /// </summary>
        public byte[] GetData() {
            return data;
        }
    }
}
