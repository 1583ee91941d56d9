/*
 * Writes the single byte 0x3F over I2C and then reads two bytes, with no pause between them.
 */
using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
    class PMA5110VinTestsCommand : MetaCommand
    {
        public PMA5110VinTestsCommand() : base(2) {}

        protected override void InterpretCommand()
        {
            byte[] b = (byte[])((Command)SubCommands[1]).ReturnValue;

            // The two bytes are combined high byte first into an int from 0 to 65535, so 0x02,
            // 0x10 gives 528.
            this.internalReturnValue = (int)((b[0] << 8) | (b[1]));
        }

        protected override void PrepareCommand()
        {
            byte[] arr = new byte[1] { (byte)0x3F };

            this.SubCommands[0] = new I2CWriteCommand(arr);
            this.SubCommands[1] = new I2CReadCommand(2);
        }
    }
}
