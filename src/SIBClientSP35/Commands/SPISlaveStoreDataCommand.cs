/*
 * Wraps a block of bytes in a single 0xC8 request frame and throws unless the response frame is
 * present and acknowledged.
 */
namespace SIBClientSP35.Commands
{
    using System;
    using IxviTec.Server.Commands;
    using IxviTec.Server.Communication;

    internal class SPISlaveStoreDataCommand : IxviTec.Server.Commands.Command
    {
        private byte[] buffer;

        public const int SPISlaveStoreDataCommandCode = 0xC8;

        public SPISlaveStoreDataCommand(byte[] buffer, int offset, int count)
            : base(1)
        {
            // A partial slice is copied here, in the constructor, so later changes to the caller's
            // array do not reach the frame; when offset is 0 and count covers the whole array, the
            // caller's array itself is kept, so changes made before PrepareCommand are sent. E.g.
            // offset 2, count 3 copies bytes 2 to 4 into a new three-byte array.
            if (offset != 0 || count != buffer.Length)
            {
                this.buffer = new byte[count];
                Buffer.BlockCopy(buffer, offset, this.buffer, 0, count);
            }
            else
            {
                this.buffer = buffer;
            }
        }

        protected override void InterpretCommand()
        {
            ResponseFrame responseFrame = (ResponseFrame)(ResponseFrames[0]);
            if (responseFrame == null)
            {
                throw new ApplicationException("Timeout occurred while sending 'SPI Slave Store Data' command.");
            }

            if (responseFrame.Status != ResponseFrameStatus.Ack)
            {
                throw new ApplicationException("NAK received while sending a 'SPI Slave Store Data' command.");
            }
        }

        protected override void PrepareCommand()
        {
            RequestFrame requestFrame = new RequestFrame();
            requestFrame.CommandCode = SPISlaveStoreDataCommandCode;
            requestFrame.SetData(this.buffer);
            RequestFrames[0] = requestFrame;
        }
    }
}
