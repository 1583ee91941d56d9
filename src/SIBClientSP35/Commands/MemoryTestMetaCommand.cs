/*
 * Writes a single zero byte over I2C and then waits with a SleepCommand of 15000. No reply is
 * read, and InterpretCommand sets no return value.
 */
using SIBInterfaceSP35;
using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
    class MemoryTestMetaCommand : MetaCommand
    {
        public MemoryTestMetaCommand() : base(2) { }

        protected override void InterpretCommand()
        {
        }

        protected override void PrepareCommand()
        {
            byte[] arr;

            arr = new byte[1];
            arr[0] = (byte)0x00;

            this.SubCommands[0] = new I2CWriteCommand(arr);
            this.SubCommands[1] = new IxviTec.Server.Commands.SleepCommand(15000);
        }
    }
}
