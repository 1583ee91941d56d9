/*
 * Sends one 0x71 request frame carrying a single status byte, 1 for true and 0 for false, and
 * throws unless the device acknowledges it.
 */
namespace SIBClientSP35.Commands
{
    using System;
    using IxviTec.Server.Commands;
    using IxviTec.Server.Communication;

    /// <summary>
    /// The responsibility of this class is to encapsulate
    /// instances of 'UART Enable' command.
    /// </summary>
    internal class UartEnableCommand : Command
    {
        public const int UartEnableCommandCode = 0x71;

        /// <summary>
        /// Fixed at construction with no setter, so each new setting needs a new command.
        /// </summary>
        bool status;

        /// <summary>
        /// Initializes a new instance of the UartEnableCommand class.
        /// </summary>
        public UartEnableCommand(bool status)
            : base(1)
        {
            this.status = status;
        }

        #region Command implementation
        protected override void InterpretCommand()
        {
            ResponseFrame responseFrame = (ResponseFrame)(ResponseFrames[0]);
            // A missing frame means timeout and a present frame with a non-Ack status means NAK;
            // either way ApplicationException is thrown and nothing is returned.
            if (responseFrame == null)
            {
                throw new ApplicationException("Timeout occurred while sending 'UART Enable' command.");
            }

            if (responseFrame.Status != ResponseFrameStatus.Ack)
            {
                throw new ApplicationException("NAK received while sending a 'UART Enable' command.");
            }
        }

        protected override void PrepareCommand()
        {
            RequestFrame requestFrame = new RequestFrame();
            requestFrame.CommandCode = UartEnableCommandCode;
            // A new one-byte payload is built on every PrepareCommand call.
            byte[] temp = new byte[1];
            temp[0] = (byte)(status ? 1 : 0);
            requestFrame.SetData(temp);
            RequestFrames[0] = requestFrame;
        }
        #endregion Command implementation
    }
}
