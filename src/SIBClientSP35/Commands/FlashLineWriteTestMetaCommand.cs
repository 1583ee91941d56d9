/*
 * Writes up to 32 bytes to a flash line in test mode as a 35-byte request: 0x33, the 16-bit
 * address high byte first, then the data. A pause follows, and no CRC or reply is involved.
 */
using System;
using IxviTec.Server.Commands;
using IxviTec.Server.CommGate;

namespace SIBClientSP35.Commands
{
	class FlashLineWriteTestMetaCommand : MetaCommand
	{
		private int address;
		private byte[] dataArray;
		private int offset;
		private int count;

		public FlashLineWriteTestMetaCommand(int address, byte[] dataArray, int offset, int count) : base(2)
		{
			this.address = address;
			this.dataArray = dataArray;
			this.offset = offset;
			this.count = count;
		}

		protected override void InterpretCommand()
		{
            // Nothing to do here
        }

		protected override void PrepareCommand()
		{
			byte[] programFlashWriteRequest = new byte[35];
			programFlashWriteRequest[0] = 0x33;
			programFlashWriteRequest[1] = (byte)((address >> 8) & 0xff);
			programFlashWriteRequest[2] = (byte)((address >> 0) & 0xff);
			// A short final line leaves its trailing request bytes at zero, so the request is
			// always 35 bytes long.
			Buffer.BlockCopy(dataArray, offset, programFlashWriteRequest, 3, count);
			SubCommands[0] = new I2CWriteCommand(programFlashWriteRequest);
			SubCommands[1] = new SleepCommand(8000);
		}
	}
}
