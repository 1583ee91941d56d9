/*
 * Sends one 0xC1 request frame whose single payload byte is 1 to enable or 0 to disable, and
 * throws on a missing response frame or a non-Ack status.
 */
namespace SIBClientSP35.Commands
{
    using System;
    using IxviTec.Server.Commands;
    using IxviTec.Server.Communication;

    internal class SpiSetEnableCommand : Command
    {
        private bool enable;

        public const int SpiSetEnableCommandCode = 0xC1;

        public SpiSetEnableCommand(bool enable)
            : base(1)
        {
            // The value goes through the public Enable property, which can still be changed after
            // construction; PrepareCommand reads it when the frame is built.
            Enable = enable;
        }

        public bool Enable
        {
            get { return enable; }
            set { enable = value; }
        }

        protected override void InterpretCommand()
        {
            ResponseFrame responseFrame = (ResponseFrame)(ResponseFrames[0]);
            // Null here means no response arrived, reported as a timeout.
            if (responseFrame == null)
            {
                throw new ApplicationException("Timeout occurred while sending 'SPI Set Enable' command.");
            }

            if (responseFrame.Status != ResponseFrameStatus.Ack)
            {
                throw new ApplicationException("NAK received while sending a 'SPI Set Enable' command.");
            }
        }

        protected override void PrepareCommand()
        {
            RequestFrame requestFrame = new RequestFrame();
            requestFrame.CommandCode = SpiSetEnableCommandCode;
            requestFrame.SetData(new byte[1] { enable ? (byte)1 : (byte)0 });
            RequestFrames[0] = requestFrame;
        }
    }
}
