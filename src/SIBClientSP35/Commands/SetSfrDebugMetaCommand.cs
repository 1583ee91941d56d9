using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
    /// <summary>
    /// Set SFR meta command for SP35 debug mode.
    /// </summary>
    class SetSfrDebugMetaCommand : MetaCommand
    {
        /// <summary>
        /// SFR to write.
        /// </summary>
        private int address;

        /// <summary>
        /// Value to write
        /// </summary>
        private int data;

        /// <summary>
        /// Constructor.
        /// </summary>
        public SetSfrDebugMetaCommand(int address, int data)
            : base(1)
        {
            this.address = address;
            this.data = data;
        }

        /// <summary>
        /// Interpret the command.
        /// </summary>
        protected override void InterpretCommand()
        {
        }

        /// <summary>
        /// Prepare the command.
        /// </summary>
        protected override void PrepareCommand()
        {
            byte[] writeBytes = new byte[3];
            // Opcode 0x00 is the debug-mode SFR write. The address and data are each truncated to
            // 8 bits.
            writeBytes[0] = (byte)0x00;
            writeBytes[1] = (byte)this.address;
            writeBytes[2] = (byte)data;

            this.SubCommands[0] = new I2CWriteCommand(writeBytes);
        }
    }
}
