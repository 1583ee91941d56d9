namespace SIBClientSP35.Commands
{
    using System;
    using IxviTec.Server.Commands;
    using IxviTec.Server.Communication;

    /// <summary>
    /// The responsibility of this class is to encapsulate
    /// instances of 'Write Multiple Registers' command.
    /// </summary>
    internal class WriteMultipleRegistersCommand : Command
    {
        public const int WriteMultipleRegistersCommandCode = 0xB5;
        /// <summary>
        /// These are the I2C opcodes placed in the first payload byte, not board command codes.
        /// </summary>
        public const int WriteSfrDebugCommandCode = 0x00;
        public const int WriteSfrTestCommandCode = 0x2A;
        public const int WriteIDataDebugCommandCode = 0x06;
        public const int WriteIDataTestCommandCode = 0x24;
        public const int WriteXDataDebugCommandCode = 0x1B;
        public const int WriteXDataTestCommandCode = 0x42;

        int i2cCommand;
        int address;
        byte[] data;
        int dataOffset;
        int dataCount;

        /// <summary>
        /// Initializes a new instance of the WriteMultipleRegistersCommand class.
        /// </summary>
        /// <param name="i2cCommand"><see cref="WriteSfrTestCommandCode"/> or <see cref="WriteXDataTestCommandCode"/></param>
        /// <param name="address">Start of the register address.</param>
        /// <param name="data">Array of bytes to be written into the path-module memory.</param>
        public WriteMultipleRegistersCommand(int i2cCommand, int address, byte[] data)
            : this(i2cCommand, address, data, 0, data.Length)
        {
        }

        /// <summary>
        /// Initializes a new instance of the WriteMultipleRegistersCommand class.
        /// </summary>
        /// <param name="i2cCommand"><see cref="WriteSfrTestCommandCode"/> or <see cref="WriteXDataTestCommandCode"/></param>
        /// <param name="address">Start of the register address.</param>
        /// <param name="data">Array of bytes to be written into the path-module memory.</param>
        /// <param name="dataOffset">The zero-based byte offset in the <paramref name="data"/> at which to begin copying bytes to the instance.</param>
        /// <param name="dataCount">The number of bytes to use from the <paramref name="data"/>.</param>
        public WriteMultipleRegistersCommand(int i2cCommand, int address, byte[] data, int dataOffset, int dataCount)
            : base(1)
        {
            this.i2cCommand = i2cCommand;
            this.address = address;
            this.data = data;

            this.dataOffset = dataOffset;
            this.dataCount = dataCount;
        }

        #region Command implementation
        protected override void InterpretCommand()
        {
            ResponseFrame responseFrame = (ResponseFrame)(ResponseFrames[0]);
            if (responseFrame == null)
            {
                throw new ApplicationException("Timeout occurred while sending 'Write Multiple Registers' command.");
            }

            if (responseFrame.Status != ResponseFrameStatus.Ack)
            {
                throw new ApplicationException("NAK received while sending a 'Write Multiple Registers' command.");
            }
        }

        protected override void PrepareCommand()
        {
            // The payload is the opcode, one address byte, then dataCount bytes; with 3 data bytes
            // it is 5 bytes long.
            byte[] temp = new byte[2 + dataCount];
            temp[0] = (byte)i2cCommand;
            // The address is cut to eight bits, so a run starting near 0xFF must not cross that
            // boundary.
            temp[1] = (byte)address;
            // The slice is copied only here, so changes made to the caller's array before this
            // runs are sent.
            Buffer.BlockCopy(data, dataOffset, temp, 2, dataCount);

            RequestFrame requestFrame = new RequestFrame();
            requestFrame.CommandCode = WriteMultipleRegistersCommandCode;
            requestFrame.SetData(temp);
            RequestFrames[0] = requestFrame;
        }
        #endregion Command implementation
    }
}
