/*
 * Asks the target to run code at a 16-bit address, with or without a register set. Without one, a
 * three-byte write is the only step and no return value is set. With one, the registers go out in
 * a 13-byte write, an optional pause follows, and a 10-byte read is turned back into a
 * RegisterSet.
 */
using IxviTec.Server.CommGate;
using IxviTec.Server.Interfaces;
using IxviTec.Server.Commands;
using SIBInterfaceSP35;

namespace SIBClientSP35.Commands
{
	class ExecuteFunctionFromRomMetaCommand : MetaCommand
	{
		private int address;
        private RegisterSet registerSet;
        private int delayMicroseconds;

		public ExecuteFunctionFromRomMetaCommand(int address) : this(address, null, 0)
		{
		}

        public ExecuteFunctionFromRomMetaCommand(int address, RegisterSet registerSet, int delayMicroseconds)
		{
			this.address = address;
            this.registerSet = registerSet;
            this.delayMicroseconds = delayMicroseconds;
		}

		protected override void InterpretCommand()
		{
            if (registerSet != null)
            {
                // The read is the last sub-command whether or not the pause was added, so it is
                // taken from the end of the list rather than from a fixed index.
                byte[] rawData = (byte[])SubCommands[SubCommands.Count - 1].ReturnValue;
                // Bytes 0 to 7 map to R0 to R7, and bytes 8 and 9 form DataPointer high byte
                // first; for example, 0x12 and 0x34 give 0x1234.
                internalReturnValue = new RegisterSet(
                    rawData[0],
                    rawData[1],
                    rawData[2],
                    rawData[3],
                    rawData[4],
                    rawData[5],
                    rawData[6],
                    rawData[7],
                    (rawData[8] << 8) | rawData[9]);
            }
		}

        protected override void PrepareCommand()
		{
            if (registerSet == null)
            {
                byte[] request = new byte[3];
                request[0] = 0x1e;
                request[1] = (byte)((address >> 8) & 0xff);
                request[2] = (byte)((address >> 0) & 0xff);
                SubCommands.Add(new I2CWriteCommand(request));
            }
            else
            {
                byte[] request = new byte[13];
                request[0] = 0x1e;
                request[1] = (byte)((address >> 8) & 0xff);
                request[2] = (byte)((address >> 0) & 0xff);
                // Each register is sent as its low 8 bits only.
                request[3] = (byte)(registerSet.R0);
                request[4] = (byte)(registerSet.R1);
                request[5] = (byte)(registerSet.R2);
                request[6] = (byte)(registerSet.R3);
                request[7] = (byte)(registerSet.R4);
                request[8] = (byte)(registerSet.R5);
                request[9] = (byte)(registerSet.R6);
                request[10] = (byte)(registerSet.R7);
                // The data pointer goes out as 16 bits, high byte first, right after R7.
                request[11] = (byte)((registerSet.DataPointer >> 8) & 0xff);
                request[12] = (byte)((registerSet.DataPointer >> 0) & 0xff);
                SubCommands.Add(new I2CWriteCommand(request));
                // A zero or negative delay skips the pause, so the read follows the write
                // directly.
                if (delayMicroseconds > 0)
                {
                    SubCommands.Add(new SleepCommand(delayMicroseconds));
                }
                SubCommands.Add(new I2CReadCommand(10));
            }
		}
	}
}
