/*
 * Reads one 32-byte flash line. It writes the 16-bit address high byte first, pauses, and reads 34
 * bytes. After a CRC check over the whole reply, it returns the first 32 bytes.
 */
using System;
using IxviTec.Server.CommGate;
using IxviTec.Server.Commands;
using IxviTec.Server.Communication;

namespace SIBClientSP35.Commands
{
	class FlashLineReadProgramMetaCommand : MetaCommand
	{
		private int address;

		public FlashLineReadProgramMetaCommand(int address) : base(3)
		{
			this.Address = address;
		}

		public int Address
		{
			get { return address; }
			set { address = value; }
		}

		protected override void InterpretCommand()
		{
			byte[] flashReadResponse = (byte[])SubCommands[2].ReturnValue;

			// The two bytes after the data are the reply's CRC. With them included, the CRC must
			// be zero in its low 16 bits; otherwise an exception is thrown.
			if ((CrcUtil.CalculateCrc(flashReadResponse, flashReadResponse.Length) & 0xffff) != 0) {
				throw new ApplicationException("CRC sent by target in function is FlashRead is wrong.");
			}
			// Parse the result and set it as internal return value
			byte[] result = new byte[32];
			Buffer.BlockCopy(flashReadResponse, 0, result, 0, 32);
			internalReturnValue = result;
		}

		protected override void PrepareCommand()
		{
			// Prepare Flash Read Request
			byte[] flashReadRequest = new byte[2];
			flashReadRequest[0] = (byte)((address >> 8) & 0xff);
			flashReadRequest[1] = (byte)((address >> 0) & 0xff);

			// Create the actual sub commands
			SubCommands[0] = new I2CWriteCommand(flashReadRequest);
			SubCommands[1] = new SleepCommand(300);
			SubCommands[2] = new I2CReadCommand(34);
		}
	}
}
