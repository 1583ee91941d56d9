/*
 * Queues one three-byte I2C write of 0x3C, the port direction and the data value; nothing is read
 * back, so InterpretCommand has nothing to do.
 */
namespace SIBClientSP35.Commands
{
    internal class SP35VoutTestsMetaCommand : IxviTec.Server.Commands.MetaCommand
    {
        SIBInterfaceSP35.PortDirection dir;
        int data;

        public SP35VoutTestsMetaCommand(SIBInterfaceSP35.PortDirection dir, int data)
            : base(1)
        {
            this.dir = dir;
            this.data = data;
        }

        protected override void InterpretCommand()
        {
        }

        protected override void PrepareCommand()
        {
            byte[] commandData = new byte[3];

            commandData[0] = 0x3C;
            commandData[1] = (byte)this.dir;
            // The cast to byte keeps only the low eight bits, so a data value of 0x1FF goes out as
            // 0xFF.
            commandData[2] = (byte)this.data;

            base.SubCommands[0] = new I2CWriteCommand(commandData);
        }
    }
}
