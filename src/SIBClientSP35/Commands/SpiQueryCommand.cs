/*
 * Sends one 0xC6 request frame of outgoing SPI bytes and, on Ack, returns the response frame's
 * data as the command result; a missing frame or any other status throws.
 */
namespace SIBClientSP35.Commands
{
    using System;
    using IxviTec.Server.Commands;
    using IxviTec.Server.Communication;

    internal class SpiQueryCommand : Command
    {
        private byte[] writeBuffer;
        private int offset;
        private int count;

        public const int SpiQueryCommandCode = 0xC6;

        public SpiQueryCommand(int count)
            : base(1)
        {
            // With only a count, every outgoing byte is 0xFF, so count 3 sends FF FF FF.
            writeBuffer = new byte[count];
            for (int i = 0; i < count; ++i)
            {
                writeBuffer[i] = 0xFF;
            }

            offset = 0;
            this.count = count;
        }

        public SpiQueryCommand(byte[] writeBuffer, int offset, int count)
            : base(1)
        {
            // The caller's array is stored without copying, so edits made before PrepareCommand
            // change what is sent.
            this.writeBuffer = writeBuffer;
            this.offset = offset;
            this.count = count;
        }

        protected override void InterpretCommand()
        {
            ResponseFrame responseFrame = (ResponseFrame)(ResponseFrames[0]);
            if (responseFrame == null)
            {
                throw new ApplicationException("Timeout occurred while sending 'SPI Query' command.");
            }

            if (responseFrame.Status == ResponseFrameStatus.Ack)
            {
                internalReturnValue = responseFrame.GetData();
                return;
            }

            throw new ApplicationException("NAK received while sending a 'SPI Query' command.");
        }

        protected override void PrepareCommand()
        {
            RequestFrame requestFrame = new RequestFrame();
            requestFrame.CommandCode = SpiQueryCommandCode;
            // A new array is built only for a partial slice: offset 1 and count 2 on a four-byte
            // array send bytes 1 and 2, while a full-array request passes the array as is.
            if (offset != 0 || count != writeBuffer.Length)
            {
                byte[] payload = new byte[count];
                Buffer.BlockCopy(writeBuffer, offset, payload, 0, count);
                requestFrame.SetData(payload);
            }
            else
            {
                requestFrame.SetData(writeBuffer);
            }
            RequestFrames[0] = requestFrame;
        }
    }
}
