/*
 * Sends the single byte 0xc0, pauses, and reads three bytes without any check on them. Byte 0 is
 * cast to CrcError unvalidated, and bytes 1 and 2 form the CRC, high byte first.
 */
using IxviTec.Server.Commands;
using IxviTec.Server.CommGate;
using SIBInterfaceSP35;

namespace SIBClientSP35.Commands
{
	class FlashCheckCrcTestMetaCommand : MetaCommand
	{
		public FlashCheckCrcTestMetaCommand()
			: base(3)
		{
		}

		protected override void InterpretCommand()
		{
			byte[] flashCheckCrcResponse = (byte[])SubCommands[2].ReturnValue;
			CrcError crcError = (CrcError)flashCheckCrcResponse[0];
			int crc = (flashCheckCrcResponse[1] << 8) + flashCheckCrcResponse[2];
			internalReturnValue = new FlashCheckCrcItem(crcError, crc);
		}

		protected override void PrepareCommand()
		{
			byte[] checkFlashCrcRequest = new byte[1];
			checkFlashCrcRequest[0] = 0xc0;

			SubCommands[0] = new I2CWriteCommand(checkFlashCrcRequest);
			SubCommands[1] = new SleepCommand(22000);
			SubCommands[2] = new I2CReadCommand(3);
		}
	}
}
