using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
    /// <summary>
    /// I2C command to read the Chip Specific Target Identification (CST), and interpret the response.
    /// </summary>
    internal class ReadCstRevNumberMetaCommand : MetaCommand
    {
        /// <summary>
        /// True is get full revision number in reduced define mode, False to get short revision number.
        /// </summary>
        private bool isReduced;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="isReduced">True is get full revision number in reduced define mode, False to get short revision number.</param>
        public ReadCstRevNumberMetaCommand(bool isReduced)
            : base(2)
        {
            this.isReduced = isReduced;
        }

        /// <summary>
        /// Interpret the command.
        /// </summary>
        protected override void InterpretCommand()
        {
            // The reply is two bytes, high byte first. For example, {0x12, 0x34} gives 0x1234.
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
            // The one-byte I2C opcode chooses between the reduced-define form and the short form
            // of the query. The reply length is 2 in both cases.
            if (this.isReduced)
            {
                // Get revision Number in reduced define mode
                writeBytes[0] = 0xC6;
            }
            else
            {
                // Get revision Number
                writeBytes[0] = 0x51;
            }
            this.SubCommands[0] = new I2CWriteCommand(writeBytes);
            this.SubCommands[1] = new I2CReadCommand(2);
        }
    }
}
