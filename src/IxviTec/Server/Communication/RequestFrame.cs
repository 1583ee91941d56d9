/*
 * Describes one outgoing request: a command code and a frame number, each limited to the 0 to
 * 65535 range of an unsigned 16-bit field. It also holds a payload and an internal prefix, which
 * GetCompleteFrameData joins prefix first. Both arrays start as the shared EmptyData instance, and
 * both numbers start at -1 until set.
 */
using System;

namespace IxviTec.Server.Communication {
    [Serializable]
    public sealed class RequestFrame {
        /// <summary>
        /// A shared zero-length default, so an unset payload is never null.
        /// </summary>
        public static readonly byte[] EmptyData = new byte[0];

        private int commandCode;
        // "volatile" is being abused here to tag the variable for access
        // from multiple threads. we are actually not interested in 
        // memory barriers and other "volatileish" features.
        private volatile int frameNumber;
        private byte[] data;
        private byte[] additionalData;

        public RequestFrame() {
            this.commandCode = -1;
            this.frameNumber = -1;
            this.data = EmptyData;
            this.additionalData = EmptyData;
        }

        public int CommandCode {
            get { return this.commandCode; }
            set {
                if (value < 0 || value > 65535)
                    throw new ArgumentOutOfRangeException("value");

                this.commandCode = value;
            }
        }

        public int FrameNumber {
            get { return this.frameNumber; }
            set {
                if (value < 0 || value > 65535)
                    throw new ArgumentOutOfRangeException("value");

                this.frameNumber = value;
            }
        }

        public byte[] GetData() {
            return this.data;
        }

        public void SetData(byte[] value) {
            if (value == null)
                throw new ArgumentNullException("value");

            // 65535 bytes is the largest length an unsigned 16-bit field can express.
            if (value.Length > 65535)
                throw new ArgumentException("The length of value must not exceed 65535 bytes.", "value");

            this.data = value;
        }

        //
        // Getter/setter for internal use.
        //
        internal void SetAdditionalData(byte[] data) {
            // Unlike SetData, this accepts null and applies no length limit.
            this.additionalData = data;
        }

        internal byte[] GetAdditionalData() {
            return this.additionalData;
        }

        /// <summary>
        /// Without a prefix, the stored data array itself is returned, not a copy. With one, a new
        /// array holds the prefix followed by the data; for example 2 + 3 bytes give 5.
        /// </summary>
        internal byte[] GetCompleteFrameData() {
            byte[] arr;

            // Rule: Never return a null object ;)
            if (this.additionalData != null && this.additionalData.Length > 0) {
                arr = new byte[this.additionalData.Length + this.data.Length];
                Buffer.BlockCopy(this.additionalData, 0, arr, 0, this.additionalData.Length);
                Buffer.BlockCopy(this.data, 0, arr, this.additionalData.Length, this.data.Length);
            }
            else
                arr = this.data;

            return arr;
        }
    }
}
