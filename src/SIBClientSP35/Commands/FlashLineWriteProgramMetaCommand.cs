/*
 * Writes up to 32 bytes to one flash line as a 36-byte request made of the address, the data, and
 * a CRC over the first 34 bytes. A pause follows, and nothing is read back.
 */
using System;
using IxviTec.Server.Commands;
using IxviTec.Server.CommGate;

namespace SIBClientSP35.Commands
{
	class FlashLineWriteProgramMetaCommand : MetaCommand
	{
		private int address;
		private byte[] dataArray;
		private int offset;
		private int count;
		
		public FlashLineWriteProgramMetaCommand(int address, byte[] dataArray, int offset, int count) : base(2)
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
			byte[] programFlashWriteRequest = new byte[36];
			programFlashWriteRequest[0] = (byte)((address >> 8) & 0xff);
			programFlashWriteRequest[1] = (byte)((address >> 0) & 0xff);
			// When count is under 32, the unused data bytes stay zero because a new array starts
			// zeroed, and those zeros still go into the CRC.
			System.Buffer.BlockCopy(dataArray, offset, programFlashWriteRequest, 2, count);			
			uint crc = CrcUtil.CalculateCrc(programFlashWriteRequest, 34);
			programFlashWriteRequest[34] = (byte)((crc >> 8) & 0xff);
			programFlashWriteRequest[35] = (byte)((crc >> 0) & 0xff);

			SubCommands[0] = new I2CWriteCommand(programFlashWriteRequest);
			SubCommands[1] = new SleepCommand(8000);
		}
	}
}
