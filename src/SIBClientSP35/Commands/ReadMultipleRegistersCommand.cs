using System;
using IxviTec.Server.Commands;
using IxviTec.Server.Communication;

namespace SIBClientSP35.Commands
{
    /// <summary>
    /// A single board-level frame that asks the board to do a multi-byte I2C read using the given
    /// target opcode (one of the Read*CommandCode constants), rather than a separate I2C write and
    /// read.
    /// </summary>
    internal class ReadMultipleRegistersCommand : Command
    {
        /// <summary>
        /// Read Multiple Registers command code.
        /// </summary>
        public const int ReadMultipleRegistersCommandCode = 0xB4;

        /// <summary>
        /// Read SFR Debug command code.
        /// </summary>
        public const int ReadSfrDebugCommandCode = 0x03;

        /// <summary>
        /// Read SFR Test command code.
        /// </summary>
        public const int ReadSfrTestCommandCode = 0x2D;

        /// <summary>
        /// Read IDATA Debug command code.
        /// </summary>
        public const int ReadIDataDebugCommandCode = 0x09;

        /// <summary>
        /// Read IDATA Test command code.
        /// </summary>
        public const int ReadIDataTestCommandCode = 0x27;

        /// <summary>
        /// Read XDATA Debug command code.
        /// </summary>
        public const int ReadXDataDebugCommandCode = 0x1E;

        /// <summary>
        /// Read XDATA Test command code.
        /// </summary>
        public const int ReadXDataTestCommandCode = 0x45;

			/// <summary>
			/// I2C command (what SFR/Memory to write).
			/// </summary>
			private int i2cCommand;

            /// <summary>
            /// Address of SFR/Memory to read.
            /// </summary>
            private int address;

            /// <summary>
            /// Number of bytes o read
            /// </summary>
            private int count;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ReadMultipleRegistersCommand(int i2cCommand, int address, int count)
            : base(1)
        {
            this.i2cCommand = i2cCommand;
            this.address = address;
            this.count = count;
        }

        /// <summary>
        /// Interpret the command.
        /// </summary>
        protected override void InterpretCommand()
        {
            // A null frame means no reply arrived and is reported as a timeout. Any status other
            // than Ack is reported as a NAK.
            ResponseFrame responseFrame = (ResponseFrame)this.ResponseFrames[0];
            if (responseFrame == null)
            {
                throw new ApplicationException("Timeout occurred while sending 'Read Multiple Registers' command.");
            }
            else switch ((ResponseFrameStatus)responseFrame.Status)
                {
                    case ResponseFrameStatus.Ack:
                        // Returns the raw data bytes exactly as received. The length is not
                        // checked against count.
                        this.internalReturnValue = responseFrame.GetData();
                        break;

                    default:
                        throw new ApplicationException("NAK received while sending a 'Read Multiple Registers' command.");
                }
        }

        /// <summary>
        /// Prepare the command.
        /// </summary>
        protected override void PrepareCommand()
        {
            byte[] requestMessage = new byte[4];
            RequestFrame message;

            // Prepare the message.
            requestMessage[0] = (byte)(this.i2cCommand);
            // The address is truncated to 8 bits, so only addresses 0 to 255 can be reached.
            requestMessage[1] = (byte)(this.address);
            // The count is sent big-endian in 16 bits. For example, 300 is sent as 0x01 0x2C.
            // Values above 65535 lose their high bits.
            requestMessage[2] = (byte)((this.count >> 8) & 0xFF);
            requestMessage[3] = (byte)((this.count >> 0) & 0xFF);

            message = new RequestFrame();
            message.CommandCode = ReadMultipleRegistersCommandCode;
            message.SetData(requestMessage);
            this.RequestFrames[0] = message;
        }
    }
}
