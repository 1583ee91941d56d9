using System;
using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
    /// <summary>
    /// I2C command to set the code lock.
    /// </summary>
    internal class SetCodeLockMetaCommand : MetaCommand
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public SetCodeLockMetaCommand()
            : base(2)
        {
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
            byte[] writeBytes = new byte[3];
            writeBytes[0] = 0xA1;

            // The CRC covers the opcode only and is appended high byte first.
            UInt32 crc = CrcUtil.CalculateCrc(writeBytes, 1);
            writeBytes[1] = (byte)((crc >> 8) & 0xFF);
            writeBytes[2] = (byte)((crc >> 0) & 0xFF);
            
            this.SubCommands[0] = new I2CWriteCommand(writeBytes);
            // A long 120000 wait after the lock write. Nothing is read back.
            this.SubCommands[1] = new SleepCommand(120000);
        }
    }
}
