using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
    /// <summary>
    /// Set IDATA meta command for SP35 debug mode.
    /// </summary>
    class SetIdataDebugMetaCommand : MetaCommand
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
        public SetIdataDebugMetaCommand(int address, int data)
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
            writeBytes[0] = (byte)0x06;
            // The address and data are each truncated to 8 bits.
            writeBytes[1] = (byte)this.address;
            writeBytes[2] = (byte)data;

            this.SubCommands[0] = new I2CWriteCommand(writeBytes);
        }
    }
}
