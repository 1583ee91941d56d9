/*
 * Sends one five-byte I2C write and reads nothing back. The bytes are a leading 0x3C, then p1Dir,
 * p1Out, p3Dir and p3Out, each cast to a byte so only its low eight bits count. InterpretCommand
 * is empty, so there is no return value.
 */
using SIBInterfaceSP35;
using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
    class PMA5110VoutTestsMetaCommand : MetaCommand
    {
            private PortDirection p1Dir;
            private PortDirection p3Dir;
            private int p1Out;
            private int p3Out;

            public PMA5110VoutTestsMetaCommand(PortDirection p1Dir, int p1Out, PortDirection p3Dir, int p3Out)
                : base(1)
            {
                this.p1Dir = p1Dir;
                this.p1Out = p1Out;
                this.p3Dir = p3Dir;
                this.p3Out = p3Out;
            }

            protected override void InterpretCommand()
            {
            }

            protected override void PrepareCommand()
            {
                byte[] arr = new byte[5] { 0x3C, (byte)p1Dir, (byte)p1Out, (byte)p3Dir, (byte)p3Out };

                this.SubCommands[0] = new I2CWriteCommand(arr);
            }
    }
}
