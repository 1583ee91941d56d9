/*
 * Queues a single three-byte I2C write of 0x1B, the address and the data; InterpretCommand is
 * empty because nothing comes back.
 */
namespace SIBClientSP35.Commands
{
    internal class SetXDataDebugMetaCommand : IxviTec.Server.Commands.MetaCommand
    {

        int address;
        int data;

        public SetXDataDebugMetaCommand(int address, int data)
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

            commandData[0] = 0x1B;
            // Only the low eight bits of address and data survive the casts, so 300 goes out as
            // 44.
            commandData[1] = (byte)address;
            commandData[2] = (byte)data;

            base.SubCommands[0] = new I2CWriteCommand(commandData);
        }
    }
}
