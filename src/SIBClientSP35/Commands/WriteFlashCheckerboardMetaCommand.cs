/*
 * Writes 0x0C and the inversion selection over I2C, then queues a SleepCommand of 8000 as the
 * second sub-command so it follows the write; nothing is read back.
 */
namespace SIBClientSP35.Commands
{
    internal class WriteFlashCheckerboardMetaCommand : IxviTec.Server.Commands.MetaCommand
    {
        SIBInterfaceSP35.InversionSelection inv;

        public WriteFlashCheckerboardMetaCommand(SIBInterfaceSP35.InversionSelection inv)
            : base(2)
        {
            this.inv = inv;
        }

        protected override void InterpretCommand()
        {
        }

        protected override void PrepareCommand()
        {
            byte[] commandData = new byte[2];

            commandData[0] = 0x0C;
            // The enum value is cast to one byte.
            commandData[1] = (byte)this.inv;

            base.SubCommands[0] = new I2CWriteCommand(commandData);
            base.SubCommands[1] = new IxviTec.Server.Commands.SleepCommand(8000);
        }
    }
}
