/*
 * Queues one three-byte I2C write, 0x2A followed by the address and the data, with no read and no
 * result to interpret.
 */
namespace SIBClientSP35.Commands
{
    internal class SetSfrTestMetaCommand : IxviTec.Server.Commands.MetaCommand
    {

        int address;
        int data;

        public SetSfrTestMetaCommand(int address, int data)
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

            commandData[0] = 0x2A;
            // Both values are cut to their low byte, so address 0x123 is sent as 0x23.
            commandData[1] = (byte)address;
            commandData[2] = (byte)data;

            base.SubCommands[0] = new I2CWriteCommand(commandData);
        }
    }
}
