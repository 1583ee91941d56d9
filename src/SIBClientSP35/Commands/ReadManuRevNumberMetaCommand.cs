using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
    /// <summary>
    /// I2C command to read the manufacturer revision number, and interpret the response.
    /// </summary>
    internal class ReadManuRevNumberMetaCommand : MetaCommand
    {
        /// <summary>
        /// True is get full revision number in reduced define mode, False to get short revision number.
        /// </summary>
        private bool isReduced;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="isReduced">True is get full revision number in reduced define mode, False to get short revision number.</param>
        public ReadManuRevNumberMetaCommand(bool isReduced)
            : base(2)
        {
            this.isReduced = isReduced;
        }

        /// <summary>
        /// Interpret the command.
        /// </summary>
        protected override void InterpretCommand()
        {
            // The reply is two bytes, high byte first, combined into a 16-bit value.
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
            // The opcode chooses the reduced-define form or the short form. The reply length is 2
            // in both cases.
            if (this.isReduced)
            {
                // Get revision Number in reduced define mode
                writeBytes[0] = 0xC3;
            }
            else
            {
                // Get revision Number
                writeBytes[0] = 0x39;
            }
            this.SubCommands[0] = new I2CWriteCommand(writeBytes);
            this.SubCommands[1] = new I2CReadCommand(2);
        }
    }
}
