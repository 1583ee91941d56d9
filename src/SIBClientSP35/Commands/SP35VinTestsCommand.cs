/*
 * Sends the single I2C byte 0x3F, reads one byte back, and returns that byte as an int through the
 * meta-command's return value.
 */
namespace SIBClientSP35.Commands
{
    internal class SP35VinTestsCommand : IxviTec.Server.Commands.MetaCommand
    {

        public SP35VinTestsCommand()
            : base(2)
        {
        }

        protected override void InterpretCommand()
        {
            // Slot 1 holds the one-byte I2CReadCommand from PrepareCommand, so its result is a
            // byte array whose first byte is returned.
            byte[] result = (byte[])((IxviTec.Server.Commands.Command)base.SubCommands[1]).ReturnValue;
            base.internalReturnValue = (int)result[0];
        }

        protected override void PrepareCommand()
        {
            byte[] commandData = new byte[1];

            commandData[0] = 0x3F;

            base.SubCommands[0] = new I2CWriteCommand(commandData);
            base.SubCommands[1] = new I2CReadCommand(1);
        }
    }
}
