/*
 * Requests a flash CRC check with a CRC-protected one-byte command and reads five bytes after a
 * pause. It returns the reply's status and 16-bit CRC as a FlashCheckCrcItem.
 */
using System;
using IxviTec.Server.CommGate;
using IxviTec.Server.Commands;
using SIBInterfaceSP35;

namespace SIBClientSP35.Commands
{
	class FlashCheckCrcProgramMetaCommand : MetaCommand
	{
		public FlashCheckCrcProgramMetaCommand()
			: base(3)
		{
		}

		protected override void InterpretCommand()
		{
			byte[] flashCheckCrcResponse = (byte[])SubCommands[2].ReturnValue;
			// All five bytes go into the check, the last two being the reply's own CRC, and the
			// result must be zero in its low 16 bits.
			if ((CrcUtil.CalculateCrc(flashCheckCrcResponse, 5) & 0xffff) != 0) {
				throw new Exception("CRC sent by target in function 'Flash Check CRC' is incorrect!");
			}
			CrcError crcError = (CrcError)flashCheckCrcResponse[0];
			// The reported CRC is read high byte first from bytes 1 and 2.
			int crc = (flashCheckCrcResponse[1] << 8) + flashCheckCrcResponse[2];
			internalReturnValue = new FlashCheckCrcItem(crcError, crc);
		}

		protected override void PrepareCommand()
		{
			byte[] checkFlashCrcRequest = new byte[3];
			checkFlashCrcRequest[0] = 0xa6;
			uint crc = CrcUtil.CalculateCrc(checkFlashCrcRequest, 1);
			checkFlashCrcRequest[1] = (byte)((crc >> 8) & 0xff);
			checkFlashCrcRequest[2] = (byte)((crc >> 0) & 0xff);

			SubCommands[0] = new I2CWriteCommand(checkFlashCrcRequest);
			SubCommands[1] = new SleepCommand(22000);
			SubCommands[2] = new I2CReadCommand(5);
		}
	}
}
