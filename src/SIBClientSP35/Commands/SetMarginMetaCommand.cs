/*
 * Sends 0xA5, a margin byte and a CRC over I2C. For an SP37 A1 chip it also reads a 33-byte reply,
 * checks its CRC and returns the first byte; otherwise it returns 0. Sub-commands are appended, so
 * SubCommands[1] exists only when isRevSp37A1 is true, and InterpretCommand checks that same flag
 * before reading it.
 */
using System;
using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
    /// <summary>
    /// SP35 command to set the margin.
    /// </summary>
    internal class SetMarginMetaCommand : MetaCommand
    {
        /// <summary>
        /// Margin value.
        /// </summary>
        private int margin;

        /// <summary>
        /// True if the chip is a SP37 A1.
        /// </summary>
        private bool isRevSp37A1;

        /// <summary>
        /// Constructor.
        /// </summary>
        public SetMarginMetaCommand(int margin, bool isRevSp37A1)
        {
            this.margin = margin;
            this.isRevSp37A1 = isRevSp37A1;
        }

        /// <summary>
        /// Interpret the command.
        /// </summary>
        protected override void InterpretCommand()
        {
            if (isRevSp37A1)
            {
                byte[] response = (byte[])((Command)(this.SubCommands[1])).ReturnValue;

                // The low 16 bits of the CRC over the whole reply must be zero.
                if ((CrcUtil.CalculateCrc(response, response.Length) & 0xFFFF) != 0)
                {
                    throw new ApplicationException("CRC sent by target in function is Set Margin is incorrect.");
                }

                this.internalReturnValue = (int)response[0];
            }
            else
            {
                this.internalReturnValue = (int)0;
            }
            
        }

        /// <summary>
        /// Prepare the command.
        /// </summary>
        protected override void PrepareCommand()
        {
            byte[] writeBytes = new byte[4];
            writeBytes[0] = 0xA5;
            // Only the low 8 bits of margin are sent, so 300 becomes 44.
            writeBytes[1] = (byte)margin;
            // The CRC covers the command and margin bytes and is appended high byte first.
            uint crc = CrcUtil.CalculateCrc(writeBytes, 2);
            writeBytes[2] = (byte)((crc >> 8) & 0xFF);
            writeBytes[3] = (byte)((crc >> 0) & 0xFF);

            this.SubCommands.Add(new I2CWriteCommand(writeBytes));
            if (isRevSp37A1)
            {
                this.SubCommands.Add(new I2CReadCommand(0x21));
            }
        }
    }
}
