/*
 * Sends one I2C write made of 0x42, the address and the data, and produces no return value.
 */
namespace SIBClientSP35.Commands
{
    internal class SetXDataTestMetaCommand : IxviTec.Server.Commands.MetaCommand
    {

        int address;
        int data;

        public SetXDataTestMetaCommand(int address, int data)
            : base(1)
        {
            this.address = address;
            this.data = data;
        }

        protected override void InterpretCommand()
        {
        }

        protected override void PrepareCommand()
        {
            byte[] commandData = new byte[3];

            commandData[0] = 0x42;
            // Address and data must fit in a byte; larger values are silently truncated, so 0x100
            // becomes 0x00.
            commandData[1] = (byte)address;
            commandData[2] = (byte)data;

            base.SubCommands[0] = new I2CWriteCommand(commandData);
        }
    }
}
