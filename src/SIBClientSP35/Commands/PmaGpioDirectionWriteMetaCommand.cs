/*
 * Writes GPIO direction settings for ten logical pins spread over two ports, port values 128 and
 * 129, on one master board port. PrepareCommand scatters the bits of mask and value into each
 * port's register layout and queues one GpioDirectionWriteCommand per port, the first port first.
 * Nothing is read back.
 */
using IxviTec.Client;
using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
    public class PmaGpioDirectionWriteMetaCommand : MetaCommand
    {
        MasterBoardPort masterBoardPort;
        int mask, value;

        public PmaGpioDirectionWriteMetaCommand() : base(2) { }
        public PmaGpioDirectionWriteMetaCommand(MasterBoardPort masterBoardPort, int mask, int value) : base(2) { this.masterBoardPort = masterBoardPort; this.mask = mask; this.value = value; }

        protected override void InterpretCommand()
        {
        }

        protected override void PrepareCommand()
        {
            int data, regValue;

            data = 0;
            // First port: logical bits 0, 1, 3, 4, 5, 6 and 7 go to register bits 0, 1, 13, 5, 3,
            // 11 and 7. The value uses the same mapping, so each masked bit and its level land on
            // the same register bit.
            data |= (mask & (1 << 0)) & 0x1;
            data |= ((mask >> 1 & (1 << 0)) & 0x1) << 1;
            data |= ((mask >> 3 & (1 << 0)) & 0x1) << 13;
            data |= ((mask >> 4 & (1 << 0)) & 0x1) << 5;
            data |= ((mask >> 5 & (1 << 0)) & 0x1) << 3;
            data |= ((mask >> 6 & (1 << 0)) & 0x1) << 11;
            data |= ((mask >> 7 & (1 << 0)) & 0x1) << 7;

            regValue = 0;
            regValue |= (value & (1 << 0)) & 0x1;
            regValue |= ((value >> 1 & (1 << 0)) & 0x1) << 1;
            regValue |= ((value >> 3 & (1 << 0)) & 0x1) << 13;
            regValue |= ((value >> 4 & (1 << 0)) & 0x1) << 5;
            regValue |= ((value >> 5 & (1 << 0)) & 0x1) << 3;
            regValue |= ((value >> 6 & (1 << 0)) & 0x1) << 11;
            regValue |= ((value >> 7 & (1 << 0)) & 0x1) << 7;

            // write first port
            SubCommands[0] = new GpioDirectionWriteCommand(masterBoardPort, (GpioPort)128, data, regValue);
            
            // The second port takes logical bits 2, 8 and 9 as register bits 9, 7 and 3, so mask
            // 0x0004 gives first-port data 0 and second-port data 0x200. Bits above 9 are dropped.
            data = 0;
            data |= ((mask >> 2 & (1 << 0)) & 0x1) << 9;
            data |= ((mask >> 8 & (1 << 0)) & 0x1) << 7;
            data |= ((mask >> 9 & (1 << 0)) & 0x1) << 3;

            regValue = 0;
            regValue |= ((value >> 2 & (1 << 0)) & 0x1) << 9;
            regValue |= ((value >> 8 & (1 << 0)) & 0x1) << 7;
            regValue |= ((value >> 9 & (1 << 0)) & 0x1) << 3;

            // write second port
            SubCommands[1] = new GpioDirectionWriteCommand(masterBoardPort, (GpioPort)129, data, regValue);
        }
    }
}
