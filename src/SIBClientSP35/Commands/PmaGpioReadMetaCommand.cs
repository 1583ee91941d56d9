/*
 * Reads two master-board GPIO ports and packs ten scattered bits from them into one value in bits
 * 0 to 9. PrepareCommand creates the two reads, and InterpretCommand casts their ReturnValue to
 * int and assembles the result, so those reads must have run first.
 */
using System;
using IxviTec.Server.Commands;
using IxviTec.Client;

namespace SIBClientSP35.Commands
{
    /// <summary>
    /// Meta command to read GPIO
    /// </summary>
    public class PmaGpioReadMetaCommand : MetaCommand
    {
        /// <summary>
        /// Master board Port
        /// </summary>
        private MasterBoardPort masterBoardPort;

        /// <summary>
        /// Constructor.
        /// </summary>
        public PmaGpioReadMetaCommand()
            : base(2)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="masterBoardPort">Port to communicate with the master board</param>
        public PmaGpioReadMetaCommand(MasterBoardPort masterBoardPort)
            : base(2)
        {
            // Passed to both GPIO reads; the parameterless constructor leaves it null.
            this.masterBoardPort = masterBoardPort;
        }

        /// <summary>
        /// Interpret the command.
        /// </summary>
        protected override void InterpretCommand()
        {
            int port0 = (int)((Command)(this.SubCommands[0])).ReturnValue;
            int port1 = (int)((Command)(this.SubCommands[1])).ReturnValue;
            int res = 0;
            // Result bits 0, 1, 3, 4, 5, 6 and 7 come from the first port's bits 0, 1, 13, 5, 3,
            // 11 and 7. Result bits 2, 8 and 9 come from the second port's bits 9, 7 and 3.
            // Example: port0 = 0x2001 and port1 = 0x0200 give 1 + 4 + 8 = 13.
            res |= (port0 & 0x0001) << 0;
            res |= ((port0 & 0x0002) >> 1) << 1;
            res |= ((port1 & 0x0200) >> 9) << 2;
            res |= ((port0 & 0x2000) >> 13) << 3;
            res |= ((port0 & 0x0020) >> 5) << 4;
            res |= ((port0 & 0x0008) >> 3) << 5;
            res |= ((port0 & 0x0800) >> 11) << 6;
            res |= ((port0 & 0x0080) >> 7) << 7;
            res |= ((port1 & 0x0080) >> 7) << 8;
            res |= ((port1 & 0x0008) >> 3) << 9;
            this.internalReturnValue = res;
        }

        /// <summary>
        /// Prepare the command.
        /// </summary>
        protected override void PrepareCommand()
        {
            this.SubCommands[0] = new GpioReadCommand(this.masterBoardPort, (GpioPort)Convert.ToByte(128));
            this.SubCommands[1] = new GpioReadCommand(this.masterBoardPort, (GpioPort)Convert.ToByte(129));
        }
    }
}
