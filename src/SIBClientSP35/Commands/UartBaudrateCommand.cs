/*
 * Converts a requested baud rate into a 16-bit divisor and sends it in one 0x70 request frame,
 * throwing if the response is missing or not an Ack.
 */
namespace SIBClientSP35.Commands
{
    using System;
    using IxviTec.Server.Commands;
    using IxviTec.Server.Communication;

    /// <summary>
    /// The responsibility of this class is to encapsulate
    /// instances of 'UART Baudrate' command.
    /// </summary>
    internal class UartBaudrateCommand : Command
    {
        public const int UartBaudrateCommandCode = 0x70;

        int baudrate;

        /// <summary>
        /// Initializes a new instance of the UartBaudrateCommand class.
        /// </summary>
        public UartBaudrateCommand(int value)
            : base(1)
        {
            // Divisor = 25000000 / (16 * value) - 1 with integer division: 9600 gives 153600, then
            // 162, then 161, and 115200 gives 12. A value of 0 throws DivideByZeroException, and
            // values above 1562500 give -1.
            baudrate = (25000000 / (16 * value)) - 1;
        }

        #region Command implementation
        protected override void InterpretCommand()
        {
            ResponseFrame responseFrame = (ResponseFrame)(ResponseFrames[0]);
            if (responseFrame == null)
            {
                throw new ApplicationException("Timeout occurred while sending 'UART Baudrate' command.");
            }

            if (responseFrame.Status != ResponseFrameStatus.Ack)
            {
                throw new ApplicationException("NAK received while sending a 'UART Baudrate' command.");
            }
        }

        protected override void PrepareCommand()
        {
            RequestFrame requestFrame = new RequestFrame();
            requestFrame.CommandCode = UartBaudrateCommandCode;
            byte[] temp = new byte[2];
            // Sent high byte first, so 161 goes out as 00 A1 and -1 as FF FF; only the low 16 bits
            // of the divisor are kept.
            temp[0] = (byte)((baudrate >> 8) & 0xFF);
            temp[1] = (byte)((baudrate) & 0xFF);
            requestFrame.SetData(temp);
            RequestFrames[0] = requestFrame;
        }
        #endregion Command implementation
    }
}
