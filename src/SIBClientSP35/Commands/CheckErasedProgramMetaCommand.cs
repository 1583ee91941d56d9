/*
 * Runs a three-step exchange with the target: an I2C write of a CRC-protected request naming the
 * sectors, a pause, and then a three-byte I2C read. The CRC of the reply is checked before its
 * first byte is returned as an int.
 */
using System;
using IxviTec.Server.Commands;
using IxviTec.Server.CommGate;

namespace SIBClientSP35.Commands
{
	class CheckErasedProgramMetaCommand : MetaCommand
	{
		private int sectors;

		public CheckErasedProgramMetaCommand(int sectors) : base(3)
		{
			this.sectors = sectors;
		}

		protected override void InterpretCommand()
		{
			byte[] checkErasedResponse = (byte[])SubCommands[2].ReturnValue;

			// The reply is accepted only if the CRC over all three bytes, trailing CRC included,
			// is zero in its low 16 bits.
			if ((CrcUtil.CalculateCrc(checkErasedResponse, 3) & 0xffff) != 0) {
				throw new ApplicationException("CRC sent by target in function CheckErased is incorrect.");
			}
			internalReturnValue = (int)checkErasedResponse[0];
		}

		protected override void PrepareCommand()
		{
			byte[] checkErasedRequest = new byte[4];
			checkErasedRequest[0] = 0xa3;
			checkErasedRequest[1] = (byte)sectors;
			// The CRC covers the code byte and the sector byte and is appended high byte first.
			uint crc = CrcUtil.CalculateCrc(checkErasedRequest, 2);
			checkErasedRequest[2] = (byte)((crc >> 8) & 0xff);
			checkErasedRequest[3] = (byte)((crc >> 0) & 0xff);

			SubCommands[0] = new I2CWriteCommand(checkErasedRequest);
			SubCommands[1] = new SleepCommand(100000);
			SubCommands[2] = new I2CReadCommand(3);
		}
	}
}
