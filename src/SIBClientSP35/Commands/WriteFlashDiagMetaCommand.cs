/*
 * Queues an I2C write of 0x06 and the chosen diagonal, followed by a SleepCommand of 620000; the
 * two fill both sub-command slots requested through base(2), and there is no result.
 */
namespace SIBClientSP35.Commands
{
    internal class WriteFlashDiagMetaCommand : IxviTec.Server.Commands.MetaCommand
    {
        SIBInterfaceSP35.Diagonal diag;

        public WriteFlashDiagMetaCommand(SIBInterfaceSP35.Diagonal diag)
            : base(2)
        {
            this.diag = diag;
        }

        protected override void InterpretCommand()
        {
        }

        protected override void PrepareCommand()
        {
            byte[] commandData = new byte[2];

            commandData[0] = 0x06;
            // The Diagonal enum value is sent as a single byte.
            commandData[1] = (byte)this.diag;

            base.SubCommands[0] = new I2CWriteCommand(commandData);
            base.SubCommands[1] = new IxviTec.Server.Commands.SleepCommand(620000);
        }
    }
}
