using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
    /// <summary>
    /// Read SFR meta command for SP35 debug mode
    /// </summary>
    class ReadSfrDebugMetaCommand : MetaCommand
    {
        /// <summary>
        /// Address to read.
        /// </summary>
        private int address;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ReadSfrDebugMetaCommand(int address) : base(2)
        {
            this.address = address;
        }

        /// <summary>
        /// Interpret the command.
        /// </summary>
        protected override void InterpretCommand()
        {
            // One byte is read back and returned as an int in the range 0 to 255.
            byte[] response = (byte[])((Command)(this.SubCommands[1])).ReturnValue;

            this.internalReturnValue = (int)(response[0]);
        }

        /// <summary>
        /// Prepare the meta command.
        /// </summary>
        protected override void PrepareCommand()
        {
            byte[] writeBytes = new byte[2];
            // Opcode 0x03 is the debug-mode SFR read. The address is truncated to 8 bits.
            writeBytes[0] = (byte)(0x03);
            writeBytes[1] = (byte)this.address;

            this.SubCommands[0] = new I2CWriteCommand(writeBytes);
            this.SubCommands[1] = new I2CReadCommand(1);
        }
    }
}
