/*
 * Sends a slice of a byte buffer to the board as one LF write request under command code 0xD9 and
 * accepts only an acknowledged reply. The buffer, offset and count are stored at construction and
 * used only when PrepareCommand runs; InterpretCommand throws on a missing response frame,
 * reported as a timeout, or on one that is not an acknowledgement.
 */
using System;
using IxviTec.Server.Commands;
using IxviTec.Server.Communication;

namespace SIBClientSP35.Commands
{
    class LFWriteCommand : Command
    {
        public const int LFWriteCommandCode = 0xD9;
        private byte[] writeBuffer;
        private int offset;
        private int count;

        public LFWriteCommand(byte[] writeBuffer, int offset, int count) : base(1) 
        { 
            this.writeBuffer = writeBuffer;
            this.offset = offset;
            this.count = count;
        }

        protected override void InterpretCommand()
        {
            ResponseFrame responseFrame = (ResponseFrame)ResponseFrames[0];

            if (responseFrame == null)
            {
                throw new System.ApplicationException("Timeout occurred while sending 'LF Write' command.");
            }

            if (responseFrame.Status != ResponseFrameStatus.Ack)
            {
                throw new System.ApplicationException("NAK received while sending a 'LF Write' command.");
            }
        }

        protected override void PrepareCommand()
        {
            RequestFrame requestFrame = new RequestFrame();
            requestFrame.CommandCode = LFWriteCommandCode;
            
            // A slice is copied only when it differs from the whole buffer: for a 10-byte buffer
            // with offset 2 and count 5, bytes 2 to 6 go into a new five-byte array.
            // Buffer.BlockCopy throws if offset plus count runs past the end of the buffer.
            if (offset != 0 || count != writeBuffer.Length)
            {
                // copy from write buffer to temp buffer for LF Write command
                byte[] arr = new byte[count];
                Buffer.BlockCopy(writeBuffer, offset, arr, 0, count);
                requestFrame.SetData(arr);
            }
            else
            {
                // not necessary to copy
                requestFrame.SetData(writeBuffer);
            }

            this.RequestFrames[0] = requestFrame;

        }
    }
}
