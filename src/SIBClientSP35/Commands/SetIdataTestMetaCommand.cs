using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
    /// <summary>
    /// Set IDATA meta command for SP35 test mode.
    /// </summary>
    class SetIdataTestMetaCommand : MetaCommand
    {
        /// <summary>
        /// Internal RAM address to write.
        /// </summary>
        private int address;

        /// <summary>
        /// Value to write
        /// </summary>
        private int data;

        /// <summary>
        /// Constructor.
        /// </summary>
        public SetIdataTestMetaCommand(int address, int data)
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
            writeBytes[0] = (byte)0x24;
            // Opcode 0x24 is the test-mode IDATA write. The address and data are each truncated to
            // 8 bits.
            writeBytes[1] = (byte)this.address;
            writeBytes[2] = (byte)data;

            this.SubCommands[0] = new I2CWriteCommand(writeBytes);
        }
    }
}
