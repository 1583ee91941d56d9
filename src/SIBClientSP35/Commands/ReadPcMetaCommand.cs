using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
    /// <summary>
    /// I2C command to read the Program Counter.
    /// </summary>
    internal class ReadPcMetaCommand : MetaCommand
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public ReadPcMetaCommand()
            : base(2)
        {
        }

        /// <summary>
        /// Interpret the command.
        /// </summary>
        protected override void InterpretCommand()
        {
            // The program counter comes back as two bytes, high byte first. For example, {0x01,
            // 0x00} gives 0x0100.
            byte[] response = (byte[])((Command)(this.SubCommands[1])).ReturnValue;

            int result = 0;
            result |= response[0] << 8;
            result |= response[1];
            this.internalReturnValue = result;
        }

        /// <summary>
        /// Prepare the command.
        /// </summary>
        protected override void PrepareCommand()
        {
            byte[] writeBytes = new byte[1];
            writeBytes[0] = 0x0F;
            this.SubCommands[0] = new I2CWriteCommand(writeBytes);
            this.SubCommands[1] = new I2CReadCommand(2);
        }
    }
}
