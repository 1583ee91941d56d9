/*
 * Sends the one-byte request 0xc0, pauses, reads three bytes, and returns the first byte as a
 * CrcError.
 */
using System;
using IxviTec.Server.Commands;
using IxviTec.Server.CommGate;
using SIBInterfaceSP35;

namespace SIBClientSP35.Commands
{
	class FlashCheckCrcMetaCommand : MetaCommand
	{
		public FlashCheckCrcMetaCommand()
			: base(3)
		{
		}

		protected override void InterpretCommand()
		{
			byte[] flashCheckCrcResponse = (byte[])SubCommands[2].ReturnValue;
			// A status byte that is not a defined CrcError value raises an exception instead of
			// being cast. The other two reply bytes are not used.
			if (!Enum.IsDefined(typeof(CrcError), flashCheckCrcResponse[0])) {
				throw new ApplicationException(string.Format("Unable to parse response;" +
					"'{0}' is not a valid CRC Error status.", flashCheckCrcResponse[0]));
			}
			internalReturnValue = (CrcError)flashCheckCrcResponse[0];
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
