/*
 * Queues a single one-byte I2C write of 0x12 with no parameters and no data read back, so
 * InterpretCommand is empty.
 */
namespace SIBClientSP35.Commands
{
    internal class SingleStepMetaCommand : IxviTec.Server.Commands.MetaCommand
    {

        public SingleStepMetaCommand()
            : base(1)
        {
        }

        protected override void InterpretCommand()
        {
        }

        protected override void PrepareCommand()
        {
            byte[] commandData = new byte[1];

            commandData[0] = 0x12;

            base.SubCommands[0] = new I2CWriteCommand(commandData);
        }
    }
}
