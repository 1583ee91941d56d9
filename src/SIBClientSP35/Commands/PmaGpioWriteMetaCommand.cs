/*
 * Writes a ten-bit logical value to two master-board GPIO ports, using the bit layout that
 * PmaGpioReadMetaCommand reads. PrepareCommand remaps both the mask and the value and stores one
 * GpioWriteCommand per port in SubCommands[0] and [1]. InterpretCommand has no result to read.
 */
using System;
using IxviTec.Server.Commands;
using IxviTec.Client;

namespace SIBClientSP35.Commands
{
    /// <summary>
    /// Meta command to write GPIO
    /// </summary>
    public class PmaGpioWriteMetaCommand : MetaCommand
    {
        /// <summary>
        /// Master board Port
        /// </summary>
        private MasterBoardPort masterBoardPort;
        
        /// <summary>
        /// GPIO mask
        /// </summary>
        private int mask;

        /// <summary>
        /// value to write
        /// </summary>
        private int value;

        /// <summary>
        /// Constructor.
        /// </summary>
        public PmaGpioWriteMetaCommand()
            : base(2)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public PmaGpioWriteMetaCommand(MasterBoardPort masterBoardPort, int mask, int value)
            : base(2)
        {
            this.masterBoardPort = masterBoardPort;
            // Bits of mask choose which logical bits are written; bits above 9 are never copied
            // into either port write.
            this.mask = mask;
            this.value = value;
        }

        /// <summary>
        /// Interpret the command.
        /// </summary>
        protected override void InterpretCommand()
        {
        }

        /// <summary>
        /// Prepare the command.
        /// </summary>
        protected override void PrepareCommand()
        {
            // Logical bits 0, 1, 3, 4, 5, 6 and 7 go to the first port's bits 0, 1, 13, 5, 3, 11
            // and 7. Mask and value are remapped the same way, so each written bit keeps its own
            // mask bit.
            int temp_mask = 0;
            temp_mask |= (mask >> 0 & 1) << 0;
            temp_mask |= (mask >> 1 & 1) << 1;
            temp_mask |= (mask >> 3 & 1) << 13;
            temp_mask |= (mask >> 4 & 1) << 5;
            temp_mask |= (mask >> 5 & 1) << 3;
            temp_mask |= (mask >> 6 & 1) << 11;
            temp_mask |= (mask >> 7 & 1) << 7;

            int temp_value = 0;
            temp_value |= (value >> 0 & 1) << 0;
            temp_value |= (value >> 1 & 1) << 1;
            temp_value |= (value >> 3 & 1) << 13;
            temp_value |= (value >> 4 & 1) << 5;
            temp_value |= (value >> 5 & 1) << 3;
            temp_value |= (value >> 6 & 1) << 11;
            temp_value |= (value >> 7 & 1) << 7;
            this.SubCommands[0] = new GpioWriteCommand(this.masterBoardPort, (GpioPort)Convert.ToByte(128), temp_mask, temp_value);

            // Logical bits 2, 8 and 9 go to the second port's bits 9, 7 and 3. Example: mask =
            // value = 0x004 gives a first-port mask of 0 and a second-port mask and value of
            // 0x200; the first write is still issued, with an empty mask.
            temp_mask = 0;
            temp_mask |= (mask >> 2 & 1) << 9;
            temp_mask |= (mask >> 8 & 1) << 7;
            temp_mask |= (mask >> 9 & 1) << 3;
            temp_value = 0;
            temp_value |= (value >> 2 & 1) << 9;
            temp_value |= (value >> 8 & 1) << 7;
            temp_value |= (value >> 9 & 1) << 3;
            this.SubCommands[1] = new GpioWriteCommand(this.masterBoardPort, (GpioPort)Convert.ToByte(129), temp_mask, temp_value);
        }
    }
}
