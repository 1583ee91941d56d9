/*
 * Reads the GPIO direction registers of two ports, given as port values 128 and 129, on one master
 * board port and packs ten selected bits into one int. The bit mapping matches the one
 * PmaGpioDirectionWriteMetaCommand uses when it scatters bits, so a value written there reads back
 * in the same logical positions.
 */
using IxviTec.Client;
using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
    public class PmaGpioDirectionReadMetaCommand : MetaCommand
    {
        MasterBoardPort masterBoardPort;

        /// <summary>
        /// The parameterless constructor leaves masterBoardPort at its default value.
        /// </summary>
        public PmaGpioDirectionReadMetaCommand() : base(2) { }
        public PmaGpioDirectionReadMetaCommand(MasterBoardPort masterBoardPort) : base(2) { this.masterBoardPort = masterBoardPort; }

        protected override void InterpretCommand()
        {
            int data1 = (int)((Command)SubCommands[0]).ReturnValue;
            int data2 = (int)((Command)SubCommands[1]).ReturnValue;

            int value = 0;

            // Result bits 0, 1, 3, 4, 5, 6 and 7 come from bits 0, 1, 13, 5, 3, 11 and 7 of the
            // first read, and result bits 2, 8 and 9 come from bits 9, 7 and 3 of the second read.
            // For example, a first read of 0x2000 with a second read of 0 gives 8.
            value |= (data1 & (1 << 0)) & 0x1;
            value |= ((data1 >> 1 & (1 << 0)) & 0x1) << 1;
            value |= ((data2 >> 9 & (1 << 0)) & 0x1) << 2;
            value |= ((data1 >> 13 & (1 << 0)) & 0x1) << 3;
            value |= ((data1 >> 5 & (1 << 0)) & 0x1) << 4;
            value |= ((data1 >> 3 & (1 << 0)) & 0x1) << 5;
            value |= ((data1 >> 11 & (1 << 0)) & 0x1) << 6;
            value |= ((data1 >> 7 & (1 << 0)) & 0x1) << 7;
            value |= ((data2 >> 7 & (1 << 0)) & 0x1) << 8;
            value |= ((data2 >> 3 & (1 << 0)) & 0x1) << 9;

            this.internalReturnValue = value;
        }

        protected override void PrepareCommand()
        {
            // read first port
            SubCommands[0] = new GpioDirectionReadCommand(masterBoardPort, (GpioPort)128);

            // read second port
            SubCommands[1] = new GpioDirectionReadCommand(masterBoardPort, (GpioPort)129);
        }
    }
}
